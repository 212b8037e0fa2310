/*
 * Drives the card item view. Update builds a data controller, collects one layout entry per card,
 * and raises CustomDisplayText for each element. It then measures the cards and gives the arranger
 * a minimum cell size of content plus padding. The host must then call GetVirtualSize to compute
 * the grid before Draw, GetHitItem or GetToolTipInfo give results. Draw finds the cell range
 * covered by the display rectangle, moves each visible card's bounds into display coordinates, and
 * hands the presenter's draw properties to the caller's drawCard callback.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using System.Collections.Generic;
using DevExpress.Utils;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardDashboardItemViewControl {
		static Padding ScalePadding(Padding padding) {
			return ScaleUtils.ScalePadding(padding);
		}
		static Size ScaleSize(Size size) {
			return ScaleUtils.ScaleValue(size, false);
		}
		static int ScaleValue(int value) {
			return ScaleUtils.ScaleValue(value, false);
		}
		readonly CardContentArranger arranger = new CardContentArranger();
		readonly CardLayoutPresenter presenter = new CardLayoutPresenter();
		readonly Padding contentPadding;
		IList<CardLayoutData> cardsData = new List<CardLayoutData>();
		CardViewerDataController dataController;
		CardMeasurer cardMeasurer;
		public bool IsDataReduced { get { return dataController != null && dataController.IsDataReduced; } }
		protected bool HasSeriesDimensions { get; set; }
		public event EventHandler<CardDisplayTextEventArgs> CustomDisplayText;
		public CardDashboardItemViewControl(ICardStringMeasurer stringMeasurer) : this(stringMeasurer, Padding.Empty) { }
		public CardDashboardItemViewControl(ICardStringMeasurer stringMeasurer, Padding contentPadding) {
			cardMeasurer = new CardMeasurer(stringMeasurer);
			// Padding.Empty selects the default content padding. The chosen padding is scaled
			// once, here.
			this.contentPadding = ScalePadding(contentPadding != Padding.Empty ? contentPadding : DefaultCardMeasurements.DefaultContentPadding);
		}
		public void Update(CardDashboardItemViewModel viewModel, MultiDimensionalData data, bool drilledDown = false, bool isDesignMode = false) {
			cardsData.Clear();
			HasSeriesDimensions = viewModel.HasSeriesDimensions;
			dataController = new CardViewerDataController(data, viewModel, drilledDown, isDesignMode);
			// Subscribers can rewrite an element's DisplayText or Value. The list is built before
			// measuring, so rewritten texts change card sizes.
			IEnumerable<CardLayoutData> cardLayoutData = dataController.GetCardLayoutData((tuple) => {
				if(CustomDisplayText != null)
					CustomDisplayText(this, new CardDisplayTextEventArgs(tuple));
			});
			cardsData = new List<CardLayoutData>(cardLayoutData);
			cardMeasurer.Update(cardsData);
			Size minContentSize = ScaleSize(cardMeasurer.MinContentSize);
			// Padding is added here. The arranger adds the item margin on top of this.
			Size minCellSize = new Size(minContentSize.Width + contentPadding.Horizontal, minContentSize.Height + contentPadding.Vertical);
			arranger.Update(minCellSize, cardsData.Count, viewModel.ContentDescription.ArrangementMode, viewModel.ContentDescription.LineCount);
		}
		public void Draw(Rectangle displayBounds, IList selectedValues, IList highlightedValues, Action<Rectangle, IEnumerable<DrawProperties>, bool, bool> drawCard) {
			// The first and last cells are found from the display rectangle's corners. Cells in
			// between that lie outside it are skipped by the intersection check below.
			int startIndex = arranger.GetHitCellIndex(displayBounds.Location);
			if(startIndex == -1)
				return;
			int endIndex = arranger.GetHitCellIndex(new Point(displayBounds.Right, displayBounds.Bottom));
			// Clamped because the bottom-right corner can fall in an empty cell past the last
			// card.
			endIndex = Math.Min(endIndex, cardsData.Count - 1);
			presenter.Reset();
			for(int i = startIndex; i <= endIndex; i++) {
				Rectangle calcBounds = arranger.CalcCardBounds(i);
				CardLayoutData cardLayoutData = cardsData[i];
				CardLayoutViewModel cardLayoutModel = cardLayoutData.CardModel;
				bool isSelected = IsCardHighlighted(selectedValues, cardLayoutData);
				bool isHighlighted = IsCardHighlighted(highlightedValues, cardLayoutData);
				if(displayBounds.IntersectsWith(calcBounds)) {
					// Moves bounds from virtual-area coordinates into coordinates relative to the
					// display rectangle.
					calcBounds.Location = new Point(calcBounds.Location.X - displayBounds.Location.X, calcBounds.Location.Y - displayBounds.Location.Y);
					// A model MaxWidth is scaled like MinWidth; a missing value stays null.
					int? maxWidth = cardLayoutModel.MaxWidth == null ? null : (int?)ScaleValue(cardLayoutModel.MaxWidth.Value);
					Rectangle contentBounds = presenter.GetCardContentBounds(calcBounds.Size, ScaleValue(cardLayoutModel.MinWidth), maxWidth, contentPadding);
					drawCard(calcBounds, presenter.GetDrawProperties(cardsData[i], cardMeasurer, contentBounds, i), isSelected, isHighlighted);
				}
			}
		}
		/// <summary>
		/// Returns null when the point hits no card.
		/// </summary>
		public IValuesProvider GetHitItem(Point location) {
			int hitCardIndex = arranger.GetHitCardIndex(location);
			if(hitCardIndex == -1 || cardsData.Count <= hitCardIndex)
				return null;
			return cardsData[hitCardIndex];
		}
		public ToolTipControlInfo GetToolTipInfo(Point location) {
			int hitCardIndex = arranger.GetHitCardIndex(location);
			Point cardLocation = arranger.CalcCardBounds(hitCardIndex).Location;
			// The tooltip lookup gets the point relative to the hit card's top-left corner.
			Point newLocation = new Point(location.X - cardLocation.X, location.Y - cardLocation.Y);
			return presenter.GetToolTipInfo(newLocation, hitCardIndex);
		}
		public void UpdateVisualState(CardStyleProperties styleProperties) {
			presenter.Initialize(styleProperties);
			// A layout computed earlier keeps its old cell sizes until GetVirtualSize runs again.
			arranger.ItemMargin = styleProperties.Margin;
		}
		public Size GetVirtualSize(Size clientSize) {
			return GetVirtualSize(clientSize, null);
		}
		public Size GetVirtualSize(Size clientSize, int? scrollSize) {
			return arranger.GetVirtualSize(clientSize, scrollSize);
		}
		public void SetIgnoreMargins(bool ignoreMargins) {
			arranger.IgnoreMargins = ignoreMargins;
		}
		/// <summary>
		/// Used for both selection and highlight. Matches only when the item has series dimensions
		/// and an entry is a list equal to the card's selection values; entries that are not lists
		/// are ignored.
		/// </summary>
		bool IsCardHighlighted(IList highlightedValues, CardLayoutData cardData) {
			if(highlightedValues != null && HasSeriesDimensions) {
				foreach(var highlightedValue in highlightedValues) {
					IList highlightedAxisPoints = highlightedValue as IList;
					if(highlightedAxisPoints != null && DataUtils.AreListsEqual(highlightedAxisPoints, cardData.SelectionValues))
						return true;
				}
			}
			return false;
		}
	}
}
