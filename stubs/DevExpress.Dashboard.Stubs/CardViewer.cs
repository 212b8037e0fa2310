// Stand-in for the viewer's data and view models of card and bound-image items, and the small viewer helpers around them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.DashboardCommon {
	public enum ContentArrangementMode { FlowHorizontal, FixedRowCount, FixedColumnCount }
	public enum IndicatorType { None, UpArrow, DownArrow }
}
namespace DevExpress.DashboardCommon.Data {
	public class SparklineTooltipValues {
		public object Start { get; set; }
		public object End { get; set; }
		public object Min { get; set; }
		public object Max { get; set; }
	}
}
namespace DevExpress.DashboardCommon.ViewerData {
	public class AxisPoint {
		public AxisPoint(string dimensionId, object value) {
			DimensionId = dimensionId;
			Value = value;
		}
		public string DimensionId { get; }
		public object Value { get; }
		/// <summary>
		/// The text here is just Convert.ToString of Value in the current culture. In the
		/// dashboard's own data model, an axis point's display text follows the dimension's format
		/// settings.
		/// </summary>
		public string DisplayText { get { return Convert.ToString(Value); } }
	}
	// Measure values per axis point; a null axis point stands for the grand total.
	public class MultiDimensionalData {
		readonly List<AxisPoint> axisPoints = new List<AxisPoint>();
		readonly Dictionary<Tuple<AxisPoint, string>, object> values = new Dictionary<Tuple<AxisPoint, string>, object>();
		public bool IsDataReduced { get; set; }
		public bool IsEmpty { get { return axisPoints.Count == 0 && values.Count == 0; } }
		public AxisPoint AddAxisPoint(string dimensionId, object value) {
			var point = new AxisPoint(dimensionId, value);
			axisPoints.Add(point);
			return point;
		}
		public void SetValue(AxisPoint point, string measureId, object value) {
			values[Tuple.Create(point, measureId)] = value;
		}
		public object GetValue(AxisPoint point, string measureId) {
			object value;
			return measureId != null && values.TryGetValue(Tuple.Create(point, measureId), out value) ? value : null;
		}
		public IList<AxisPoint> GetAxisPointsByDimensionId(string dimensionId) {
			return axisPoints.Where(p => p.DimensionId == dimensionId).ToList();
		}
	}
}
namespace DevExpress.DashboardCommon.ViewModel {
	public class ContentDescriptionViewModel {
		public ContentArrangementMode ArrangementMode { get; set; }
		public int LineCount { get; set; }
	}
	public class CardLayoutViewModel {
		public int MinWidth { get; set; }
		public int? MaxWidth { get; set; }
		public CardLayout Layout { get; set; }
	}
	// One card per series axis point: ID names the actual-value measure, TargetID the target measure (optional).
	public class CardViewModel {
		public string ID { get; set; }
		public string TargetID { get; set; }
		public string Title { get; set; }
		public string ValueFormat { get; set; }
		public CardLayoutViewModel Layout { get; set; }
	}
	public class CardDashboardItemViewModel {
		public ContentDescriptionViewModel ContentDescription { get; set; } = new ContentDescriptionViewModel();
		public bool HasSeriesDimensions { get; set; }
		public string SeriesDimensionId { get; set; }
		public List<CardViewModel> Cards { get; } = new List<CardViewModel>();
	}
	public enum ImageBindingMode { BinaryData, Uri }
	public enum ImageSizeMode { Clip, Stretch, Squeeze, Zoom }
	public enum ImageHorizontalAlignment { Left, Center, Right }
	public enum ImageVerticalAlignment { Top, Center, Bottom }
	public class BoundImageDashboardItemViewModel {
		public ImageBindingMode DataBindingMode { get; set; }
		public string DefaultImageBase64String { get; set; }
		public string ImageDimensionId { get; set; }
		public string UriPattern { get; set; }
		public ImageSizeMode SizeMode { get; set; }
		public ImageHorizontalAlignment HorizontalAlignment { get; set; }
		public ImageVerticalAlignment VerticalAlignment { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Printing {
	public interface IExportUriResolver { }
}
namespace DevExpress.DashboardCommon.Viewer {
	using DevExpress.DashboardCommon.Printing;
	using DevExpress.DashboardCommon.ViewModel;
	public interface IValuesProvider {
		IList SelectionValues { get; }
	}
	public interface IBoundDashboardImage {
		void UpdateImage(byte[] imageData, string uri, bool isDefaultImage, IExportUriResolver uriResolver);
		void SetSizeMode(ImageSizeMode sizeMode);
		void SetAlignment(ImageHorizontalAlignment horizontalAlignment, ImageVerticalAlignment verticalAlignment);
	}
	public class CardStyleProperties {
		public Size Margin { get; set; } = new Size(4, 4);
		public Color AccentColor { get; set; } = Color.SteelBlue;
		public Color Accent2Color { get; set; } = Color.Black;
		public Color SubordinateColor { get; set; } = Color.Gray;
		public Color GetColor(CardPredefinedColor color) {
			return color == CardPredefinedColor.Accent ? AccentColor : color == CardPredefinedColor.Accent2 ? Accent2Color : SubordinateColor;
		}
	}
	// One thing to paint on a card: a text, an indicator arrow or a sparkline, in bounds relative to the card.
	public class DrawProperties {
		public Rectangle Bounds { get; set; }
		public CardRowElement Element { get; set; }
		public string Text { get; set; }
		public int FontSize { get; set; }
		public Color ForeColor { get; set; }
		public IndicatorType IndicatorType { get; set; }
		public bool IsGood { get; set; }
		public bool IsSparkline { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Native {
	public static class DataUtils {
		public static bool AreListsEqual(IList list1, IList list2) {
			if(list1 == null || list2 == null || list1.Count != list2.Count)
				return list1 == list2;
			for(int i = 0; i < list1.Count; i++)
				if(!Equals(list1[i], list2[i]))
					return false;
			return true;
		}
	}
	public static class DefaultCardMeasurements {
		public static Padding DefaultContentPadding { get { return new Padding(10, 6, 10, 6); } }
	}
}
namespace DevExpress.Utils {
	// Scaling to the screen's DPI; the stand-in works at 96 DPI, where nothing changes.
	public static class ScaleUtils {
		public static Padding ScalePadding(Padding padding) { return padding; }
		public static Size ScaleValue(Size size, bool isVertical) { return size; }
		public static int ScaleValue(int value, bool isVertical) { return value; }
	}
}
