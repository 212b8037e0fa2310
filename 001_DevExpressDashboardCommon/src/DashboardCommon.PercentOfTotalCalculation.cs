/*
 * Divides each value by the total of its window, giving its share as a fraction that GetAutoFormat
 * displays with the percent format. The calculation has no settings, so Equals is always true,
 * AssignCore copies nothing, and its XML is an empty element.
 */
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;
using DevExpress.PivotGrid.Criteria;
using DevExpress.DashboardCommon.Localization;

namespace DevExpress.DashboardCommon {
	public class PercentOfTotalCalculation : BaseCalculation<PercentOfTotalCalculation> {
		internal const string xmlName = "PercentOfTotal";
		protected override bool Equals(PercentOfTotalCalculation other) {
			return true;
		}
		internal override DataItemNumericFormat GetAutoFormat() {
			return GetDefaultPercentageFormat();
		}

		protected override void AssignCore(PercentOfTotalCalculation source) { }
		protected override CriteriaOperator GetCriteria(CriteriaOperator argument) {
			// For example, 25 against a window total of 100 gives 0.25.
			return argument.ToDouble() / CriteriaUtils.WindowTotal(argument);
		}
		protected override string GetNameFormatString() {
			return DashboardLocalizer.GetString(DashboardStringId.PercentOfTotalCalculationMeasureCaptionFormatString);
		}

		protected internal override XElement SaveToXml() {
			return new XElement(xmlName);
		}
		protected internal override void LoadFromXml(XElement element) {
		}
	}
}
