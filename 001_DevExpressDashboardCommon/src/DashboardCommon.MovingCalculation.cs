/*
 * Describes a moving-window aggregate that applies SummaryType to each value over a window running
 * PreviousValuesCount positions back and NextValuesCount positions forward. StartOffset and
 * EndOffset turn those counts into the signed offsets that GetCriteria passes to the window
 * aggregate operator. The three settings round-trip through XML as attributes, written only when
 * they differ from the defaults of Sum, 2 and 0.
 */
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataProcessing;
using DevExpress.DashboardCommon.Localization;

namespace DevExpress.DashboardCommon {
	public class MovingCalculation : BaseCalculation<MovingCalculation> {
		internal const string xmlName = "Moving";
		const string xmlSummaryType = "SummaryType";
		const string xmlPreviousValuesCount = "PreviousValuesCount";
		const string xmlNextValuesCount = "NextValuesCount";

		const SummaryType defaultSummaryType = SummaryType.Sum;
		/// <summary>
		/// With these defaults the window spans offsets -2 through 0 relative to the current value.
		/// </summary>
		const int defaultPreviousValuesCount = 2;
		const int defaultNextValuesCount = 0;

		SummaryType summaryType = SummaryType.Sum;
		int previousValuesCount = defaultPreviousValuesCount;
		int nextValuesCount = defaultNextValuesCount;

		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.MovingCalculationSummaryType))]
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
		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.MovingCalculationPreviousValuesCount))]
		[System.ComponentModel.DefaultValue(defaultPreviousValuesCount)]
		public int PreviousValuesCount {
			get {
				return previousValuesCount;
			}
			set {
				if(value != previousValuesCount) {
					previousValuesCount = value;
					RaiseChanged();
				}
			}
		}
		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.MovingCalculationNextValuesCount))]
		[System.ComponentModel.DefaultValue(defaultNextValuesCount)]
		public int NextValuesCount {
			get {
				return nextValuesCount;
			}
			set {
				if(value != nextValuesCount) {
					nextValuesCount = value;
					RaiseChanged();
				}
			}
		}
		/// <summary>
		/// Negates the count in both directions: a PreviousValuesCount of 3 reads as -3, and
		/// setting -3 stores 3 through the property setter, which raises a change.
		/// </summary>
		internal int StartOffset {
			get { return -1 * this.PreviousValuesCount; }
			set { PreviousValuesCount = -1 * value; }
		}
		/// <summary>
		/// Unlike StartOffset, the end offset is the count itself, because forward positions are
		/// already positive offsets.
		/// </summary>
		internal int EndOffset {
			get { return this.NextValuesCount; }
			set { NextValuesCount = value; }
		}

		public MovingCalculation() { }

		protected override bool Equals(MovingCalculation other) {
			return SummaryType == other.SummaryType && PreviousValuesCount == other.PreviousValuesCount && NextValuesCount == other.NextValuesCount;
		}
		/// <summary>
		/// Copies the fields directly, so no change notification is raised for the copied values.
		/// </summary>
		protected override void AssignCore(MovingCalculation source) {
			summaryType = source.SummaryType;
			previousValuesCount = source.PreviousValuesCount;
			nextValuesCount = source.NextValuesCount;
		}
		protected override CriteriaOperator GetCriteria(CriteriaOperator argument) {
			// The summary type is converted to the processor's aggregation type. With the defaults
			// this builds a Sum over offsets -2 to 0.
			return InMemoryDataProcessor.WindowAggregateOperator.New(DataBindingHelper.ToAggregationType(SummaryType), argument, StartOffset, EndOffset);
		}
		protected override string GetNameFormatString() {
			return DashboardLocalizer.GetString(DashboardStringId.MovingCalculationMeasureCaptionFormatString);
		}

		protected internal override XElement SaveToXml() {
			var element = new XElement(xmlName);
			if(summaryType != defaultSummaryType)
				element.Add(new XAttribute(xmlSummaryType, summaryType));
			if(previousValuesCount != defaultPreviousValuesCount)
				element.Add(new XAttribute(xmlPreviousValuesCount, previousValuesCount));
			if(nextValuesCount != defaultNextValuesCount)
				element.Add(new XAttribute(xmlNextValuesCount, nextValuesCount));
			return element;
		}
		/// <summary>
		/// An absent attribute keeps the current field value. The two counts are parsed as integers
		/// and the summary type as an enum name.
		/// </summary>
		protected internal override void LoadFromXml(XElement element) {
			string attrSummaryType = XmlHelper.GetAttributeValue(element, xmlSummaryType);
			if(attrSummaryType != null)
				summaryType = XmlHelper.EnumFromString<SummaryType>(attrSummaryType);
			string attrPreviousValuesCount = XmlHelper.GetAttributeValue(element, xmlPreviousValuesCount);
			if(attrPreviousValuesCount != null)
				previousValuesCount = XmlHelper.FromString<int>(attrPreviousValuesCount);
			string attrNextValuesCount = XmlHelper.GetAttributeValue(element, xmlNextValuesCount);
			if(attrNextValuesCount != null)
				nextValuesCount = XmlHelper.FromString<int>(attrNextValuesCount);
		}
	}
}
