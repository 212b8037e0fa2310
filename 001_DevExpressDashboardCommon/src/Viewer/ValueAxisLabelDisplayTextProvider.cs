/*
 * Turns value axis numbers into label text. An axis's own formatter wins. Otherwise percent or
 * scientific axes use lazily created shared formatters, and any other axis uses a numeric
 * formatter built per call from the current culture and the axis's last known range. Ranges come
 * from the chart's AxisRangeChanged event and are cleared by Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DevExpress.DashboardCommon.Native;
using DevExpress.XtraCharts;
namespace DevExpress.DashboardCommon.Viewer {
	public class ValueAxisLabelDisplayTextProvider : AxisLabelDisplayTextProviderBase {
		NumericAxisPercentFormatter PercentFormatter {
			get {
				if(percentFormatter == null)
					percentFormatter = new NumericAxisPercentFormatter();
				return percentFormatter;
			}
		}
		NumericAxisScientificFormatter ScientificFormatter {
			get {
				if(scientificFormatter == null)
					scientificFormatter = new NumericAxisScientificFormatter();
				return scientificFormatter;
			}
		}
		/// <summary>
		/// Last known range per axis object, filled by OnAxisRangeChanged.
		/// </summary>
		readonly Dictionary<object, double> rangeMaxValues = new Dictionary<object, double>();
		readonly Dictionary<object, double> rangeMinValues = new Dictionary<object, double>();
		NumericAxisPercentFormatter percentFormatter;
		NumericAxisScientificFormatter scientificFormatter;
		public ValueAxisLabelDisplayTextProvider(DashboardChartControlViewer viewer)
			: base(viewer) {
			viewer.ChartControl.AxisRangeChanged += (sender, e) => OnAxisRangeChanged(e);
		}
		protected override string FormatValueInternal(object axis, object value) {
			FormatterBase axisFormatter = GetAxisFormatter(axis);
			if(axisFormatter != null)
				return axisFormatter.Format(value);
			if(Viewer.IsPercentAxis(axis))
				return PercentFormatter.Format(value);
			if(Viewer.IsScientificAxis(axis))
				return ScientificFormatter.Format(value);
			// An axis with no recorded range formats with a range of 0 to 0.
			double rangeMinValue;
			if(!rangeMinValues.TryGetValue(axis, out rangeMinValue))
				rangeMinValue = 0;
			double rangeMaxValue;
			if(!rangeMaxValues.TryGetValue(axis, out rangeMaxValue))
				rangeMaxValue = 0;
			NumericFormatter axisValueFormatter = NumericFormatter.CreateInstance(Thread.CurrentThread.CurrentCulture, rangeMinValue, rangeMaxValue);
			return axisValueFormatter.Format(value);
		}
		void OnAxisRangeChanged(AxisRangeChangedEventArgs e) {
			// Ranges are kept for Y axes, and for every axis on a scatter chart viewer.
			if(e.Axis is AxisYBase || Viewer is DashboardScatterChartControlViewer) {
				try {
					rangeMinValues[e.Axis] = Convert.ToDouble(e.MinChange.NewValue);
					rangeMaxValues[e.Axis] = Convert.ToDouble(e.MaxChange.NewValue);
				} catch {
					rangeMinValues[e.Axis] = 0;
					rangeMaxValues[e.Axis] = 0;
				}
			}
		}
		protected override void Invalidate() {
			base.Invalidate();
			rangeMinValues.Clear();
			rangeMaxValues.Clear();
		}
	}
}
