/*
 * Turns argument (X) axis values into chart label text. A formatter supplied for the axis is used
 * when there is one. Date-time arguments that the axis cannot format fall back to the data
 * controller's display text. In every other case a cached formatter is used, built from the view
 * model's date-time or numeric label format. Invalidate drops that cache so the next label builds
 * it again.
 */
using System.Windows.Forms;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;
namespace DevExpress.DashboardCommon.Viewer {
	public class ArgumentAxisLabelDisplayTextProvider : AxisLabelDisplayTextProviderBase {
		/// <summary>
		/// Shortcuts into the viewer's data controller and view model; each access re-reads them,
		/// so they always reflect the viewer's current state.
		/// </summary>
		ChartViewerDataControllerBase DataController { get { return Viewer.DataController; } }
		ChartArgumentType ArgumentType { get { return DataController.ArgumentType; } }
		ChartArgumentViewModel ArgumentViewModel { get { return ViewModel.Argument; } }
		FormatterBase formatter;
		/// <summary>
		/// Built lazily on first use and kept until Invalidate, so every label in one pass shares
		/// one formatter.
		/// </summary>
		FormatterBase Formatter {
			get {
				if(formatter == null)
					formatter = CreateFormatter();
				return formatter;
			}
		}
		public ArgumentAxisLabelDisplayTextProvider(DashboardChartControlViewer viewer) : base(viewer) {
		}
		protected override void Invalidate() {
			base.Invalidate();
			formatter = null;
		}
		protected override string FormatValueInternal(object axis, object value) {
			FormatterBase axisFormatter = GetAxisFormatter(axis);
			// Date-time arguments are never formatted as raw values. They go through
			// GetArgumentValue and the axis formatter, or else through the controller's display
			// text.
			if(ArgumentType == ChartArgumentType.DateTime) {
				if(ArgumentViewModel.AxisXDateTimeFormatSupported && axisFormatter != null) {
					object argValue = DataController.GetArgumentValue(value);
					return axisFormatter.Format(argValue);
				}
				return DataController.GetArgumentDisplayText(value);
			}
			if(axisFormatter == null)
				axisFormatter = Formatter;
			return axisFormatter.Format(value);
		}
		FormatterBase CreateFormatter() {
			return FormatterBase.CreateFormatter(CreateValueFormatViewModel());
		}
		ValueFormatViewModel CreateValueFormatViewModel() {
			// The date-time format wins when the axis supports it or the argument is a date-time
			// and a format exists. Otherwise a numeric auto-scale format is used if supported,
			// else a default format.
			if(ArgumentViewModel.AxisXDateTimeFormatSupported || ArgumentType == ChartArgumentType.DateTime) {
				DateTimeFormatViewModel dateTimeFormatModel = ArgumentViewModel.AxisXLabelFormat?.DateTimeFormat;
				if(dateTimeFormatModel != null)
					return new ValueFormatViewModel(dateTimeFormatModel);
			}
			if(ArgumentViewModel.AxisXNumericFormatSupported)
				return new ValueFormatViewModel(GetNumericFormatViewModel());
			return new ValueFormatViewModel();
		}
		NumericFormatViewModel GetNumericFormatViewModel() {
			// The numeric scale is chosen from the first and last argument values, so it follows
			// the data's range.
			return NumericFormatViewModelGenerator.CreateAutoScaleModel(DataController.FirstArgumentValue, DataController.LastArgumentValue);
		}
	}
}
