/*
 * Lays cards out in a grid of equal cells. Update stores the minimum content size, card count,
 * arrangement mode and line count, and drops the previous layout. GetVirtualSize then computes the
 * layout, reserving room for scroll bars when content overflows. CalcCardBounds and the hit-test
 * methods read that stored layout, so until GetVirtualSize runs they return empty bounds or -1. In
 * horizontal flow mode, fewer columns are tried while that makes cells closer to square.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardContentArranger {
		const int DefaultItemMargin = 4;
		const int etalonWidth = 11;
		const int etalonHeigth = 10;
		CardArrangementInfo arrangementInfo;
		public bool IgnoreMargins { get; set; }
		public Size ItemMargin { get; set; }
		/// <summary>
		/// These return empty or zero until GetVirtualSize has run after the last Update.
		/// </summary>
		internal Size CellSize => arrangementInfo == null ? Size.Empty : arrangementInfo.CellSize;
		internal int AllColumnCount => arrangementInfo == null ? 0 : arrangementInfo.AllColumnCount;
		internal int AllRowCount => arrangementInfo == null ? 0 : arrangementInfo.AllRowCount;
		Size ContentSize { get; set; }
		int CardCount { get; set; }
		ContentArrangementMode Mode { get; set; }
		int LineCount { get; set; }
		public CardContentArranger() {
			ItemMargin = new Size(DefaultItemMargin, DefaultItemMargin);
		}
		public void Update(Size contentSize, int cardCount, ContentArrangementMode mode, int lineCount) {
			ContentSize = contentSize;
			CardCount = cardCount;
			Mode = mode;
			LineCount = lineCount;
			// Clearing the layout here stops bounds and hit tests from using sizes computed for
			// the old card set.
			arrangementInfo = null;
		}
		public Size GetVirtualSize(Size clientSize) {
			return GetVirtualSize(clientSize, null);
		}
		public Size GetVirtualSize(Size clientSize, int? clientScrollSize) {
			if(CardCount == 0)
				return Size.Empty;
			// A given scroll size replaces both system scroll bar metrics.
			int hScrollSize = clientScrollSize ?? SystemInformation.HorizontalScrollBarHeight;
			int vScrollSize = clientScrollSize ?? SystemInformation.VerticalScrollBarWidth;
			// Content plus the margin on both sides. For example, content 100x50 with margin 4
			// gives a 108x58 minimum cell.
			Size minCellSize = new Size(ContentSize.Width + ItemMargin.Width * 2, ContentSize.Height + ItemMargin.Height * 2);
			arrangementInfo = CalcArrangementInfo(clientSize, hScrollSize, vScrollSize, minCellSize, null);
			// The measure is |w-h|/(w+h), which is 0 for a square cell. Take a 600x600 client, 4
			// cards and a 100x100 minimum cell: the first pass gives 4 columns of 150x600 cells
			// (0.6). Retrying gives 2x2 cells of 300x300 (0), which is kept. A single column would
			// give 600x150 (0.6), so the loop stops.
			if(Mode == ContentArrangementMode.FlowHorizontal && arrangementInfo.AllColumnCount > 1) {
				Func<CardArrangementInfo, double> calcEtalonSize = (info) => Math.Abs((info.CellSize.Width - info.CellSize.Height) / (double)(info.CellSize.Width + info.CellSize.Height));
				double etalonSize, newEtalonSize;
				do {
					etalonSize = calcEtalonSize(arrangementInfo);
					CardArrangementInfo newInfo = CalcArrangementInfo(clientSize, hScrollSize, vScrollSize, minCellSize, arrangementInfo.AllColumnCount);
					newEtalonSize = calcEtalonSize(newInfo);
					if(newEtalonSize < etalonSize)
						arrangementInfo = newInfo;
				}
				while(newEtalonSize < etalonSize && arrangementInfo.AllColumnCount > 1);
			}
			// With IgnoreMargins the outer margin on each side is removed from the reported size.
			// This matches the enlarged client used in CalcArrangementInfo.
			return IgnoreMargins ? new Size(arrangementInfo.VirtualSize.Width - ItemMargin.Width * 2, arrangementInfo.VirtualSize.Height - ItemMargin.Height * 2) : arrangementInfo.VirtualSize;
		}
		/// <summary>
		/// Lays out once over the full client area. If the result is too tall, it narrows the area
		/// by a scroll bar and lays out again, and shrinks the height too if it is then also too
		/// wide. If only too wide, it shortens the area, and narrows it as well when less than one
		/// cell height would remain.
		/// </summary>
		CardArrangementInfo CalcArrangementInfo(Size clientSize, int hScrollSize, int vScrollSize, Size minCellSize, int? allColumnCount) {
			Size actualClientSize = IgnoreMargins ? new Size(clientSize.Width + ItemMargin.Width * 2, clientSize.Height + ItemMargin.Height * 2) : clientSize;
			CardArrangementInfo info = GetVirtualSizeCore(actualClientSize, minCellSize, allColumnCount);
			if(info.VirtualSize.Height > actualClientSize.Height) {
				actualClientSize.Width -= vScrollSize;
				info = GetVirtualSizeCore(actualClientSize, minCellSize, allColumnCount);
				if(info.VirtualSize.Width > actualClientSize.Width) {
					actualClientSize.Height -= vScrollSize;
					info = GetVirtualSizeCore(actualClientSize, minCellSize, allColumnCount);
				}
			} else if(info.VirtualSize.Width > actualClientSize.Width) {
				actualClientSize.Height -= hScrollSize;
				if(actualClientSize.Height < minCellSize.Height) {
					actualClientSize.Width -= hScrollSize;
				}
				info = GetVirtualSizeCore(actualClientSize, minCellSize, allColumnCount);
			}
			return info;
		}
		public Rectangle CalcCardBounds(int index) {
			if(AllColumnCount == 0 || arrangementInfo == null)
				return Rectangle.Empty;
			int rowIndex, columnIndex;
			// FixedRowCount fills column by column; the other modes fill row by row. With 3 rows,
			// index 7 is row 1, column 2.
			if(Mode == ContentArrangementMode.FixedRowCount) {
				rowIndex = index % AllRowCount;
				columnIndex = index / AllRowCount;
			} else {
				rowIndex = index / AllColumnCount;
				columnIndex = index % AllColumnCount;
			}
			int x = columnIndex * CellSize.Width;
			int y = rowIndex * CellSize.Height;
			if(!IgnoreMargins) {
				x += ItemMargin.Width;
				y += ItemMargin.Height;
			}
			// Column c is shifted by min(remainder, c), so with a remainder of 2 the columns shift
			// by 0, 1, 2, 2 and so on.
			x += Math.Min(arrangementInfo.HorizontalRemainder, columnIndex);
			y += Math.Min(arrangementInfo.VerticalRemainder, rowIndex);
			return new Rectangle(new Point(x, y), arrangementInfo.CardActualSize);
		}
		/// <summary>
		/// Returns -1 for points in the margin around a card, and for cells past the last card.
		/// </summary>
		public int GetHitCardIndex(Point location) {
			int index = GetHitCellIndex(location);
			if(!CalcCardBounds(index).Contains(location) || index >= CardCount)
				return -1;
			return index;
		}
		public int GetHitCellIndex(Point location) {
			if(arrangementInfo == null)
				return -1;
			int row = location.Y / CellSize.Height;
			int column = location.X / CellSize.Width;
			// Uses the same ordering as CalcCardBounds, so the index matches card positions.
			return Mode != ContentArrangementMode.FixedRowCount ? row * AllColumnCount + column : column * AllRowCount + row;
		}
		/// <summary>
		/// Computes counts and sizes for one client area. When allColumnCount is given (horizontal
		/// flow retry only), it starts one below that count.
		/// </summary>
		CardArrangementInfo GetVirtualSizeCore(Size actualClientSize, Size minCellSize, int? allColumnCount) {
			CardArrangementInfo info = new CardArrangementInfo();
			int visibleColumnCount = 0;
			int visibleRowCount = Math.Max(1, actualClientSize.Height / minCellSize.Height);
			Action updateColumnCount = () => {
				// Drops columns while the last row holds fewer cards than the column count minus
				// the number of full rows. For example, 7 cards in 5 columns become 4 columns. The
				// loop always stops at 1 column, since any count mod 1 is 0.
				while(CardCount % visibleColumnCount > 0 && CardCount % visibleColumnCount < visibleColumnCount - (CardCount / visibleColumnCount)) {
					visibleColumnCount--;
				}
			};
			if(Mode == ContentArrangementMode.FlowHorizontal && allColumnCount.HasValue) {
				visibleColumnCount = allColumnCount.Value - 1;
				updateColumnCount();
				info.AllColumnCount = visibleColumnCount;
				info.AllRowCount = (int)Math.Ceiling(Convert.ToDecimal(CardCount) / Convert.ToDecimal(visibleColumnCount));
			} else {
				visibleColumnCount = Math.Max(1, actualClientSize.Width / minCellSize.Width);
				updateColumnCount();
				if(Mode == ContentArrangementMode.FixedRowCount) {
					// Row and column counts are capped by the card count, so a line count larger
					// than the number of cards leaves no empty rows or columns.
					info.AllRowCount = Math.Min(CardCount, LineCount);
					info.AllColumnCount = (int)Math.Ceiling(Convert.ToDecimal(CardCount) / Convert.ToDecimal(info.AllRowCount));
				} else {
					info.AllColumnCount = (Mode == ContentArrangementMode.FlowHorizontal) ? visibleColumnCount : LineCount;
					info.AllColumnCount = Math.Min(CardCount, info.AllColumnCount);
					info.AllRowCount = (int)Math.Ceiling(Convert.ToDecimal(CardCount) / Convert.ToDecimal(info.AllColumnCount));
				}
				visibleColumnCount = Math.Min(visibleColumnCount, info.AllColumnCount);
			}
			visibleRowCount = Math.Min(visibleRowCount, info.AllRowCount);
			// Cells stretch to share the client area among the visible columns and rows, but never
			// shrink below the minimum cell.
			int w = Math.Max(minCellSize.Width, actualClientSize.Width / visibleColumnCount);
			int h = Math.Max(minCellSize.Height, actualClientSize.Height / visibleRowCount);
			info.CellSize = new Size(w, h);
			info.CardActualSize = new Size(w - ItemMargin.Width * 2, h - ItemMargin.Height * 2);
			info.VirtualSize = new Size(w * info.AllColumnCount, h * info.AllRowCount);
			// Remainders are only recorded when the content fits in the other direction, that is,
			// when no scroll bar takes that space.
			if(actualClientSize.Height >= info.VirtualSize.Height) {
				info.HorizontalRemainder = Math.Max(0, actualClientSize.Width - visibleColumnCount * w);
			}
			if(actualClientSize.Width >= info.VirtualSize.Width) {
				info.VerticalRemainder = Math.Max(0, actualClientSize.Height - visibleRowCount * h);
			}
			return info;
		}
	}
}
