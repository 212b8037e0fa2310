/*
 * Measures card content. Update measures every card, caches each card's row sizes by card object,
 * and keeps the largest width and height as MinContentSize. GetContentSize and GetRowHeights read
 * that cache, so they need Update to have run with the same card objects and throw for cards it
 * did not see. Texts are measured by the supplied string measurer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
namespace DevExpress.DashboardCommon.Viewer {
	public class ElementSize {
		public Size Size { get; private set; }
		public int Descent { get; private set; }
		public ElementSize(Size size, int descent) {
			this.Size = size;
			this.Descent = descent;
		}
	}
	public class RowSizes {
		public IList<ElementSize> ElementSizes { get { return sizes; } }
		IList<ElementSize> sizes = new List<ElementSize>();
	}
	public class CardContentSize {
		public IList<RowSizes> RowContentSizes { get { return rowContentSizes; } }
		IList<RowSizes> rowContentSizes = new List<RowSizes>();
	}
	public interface ICardStringMeasurer {
		ElementSize MeasureString(string text, int fontSize);
	}
	/// <summary>
	/// Measures each card's rows: texts through the string measurer, indicators and sparklines by
	/// their set sizes. A row is as high as its tallest part above the baseline plus its deepest descent.
	/// </summary>
	public class CardMeasurer {
		readonly ICardStringMeasurer stringMeasurer;
		readonly Dictionary<CardLayoutData, CardContentSize> contentSizes = new Dictionary<CardLayoutData, CardContentSize>();
		public CardMeasurer(ICardStringMeasurer stringMeasurer) {
			this.stringMeasurer = stringMeasurer;
		}
		/// <summary>
		/// The smallest content size that holds every card.
		/// </summary>
		public Size MinContentSize { get; private set; }
		public void Update(IList<CardLayoutData> cards) {
			contentSizes.Clear();
			Size minSize = Size.Empty;
			foreach(CardLayoutData card in cards) {
				CardContentSize contentSize = Measure(card);
				contentSizes[card] = contentSize;
				IList<CardRowBase> rows = card.CardModel.Layout.Rows;
				// A card is as wide as its widest row. A card with no rows gives 0.
				int width = rows.Select((row, i) => GetRowWidth(row, contentSize.RowContentSizes[i])).DefaultIfEmpty(0).Max();
				int height = GetRowHeights(card).Heights.Sum();
				minSize = new Size(Math.Max(minSize.Width, width), Math.Max(minSize.Height, height));
			}
			MinContentSize = minSize;
		}
		public CardContentSize GetContentSize(CardLayoutData card) {
			return contentSizes[card];
		}
		public CardRowHeights GetRowHeights(CardLayoutData card) {
			var heights = new List<int>();
			var descents = new List<int>();
			foreach(RowSizes row in contentSizes[card].RowContentSizes) {
				// Splits each element into ascent (height minus descent) and descent so parts line
				// up on one baseline. Elements (height 20, descent 4) and (16, 2) give ascent 16,
				// descent 4 and a row height of 20.
				int descent = row.ElementSizes.Select(s => s.Descent).DefaultIfEmpty(0).Max();
				int ascent = row.ElementSizes.Select(s => s.Size.Height - s.Descent).DefaultIfEmpty(0).Max();
				heights.Add(ascent + descent);
				descents.Add(descent);
			}
			return new CardRowHeights(heights, descents);
		}
		internal static int GetRowWidth(CardRowBase row, RowSizes sizes) {
			CardRow cardRow = row as CardRow;
			// The row indent is added once between each pair of elements; sparkline rows add none.
			// Widths 40, 20 and 30 with indent 5 give 100.
			int gaps = cardRow == null ? 0 : cardRow.Indent * Math.Max(0, sizes.ElementSizes.Count - 1);
			return sizes.ElementSizes.Sum(s => s.Size.Width) + gaps;
		}
		CardContentSize Measure(CardLayoutData card) {
			var contentSize = new CardContentSize();
			foreach(CardRowBase row in card.CardModel.Layout.Rows) {
				var rowSizes = new RowSizes();
				CardRow cardRow = row as CardRow;
				if(cardRow != null) {
					foreach(CardRowElement element in cardRow.Elements)
						rowSizes.ElementSizes.Add(MeasureElement(card, element));
				}
				else
					rowSizes.ElementSizes.Add(new ElementSize(new Size(0, ((CardSparklineRow)row).Height), 0));
				contentSize.RowContentSizes.Add(rowSizes);
			}
			return contentSize;
		}
		ElementSize MeasureElement(CardLayoutData card, CardRowElement element) {
			CardRowDataElement dataElement = element as CardRowDataElement;
			if(dataElement == null) {
				// An element that is not a data element is treated as an indicator and sized as a
				// square with no descent.
				int size = ((CardRowIndicatorElement)element).Size;
				return new ElementSize(new Size(size, size), 0);
			}
			// A null display text is measured as an empty string.
			return stringMeasurer.MeasureString(card.GetCardElementTuple(dataElement.ValueType.ToString()).DisplayText ?? string.Empty, dataElement.FontSize);
		}
	}
}
