/*
 * Describes a running total that accumulates each value together with everything before it, using
 * SummaryType. GetCriteria maps five summary types to dedicated running functions and handles any
 * other type with a window aggregate from the first position to the current one. Only a non-Sum
 * summary type is saved to XML.
 */
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataProcessing;
using DevExpress.DashboardCommon.Localization;

namespace DevExpress.DashboardCommon {
	public class RunningTotalCalculation : BaseCalculation<RunningTotalCalculation> {
		internal const string xmlName = "RunningTotal";
		const string xmlSummaryType = "SummaryType";

		const SummaryType defaultSummaryType = SummaryType.Sum;

		SummaryType summaryType = SummaryType.Sum;

		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.RunningTotalCalculationSummaryType))]
		[System.ComponentModel.DefaultValue(SummaryType.Sum)]
		public SummaryType SummaryType {
			get {
				return summaryType;
			}
			set {
				if(value != summaryType) {
					summaryType = value;
					RaiseChanged();
				}
			}
		}

		public RunningTotalCalculation() { }

		protected override bool Equals(RunningTotalCalculation other) {
			return SummaryType == other.SummaryType;
		}
		protected override void AssignCore(RunningTotalCalculation source) {
			summaryType = source.SummaryType;
		}
		protected override CriteriaOperator GetCriteria(CriteriaOperator argument) {
			switch (summaryType) {
				case SummaryType.Average:
					return new FunctionOperator("RunningAvg", argument);
				case SummaryType.Count:
					return new FunctionOperator("RunningCount", argument);
				case SummaryType.Max:
					return new FunctionOperator("RunningMax", argument);
				case SummaryType.Min:
					return new FunctionOperator("RunningMin", argument);
				case SummaryType.Sum:
					return new FunctionOperator("RunningSum", argument);
				default:
					// Each remaining summary type is converted to an aggregation type and applied
					// over a window that starts at the first position and ends at offset 0. Each
					// result therefore covers every value up to the current one.
					return InMemoryDataProcessor.WindowAggregateOperator.New(DataBindingHelper.ToAggregationType(SummaryType), argument, InMemoryDataProcessor.WindowFirstOperator.New(), 0);
			}
		}
		protected override string GetNameFormatString() {
			return DashboardLocalizer.GetString(DashboardStringId.RunningTotalCalculationMeasureCaptionFormatString);
		}

		protected internal override XElement SaveToXml() {
			XElement element = new XElement(xmlName);
			// Compares against Sum directly, which matches defaultSummaryType, so the default is
			// left out of the saved element.
			if(summaryType != SummaryType.Sum)
				element.Add(new XAttribute(xmlSummaryType, summaryType));
			return element;
		}
		protected internal override void LoadFromXml(XElement element) {
			// A missing attribute leaves the current summary type, which is Sum for a new
			// instance.
			string attrSummaryType = XmlHelper.GetAttributeValue(element, xmlSummaryType);
			if(attrSummaryType != null)
				summaryType = XmlHelper.EnumFromString<SummaryType>(attrSummaryType);
		}
	}
}
