using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
namespace DevExpress.DashboardCommon.Viewer {
	/// <summary>
	/// Places a card's rows and elements in its content bounds. Leading Top rows (Left elements) stack
	/// from the start, trailing Bottom rows (Right elements) from the end, and the rest are centred;
	/// the elements of a row share one baseline. What was drawn last is kept per card for tooltips.
	/// </summary>
	public class CardLayoutPresenter {
		readonly Dictionary<int, List<DrawProperties>> drawnCards = new Dictionary<int, List<DrawProperties>>();
		CardStyleProperties style = new CardStyleProperties();
		public void Initialize(CardStyleProperties styleProperties) {
			style = styleProperties;
		}
		public void Reset() {
			drawnCards.Clear();
		}
		/// <summary>
		/// The content keeps to the card's minimum and maximum width and is centred in the card.
		/// </summary>
		public Rectangle GetCardContentBounds(Size cardSize, int minWidth, int? maxWidth, Padding padding) {
			int width = Math.Max(minWidth, cardSize.Width - padding.Horizontal);
			if(maxWidth.HasValue)
				width = Math.Min(width, maxWidth.Value);
			return new Rectangle((cardSize.Width - width) / 2, padding.Top, width, Math.Max(0, cardSize.Height - padding.Vertical));
		}
		public IEnumerable<DrawProperties> GetDrawProperties(CardLayoutData card, CardMeasurer measurer, Rectangle contentBounds, int cardIndex) {
			var result = new List<DrawProperties>();
			IList<CardRowBase> rows = card.CardModel.Layout.Rows;
			CardContentSize contentSize = measurer.GetContentSize(card);
			CardRowHeights rowHeights = measurer.GetRowHeights(card);
			int[] tops = Arrange(rows.Select(r => (int)r.VerticalAlignment).ToArray(), rowHeights.Heights.ToArray(), 0, contentBounds.Top, contentBounds.Bottom);
			for(int i = 0; i < rows.Count; i++) {
				CardRow row = rows[i] as CardRow;
				if(row == null) {
					result.Add(new DrawProperties { Bounds = new Rectangle(contentBounds.Left, tops[i], contentBounds.Width, rowHeights.Heights[i]), IsSparkline = true });
					continue;
				}
				IList<ElementSize> sizes = contentSize.RowContentSizes[i].ElementSizes;
				int[] lefts = Arrange(row.Elements.Select(e => (int)e.HorizontalAlignment).ToArray(), sizes.Select(s => s.Size.Width).ToArray(), row.Indent, contentBounds.Left, contentBounds.Right);
				int baseline = tops[i] + rowHeights.Heights[i] - rowHeights.RowMaxDescents[i];
				for(int j = 0; j < row.Elements.Count; j++) {
					ElementSize size = sizes[j];
					var properties = new DrawProperties { Element = row.Elements[j], Bounds = new Rectangle(lefts[j], baseline - (size.Size.Height - size.Descent), size.Size.Width, size.Size.Height) };
					CardRowDataElement dataElement = row.Elements[j] as CardRowDataElement;
					if(dataElement != null) {
						properties.Text = card.GetCardElementTuple(dataElement.ValueType.ToString()).DisplayText;
						properties.FontSize = dataElement.FontSize;
						properties.ForeColor = style.GetColor(dataElement.PredefinedForeColor);
					}
					else {
						CardElementTuple variation = card.GetCardElementTuple(CardRowDataElementType.AbsoluteVariation.ToString());
						properties.IndicatorType = variation.IndicatorType;
						properties.IsGood = variation.IsGood;
					}
					result.Add(properties);
				}
			}
			drawnCards[cardIndex] = result;
			return result;
		}
		/// <summary>
		/// The full text of the element under a point given relative to the card.
		/// </summary>
		public ToolTipControlInfo GetToolTipInfo(Point location, int cardIndex) {
			List<DrawProperties> drawn;
			if(!drawnCards.TryGetValue(cardIndex, out drawn))
				return null;
			DrawProperties hit = drawn.FirstOrDefault(p => !string.IsNullOrEmpty(p.Text) && p.Bounds.Contains(location));
			return hit == null ? null : new ToolTipControlInfo(hit, hit.Text);
		}
		// alignments: 0 start, 1 centre, 2 end; returns the start coordinate of every part.
		static int[] Arrange(int[] alignments, int[] sizes, int gap, int start, int end) {
			int count = sizes.Length, first = 0, last = count;
			while(first < count && alignments[first] == 0)
				first++;
			while(last > first && alignments[last - 1] == 2)
				last--;
			var positions = new int[count];
			int position = start;
			for(int i = 0; i < first; i++) {
				positions[i] = position;
				position += sizes[i] + gap;
			}
			int endPosition = end;
			for(int i = count - 1; i >= last; i--) {
				endPosition -= sizes[i];
				positions[i] = endPosition;
				endPosition -= gap;
			}
			int middle = 0;
			for(int i = first; i < last; i++)
				middle += sizes[i] + (i > first ? gap : 0);
			position += Math.Max(0, (endPosition - position - middle) / 2);
			for(int i = first; i < last; i++) {
				positions[i] = position;
				position += sizes[i] + gap;
			}
			return positions;
		}
	}
}
