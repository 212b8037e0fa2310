// Stand-in for the chart control's axis events and the dashboard chart viewer's formatting pieces (axis label formats and value formatters).
using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts {
	public class AxisBase {
		public AxisBase(string name) { Name = name; }
		public string Name { get; }
	}
	public class AxisYBase : AxisBase {
		public AxisYBase(string name) : base(name) { }
	}
	public class RangeChange {
		public RangeChange(object oldValue, object newValue) {
			OldValue = oldValue;
			NewValue = newValue;
		}
		public object OldValue { get; }
		public object NewValue { get; }
	}
	public class AxisRangeChangedEventArgs : EventArgs {
		public AxisRangeChangedEventArgs(AxisBase axis, RangeChange minChange, RangeChange maxChange) {
			Axis = axis;
			MinChange = minChange;
			MaxChange = maxChange;
		}
		public AxisBase Axis { get; }
		public RangeChange MinChange { get; }
		public RangeChange MaxChange { get; }
	}
	public interface IAxisLabelFormatter { }
	// Only the axis ranges of the chart are kept: setting one raises AxisRangeChanged with the old and new limits.
	public class ChartControl {
		readonly Dictionary<AxisBase, Tuple<object, object>> ranges = new Dictionary<AxisBase, Tuple<object, object>>();
		public event EventHandler<AxisRangeChangedEventArgs> AxisRangeChanged;
		/// <summary>
		/// In this stub, a range is set through the control itself. In XtraCharts, ChartControl is
		/// a Windows Forms control and ranges are set on the axes' own range objects.
		/// </summary>
		public void SetAxisRange(AxisBase axis, object minValue, object maxValue) {
			Tuple<object, object> old;
			ranges.TryGetValue(axis, out old);
			ranges[axis] = Tuple.Create(minValue, maxValue);
			AxisRangeChanged?.Invoke(this, new AxisRangeChangedEventArgs(axis, new RangeChange(old?.Item1, minValue), new RangeChange(old?.Item2, maxValue)));
		}
	}
}
namespace DevExpress.Charts.Native {
	public interface IAxisLabelFormatterCore {
		string GetAxisLabelText(object axisValue);
	}
}
namespace DevExpress.DashboardCommon {
	public enum DataItemNumericUnit { Ones, Thousands, Millions, Billions }
	public class DateTimeFormatOptions {
		public string FormatString { get; set; } = "d";
	}
}
namespace DevExpress.DashboardCommon.ViewModel {
	public class DateTimeFormatViewModel {
		public DateTimeFormatViewModel(DateTimeFormatOptions options) {
			FormatString = options == null ? "d" : options.FormatString;
		}
		public string FormatString { get; }
	}
	public class NumericFormatViewModel {
		public DataItemNumericUnit Unit { get; set; }
		public int Precision { get; set; }
	}
	public class ValueFormatViewModel {
		public ValueFormatViewModel() { }
		public ValueFormatViewModel(DateTimeFormatViewModel dateTimeFormat) { DateTimeFormat = dateTimeFormat; }
		public ValueFormatViewModel(NumericFormatViewModel numericFormat) { NumericFormat = numericFormat; }
		public DateTimeFormatViewModel DateTimeFormat { get; }
		public NumericFormatViewModel NumericFormat { get; }
	}
	public class AxisXLabelFormatViewModel {
		public DateTimeFormatViewModel DateTimeFormat { get; set; }
	}
	public class ChartArgumentViewModel {
		public bool AxisXDateTimeFormatSupported { get; set; }
		public bool AxisXNumericFormatSupported { get; set; }
		public AxisXLabelFormatViewModel AxisXLabelFormat { get; set; }
	}
	public class ChartDashboardItemViewModel {
		public ChartArgumentViewModel Argument { get; set; } = new ChartArgumentViewModel();
		// Formats set for single axes, keyed by the axis object.
		public Dictionary<object, ValueFormatViewModel> AxisFormats { get; } = new Dictionary<object, ValueFormatViewModel>();
	}
}
namespace DevExpress.DashboardCommon.Native {
	public abstract class FormatterBase {
		public abstract string Format(object value);
		public static FormatterBase CreateFormatter(ValueFormatViewModel format) {
			if(format.DateTimeFormat != null)
				return new DateTimeFormatter(format.DateTimeFormat.FormatString);
			if(format.NumericFormat != null)
				return new NumericFormatter(CultureInfo.CurrentCulture, format.NumericFormat.Unit, format.NumericFormat.Precision);
			return new GeneralFormatter();
		}
		protected static bool IsNumeric(object value) {
			return value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte
				|| value is double || value is float || value is decimal;
		}
		class GeneralFormatter : FormatterBase {
			public override string Format(object value) { return Convert.ToString(value, CultureInfo.CurrentCulture); }
		}
		class DateTimeFormatter : FormatterBase {
			readonly string formatString;
			public DateTimeFormatter(string formatString) { this.formatString = formatString; }
			public override string Format(object value) {
				return value is DateTime ? ((DateTime)value).ToString(formatString, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
			}
		}
	}
	// Divides by the unit (K, M, B) and shows the given number of decimals.
	public class NumericFormatter : FormatterBase {
		static readonly string[] suffixes = { "", "K", "M", "B" };
		readonly CultureInfo culture;
		readonly DataItemNumericUnit unit;
		readonly int precision;
		public NumericFormatter(CultureInfo culture, DataItemNumericUnit unit, int precision) {
			this.culture = culture;
			this.unit = unit;
			this.precision = precision;
		}
		// The unit follows the larger limit; the decimals follow the width of the range in that unit.
		public static NumericFormatter CreateInstance(CultureInfo culture, double min, double max) {
			DataItemNumericUnit unit = NumericFormatViewModelGenerator.GetUnit(Math.Max(Math.Abs(min), Math.Abs(max)));
			double range = (max - min) / NumericFormatViewModelGenerator.GetDivisor(unit);
			return new NumericFormatter(culture, unit, range == 0 || range >= 10 ? 0 : range >= 1 ? 1 : 2);
		}
		public override string Format(object value) {
			if(!IsNumeric(value))
				return Convert.ToString(value, culture);
			double scaled = Convert.ToDouble(value, culture) / NumericFormatViewModelGenerator.GetDivisor(unit);
			return scaled.ToString("N" + precision, culture) + suffixes[(int)unit];
		}
	}
	public class NumericAxisPercentFormatter : FormatterBase {
		public override string Format(object value) {
			return IsNumeric(value) ? Convert.ToDouble(value).ToString("P0", CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
	public class NumericAxisScientificFormatter : FormatterBase {
		public override string Format(object value) {
			return IsNumeric(value) ? Convert.ToDouble(value).ToString("0.##E+0", CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
	public static class NumericFormatViewModelGenerator {
		// The unit follows the larger of the two values; whole numbers in ones get no decimals, scaled values under 10 get one.
		public static NumericFormatViewModel CreateAutoScaleModel(object firstValue, object lastValue) {
			double first = ToDouble(firstValue), last = ToDouble(lastValue);
			DataItemNumericUnit unit = GetUnit(Math.Max(Math.Abs(first), Math.Abs(last)));
			double largest = Math.Max(Math.Abs(first), Math.Abs(last)) / GetDivisor(unit);
			int precision = unit == DataItemNumericUnit.Ones ? (first % 1 == 0 && last % 1 == 0 ? 0 : 2) : (largest < 10 ? 1 : 0);
			return new NumericFormatViewModel { Unit = unit, Precision = precision };
		}
		internal static DataItemNumericUnit GetUnit(double magnitude) {
			return magnitude >= 1e9 ? DataItemNumericUnit.Billions : magnitude >= 1e6 ? DataItemNumericUnit.Millions : magnitude >= 1e3 ? DataItemNumericUnit.Thousands : DataItemNumericUnit.Ones;
		}
		internal static double GetDivisor(DataItemNumericUnit unit) {
			return Math.Pow(1000, (int)unit);
		}
		static double ToDouble(object value) {
			try { return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture); }
			catch(FormatException) { return 0; }
			catch(InvalidCastException) { return 0; }
		}
	}
}
namespace DevExpress.DashboardCommon.Viewer {
	public enum ChartArgumentType { String, Numeric, DateTime }
	// The chart's arguments in display order; a qualitative axis carries an argument's index.
	public class ChartViewerDataControllerBase {
		readonly IList<object> arguments;
		public ChartViewerDataControllerBase(ChartArgumentType argumentType, IList<object> arguments) {
			ArgumentType = argumentType;
			this.arguments = arguments;
		}
		public ChartArgumentType ArgumentType { get; }
		public object FirstArgumentValue { get { return arguments.Count > 0 ? arguments[0] : null; } }
		public object LastArgumentValue { get { return arguments.Count > 0 ? arguments[arguments.Count - 1] : null; } }
		public object GetArgumentValue(object axisValue) {
			if(axisValue is int && ArgumentType != ChartArgumentType.Numeric && (int)axisValue >= 0 && (int)axisValue < arguments.Count)
				return arguments[(int)axisValue];
			return axisValue;
		}
		public string GetArgumentDisplayText(object axisValue) {
			object value = GetArgumentValue(axisValue);
			return value is DateTime ? ((DateTime)value).ToString("d", CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
	public class DashboardChartControlViewer {
		public DashboardChartControlViewer(ChartControl chartControl, ChartViewerDataControllerBase dataController, ChartDashboardItemViewModel viewModel) {
			ChartControl = chartControl;
			DataController = dataController;
			ViewModel = viewModel;
		}
		public ChartControl ChartControl { get; }
		public ChartViewerDataControllerBase DataController { get; private set; }
		public ChartDashboardItemViewModel ViewModel { get; private set; }
		public HashSet<object> PercentAxes { get; } = new HashSet<object>();
		public HashSet<object> ScientificAxes { get; } = new HashSet<object>();
		public event EventHandler Invalidated;
		public bool IsPercentAxis(object axis) { return PercentAxes.Contains(axis); }
		public bool IsScientificAxis(object axis) { return ScientificAxes.Contains(axis); }
		public void Update(ChartDashboardItemViewModel viewModel, ChartViewerDataControllerBase dataController) {
			ViewModel = viewModel;
			DataController = dataController;
			Invalidated?.Invoke(this, EventArgs.Empty);
		}
	}
	public class DashboardScatterChartControlViewer : DashboardChartControlViewer {
		public DashboardScatterChartControlViewer(ChartControl chartControl, ChartViewerDataControllerBase dataController, ChartDashboardItemViewModel viewModel)
			: base(chartControl, dataController, viewModel) { }
	}
	public abstract class AxisLabelDisplayTextProviderBase {
		readonly Dictionary<object, FormatterBase> axisFormatters = new Dictionary<object, FormatterBase>();
		protected AxisLabelDisplayTextProviderBase(DashboardChartControlViewer viewer) {
			Viewer = viewer;
			viewer.Invalidated += (sender, e) => Invalidate();
		}
		protected DashboardChartControlViewer Viewer { get; }
		protected ChartDashboardItemViewModel ViewModel { get { return Viewer.ViewModel; } }
		public string FormatValue(object axis, object value) {
			return FormatValueInternal(axis, value);
		}
		protected abstract string FormatValueInternal(object axis, object value);
		protected FormatterBase GetAxisFormatter(object axis) {
			FormatterBase formatter;
			ValueFormatViewModel format;
			if(axis == null)
				return null;
			if(axisFormatters.TryGetValue(axis, out formatter))
				return formatter;
			formatter = ViewModel.AxisFormats.TryGetValue(axis, out format) ? FormatterBase.CreateFormatter(format) : null;
			axisFormatters[axis] = formatter;
			return formatter;
		}
		protected virtual void Invalidate() {
			axisFormatters.Clear();
		}
	}
}
