/*
 * Adapts a label display-text provider to the chart's label formatter interfaces, passing the
 * stored axis context with every value it is asked to format.
 */
using DevExpress.Charts.Native;
using DevExpress.XtraCharts;
namespace DevExpress.DashboardCommon.Viewer {
	public class AxisLabelFormatter : IAxisLabelFormatter, IAxisLabelFormatterCore {
		readonly object axisContext;
		readonly AxisLabelDisplayTextProviderBase displayTextProvider;
		public AxisLabelFormatter(object axisContext, AxisLabelDisplayTextProviderBase configurator) {
			this.displayTextProvider = configurator;
			this.axisContext = axisContext;
		}
		string IAxisLabelFormatterCore.GetAxisLabelText(object axisValue) {
			return displayTextProvider.FormatValue(axisContext, axisValue);
		}
	}
}
