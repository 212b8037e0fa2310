/*
 * Exercises the card dashboard item end to end: layout templates and their XML form, the card
 * arranger, the viewer control that turns multidimensional data into drawn cards, and the bound
 * image view. A fake string measurer makes every text size a simple function of length and font
 * size, so the bounds the tests check can be worked out by hand. The helpers build a one-card view
 * model and a two-region sales data set, and the Draw helper records every card the control
 * paints, which the assertions then inspect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using Xunit;

namespace Syderex.Tests.Dashboard {
	public class CardTests {
		/// <summary>
		/// Width is half the font size per character, height one and a half font sizes, and the
		/// trailing value a quarter of the font size; for "1200" at size 16 that gives 32 by 24 and
		/// 4, and for size 11 the quarter is 2 by integer division.
		/// </summary>
		class Measurer : ICardStringMeasurer {
			public ElementSize MeasureString(string text, int fontSize) {
				return new ElementSize(new Size(text.Length * fontSize / 2, fontSize * 3 / 2), fontSize / 4);
			}
		}
		static CardRowDataElement DataElement(CardLayout layout, int row, int element = 0) {
			return (CardRowDataElement)((CardRow)layout.Rows[row]).Elements[element];
		}
		/// <summary>
		/// One card whose actual value comes from "Sales" and target from "Plan"; with bySeries
		/// true the control makes one card per "Region" point instead of one card for the totals.
		/// </summary>
		static CardDashboardItemViewModel Cards(CardLayout layout, bool bySeries) {
			var viewModel = new CardDashboardItemViewModel { HasSeriesDimensions = bySeries, SeriesDimensionId = "Region" };
			viewModel.Cards.Add(new CardViewModel { ID = "Sales", TargetID = "Plan", Title = "Sales", ValueFormat = "0", Layout = new CardLayoutViewModel { Layout = layout } });
			return viewModel;
		}
		/// <summary>
		/// North beats its plan (1200 against 1000) and South misses it (800 against 950), so the
		/// two cards get opposite indicators; the null axis point holds the grand totals, 2000
		/// against 1950, used when there are no series.
		/// </summary>
		static MultiDimensionalData Sales() {
			var data = new MultiDimensionalData();
			foreach(var row in new[] { Tuple.Create("North", 1200, 1000), Tuple.Create("South", 800, 950) }) {
				AxisPoint point = data.AddAxisPoint("Region", row.Item1);
				data.SetValue(point, "Sales", row.Item2);
				data.SetValue(point, "Plan", row.Item3);
			}
			data.SetValue(null, "Sales", 2000);
			data.SetValue(null, "Plan", 1950);
			return data;
		}
		/// <summary>
		/// Asks the control for the full virtual size first and draws that whole area, so every
		/// card is reported; each tuple keeps the card bounds, its parts and whether it was drawn
		/// as selected, while the highlight flag is dropped.
		/// </summary>
		static List<Tuple<Rectangle, List<DrawProperties>, bool>> Draw(CardDashboardItemViewControl control, Size clientSize, IList selected = null) {
			var cards = new List<Tuple<Rectangle, List<DrawProperties>, bool>>();
			Size size = control.GetVirtualSize(clientSize, 0);
			control.Draw(new Rectangle(Point.Empty, size), selected, null, (bounds, parts, isSelected, isHighlighted) => cards.Add(Tuple.Create(bounds, parts.ToList(), isSelected)));
			return cards;
		}

		[Fact]
		public void TemplatesBuildTheirLayoutFromTheSlots() {
			// The lightweight template starts with three rows and a single 16-point actual value
			// in Accent2; turning on the delta indicator puts an indicator next to the main value
			// in row 0, and the sparkline adds a fourth row.
			var light = new CardLightweightLayoutTemplate();
			CardLayout layout = light.GetLayout();
			Assert.Equal(3, layout.Rows.Count);
			Assert.Single(((CardRow)layout.Rows[0]).Elements);
			Assert.Equal(CardRowDataElementType.ActualValue, DataElement(layout, 0).ValueType);
			Assert.Equal(16, DataElement(layout, 0).FontSize);
			Assert.Equal(CardPredefinedColor.Accent2, DataElement(layout, 0).PredefinedForeColor);
			light.DeltaIndicator.Visible = true;
			light.Sparkline.Visible = true;
			light.MainValue.ValueType = CardRowDataElementType.PercentVariation;
			layout = light.GetLayout();
			Assert.Equal(4, layout.Rows.Count);
			Assert.IsType<CardSparklineRow>(layout.Rows[3]);
			Assert.IsType<CardRowIndicatorElement>(((CardRow)layout.Rows[0]).Elements[1]);
			// Showing a percent variation instead of the actual value switches the main value
			// colour to Accent.
			Assert.Equal(CardPredefinedColor.Accent, DataElement(layout, 0).PredefinedForeColor);
			CardLayout stretched = new CardStretchedLayoutTemplate().GetLayout();
			Assert.Equal(6, stretched.Rows.Count);
			// The first five stretched rows hold one data element each with these font sizes; the
			// sixth is left out because it is not a data row.
			Assert.Equal(new[] { 11, 18, 11, 11, 20 }, Enumerable.Range(0, 5).Select(i => DataElement(stretched, i).FontSize));
			Assert.Equal(CardPredefinedColor.Accent, DataElement(stretched, 3).PredefinedForeColor);
		}
		[Fact]
		public void TemplateSlotsAndWidthsSurviveXml() {
			var template = new CardStretchedLayoutTemplate { MaxWidth = 300 };
			template.TopValue.ValueType = CardRowDataElementType.Title;
			template.TopValue.DimensionIndex = 2;
			template.Sparkline.Visible = false;
			var xml = new XElement("Template");
			template.SaveToXml(xml);
			// Only widths that differ from the defaults are written, so MinWidth is absent.
			Assert.Equal("300", (string)xml.Attribute("MaxWidth"));
			Assert.Null(xml.Attribute("MinWidth"));
			var loaded = new CardStretchedLayoutTemplate();
			loaded.LoadFromXml(xml);
			Assert.Equal(CardRowDataElementType.Title, loaded.TopValue.ValueType);
			Assert.Equal(2, loaded.TopValue.DimensionIndex);
			Assert.False(loaded.Sparkline.Visible);
			Assert.Equal(300, loaded.MaxWidth);
			var light = new CardLightweightLayoutTemplate();
			light.DeltaIndicator.Visible = true;
			xml = new XElement("Template");
			light.SaveToXml(xml);
			// With only a slot's visibility changed, nothing is written as an attribute of the
			// template element itself.
			Assert.False(xml.HasAttributes);
			light.MaxWidth = null;
			// The clone keeps the cleared MaxWidth, the default MinWidth of 100 and the slot
			// visibility.
			var copy = (CardLightweightLayoutTemplate)light.Clone();
			Assert.Null(copy.MaxWidth);
			Assert.Equal(100, copy.MinWidth);
			Assert.True(copy.DeltaIndicator.Visible);
		}
		[Fact]
		public void SlotEditsReachTheTemplate() {
			var template = new CardStretchedLayoutTemplate();
			int changes = 0;
			template.Changed += (sender, e) => changes++;
			// Slot edits raise the template's Changed event; the second, identical Visible
			// assignment raises nothing, so the count is two.
			template.BottomValue2.ValueType = CardRowDataElementType.Title;
			template.Sparkline.Visible = false;
			template.Sparkline.Visible = false;
			Assert.Equal(2, changes);
		}
		[Fact]
		public void ArrangerSizesPlacesAndHitsCards() {
			var arranger = new CardContentArranger();
			// The assertions below pin the arranger's results for 100 by 60 cards with a margin of
			// 10 in horizontal flow: a 500 by 300 client area is enough for 17 cards, and (1, 1)
			// lies outside every card.
			arranger.Update(new Size(100, 60), 10, ContentArrangementMode.FlowHorizontal, 0);
			Assert.Equal(new Size(500, 300), arranger.GetVirtualSize(new Size(500, 300), 17));
			Assert.Equal(new Rectangle(4, 4, 117, 92), arranger.CalcCardBounds(0));
			Assert.Equal(6, arranger.GetHitCardIndex(new Point(300, 150)));
			Assert.Equal(-1, arranger.GetHitCardIndex(new Point(1, 1)));
			// With a fixed row count of 2, card 1 sits below card 0 in the same column, so cards
			// fill columns top to bottom.
			arranger.Update(new Size(100, 60), 10, ContentArrangementMode.FixedRowCount, 2);
			arranger.GetVirtualSize(new Size(500, 300), 17);
			Rectangle first = arranger.CalcCardBounds(0), second = arranger.CalcCardBounds(1);
			Assert.Equal(first.X, second.X);
			Assert.True(second.Y > first.Y);
			Assert.Equal(1, arranger.GetHitCardIndex(new Point(second.X + 5, second.Y + 5)));
		}
		[Fact]
		public void ViewerTurnsDataIntoDrawnCards() {
			var template = new CardLightweightLayoutTemplate();
			template.DeltaIndicator.Visible = true;
			var control = new CardDashboardItemViewControl(new Measurer(), new Padding(10));
			// Prefixes "$" to integer values only, so measure texts such as "1200" change and
			// dimension texts such as "North" do not.
			control.CustomDisplayText += (sender, e) => { if(e.Value is int) e.DisplayText = "$" + e.DisplayText; };
			control.Update(Cards(template.GetLayout(), true), Sales());
			// The selection holds one value tuple, South, so only the second card is drawn as
			// selected.
			var cards = Draw(control, new Size(400, 200), new object[] { new object[] { "South" } });
			Assert.Equal(2, cards.Count);
			// The indicator part has no text, hence the null between the value and the series and
			// card titles.
			Assert.Equal(new[] { "$1200", null, "North", "Sales" }, cards[0].Item2.Select(p => p.Text));
			Assert.Equal(IndicatorType.UpArrow, cards[0].Item2[1].IndicatorType);
			Assert.Equal(IndicatorType.DownArrow, cards[1].Item2[1].IndicatorType);
			Assert.False(cards[1].Item2[1].IsGood);
			Assert.Equal(new[] { false, true }, cards.Select(c => c.Item3));
			Rectangle text = cards[0].Item2[0].Bounds;
			// Part bounds are relative to their card, so the card origin is added to get a control
			// point inside the value text.
			var inside = new Point(cards[0].Item1.X + text.X + 2, cards[0].Item1.Y + text.Y + 2);
			Assert.Equal(new object[] { "North" }, control.GetHitItem(inside).SelectionValues.Cast<object>());
			Assert.Equal("$1200", control.GetToolTipInfo(inside).Text);
			Assert.Null(control.GetHitItem(new Point(1, 1)));
		}
		[Fact]
		public void PresenterAlignsRowsAndElementsInTheContent() {
			CultureInfo culture = CultureInfo.CurrentCulture;
			// The variation texts are built during Update, so the invariant culture only has to be
			// in place for that call; the finally block restores the caller's culture even if
			// Update throws.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var control = new CardDashboardItemViewControl(new Measurer(), new Padding(10));
			try {
				control.Update(Cards(new CardStretchedLayoutTemplate().GetLayout(), false), Sales());
			}
			finally {
				CultureInfo.CurrentCulture = culture;
			}
			var card = Draw(control, new Size(300, 200)).Single();
			Size cardSize = card.Item1.Size;
			List<DrawProperties> parts = card.Item2;
			DrawProperties top = parts[0], indicator = parts[1], sparkline = parts.Last();
			Assert.Equal("2000", top.Text);
			// Every edge check here follows from the 10-pixel padding: content starts at 10 from
			// the left and ends 10 before the right and bottom card edges.
			Assert.Equal(10, top.Bounds.Left);
			Assert.Equal(cardSize.Width - 10, indicator.Bounds.Right);
			// The indicator is aligned to the text baseline: the top row uses font size 11, and
			// the fake measurer's trailing value for 11 is 2.
			Assert.Equal(top.Bounds.Bottom - 11 / 4, indicator.Bounds.Bottom);
			Assert.True(sparkline.IsSparkline);
			Assert.Equal(cardSize.Height - 10, sparkline.Bounds.Bottom);
			// "2.56 %" is (2000 - 1950) / 1950 with two decimals, and "50" is the absolute
			// difference.
			Assert.Equal(new[] { "2000", "Sales", "", "2.56 %", "50" }, parts.Where(p => p.Text != null).Select(p => p.Text));
		}
		/// <summary>
		/// Records the last image, URI and default flag, and the size mode, handed to it; alignment
		/// is ignored.
		/// </summary>
		class ImageSink : IBoundDashboardImage {
			public byte[] Data;
			public string Uri;
			public bool IsDefault;
			public ImageSizeMode SizeMode;
			public void UpdateImage(byte[] imageData, string uri, bool isDefaultImage, IExportUriResolver uriResolver) { Data = imageData; Uri = uri; IsDefault = isDefaultImage; }
			public void SetSizeMode(ImageSizeMode sizeMode) { SizeMode = sizeMode; }
			public void SetAlignment(ImageHorizontalAlignment horizontalAlignment, ImageVerticalAlignment verticalAlignment) { }
		}
		[Fact]
		public void BoundImageTakesTheDefaultTheBytesOrTheUri() {
			var sink = new ImageSink();
			var view = new BoundImageDashboardItemViewControl(sink);
			// Without data the view decodes the base64 default image and marks it as default.
			view.Update(null, new BoundImageDashboardItemViewModel { DefaultImageBase64String = Convert.ToBase64String(new byte[] { 1, 2 }) }, null);
			Assert.Equal(new byte[] { 1, 2 }, sink.Data);
			Assert.True(sink.IsDefault);
			var bytes = new MultiDimensionalData();
			bytes.AddAxisPoint("Photo", new byte[] { 7 });
			// In the default binding mode the dimension value itself is the image bytes.
			view.Update(bytes, new BoundImageDashboardItemViewModel { ImageDimensionId = "Photo", SizeMode = ImageSizeMode.Zoom }, null);
			Assert.Equal(new byte[] { 7 }, sink.Data);
			Assert.False(sink.IsDefault);
			Assert.Equal(ImageSizeMode.Zoom, sink.SizeMode);
			var names = new MultiDimensionalData();
			names.AddAxisPoint("Photo", "a.png");
			// In URI mode the dimension value is put into UriPattern, "img/{0}" with "a.png"
			// giving "img/a.png", and no bytes are passed.
			view.Update(names, new BoundImageDashboardItemViewModel { ImageDimensionId = "Photo", DataBindingMode = ImageBindingMode.Uri, UriPattern = "img/{0}" }, null);
			Assert.Equal("img/a.png", sink.Uri);
			Assert.Null(sink.Data);
		}
	}
}
