/*
 * Describes a measure calculation that compares each value with the value at another window
 * position chosen by Target. The comparison is either a plain difference or a fraction of that
 * other value. GetCriteria builds the expression, and GetAutoFormat picks a percent format for the
 * fractional form. SaveToXml and LoadFromXml round-trip both settings as optional attributes, and
 * the setters raise a change only when the value actually differs.
 */
using System;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataProcessing;
using DevExpress.DashboardCommon.Localization;
using DevExpress.PivotGrid.Criteria;

namespace DevExpress.DashboardCommon {
	public class DifferenceCalculation : BaseCalculation<DifferenceCalculation> {
		internal const string xmlName = "DifferenceCalculation";
		const string xmlTarget = "Target";
		const string xmlDifferenceType = "DifferenceType";

		const DifferenceTarget defaultTarget = DifferenceTarget.Previous;
		const DifferenceType defaultDifferenceType = DifferenceType.Absolute;

		DifferenceTarget target;
		DifferenceType differenceType;

		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.DifferenceCalculationTarget))]
		[System.ComponentModel.DefaultValue(DifferenceTarget.Previous)]
		public DifferenceTarget Target {
			get {
				return target;
			}
			set {
				// Skipping equal values means that assigning the current value again raises no
				// change notification.
				if(value != target) {
					target = value;
					RaiseChanged();
				}
			}
		}
		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.DifferenceCalculationDifferenceType))]
		[System.ComponentModel.DefaultValue(DifferenceType.Absolute)]
		public DifferenceType DifferenceType {
			get {
				return differenceType;
			}
			set {
				if(value != differenceType) {
					differenceType = value;
					RaiseChanged();
				}
			}
		}

		public DifferenceCalculation() {
			target = defaultTarget;
			differenceType = defaultDifferenceType;
		}
		/// <summary>
		/// Percentage results are fractions, so they get the shared percent format; the absolute
		/// form keeps the inherited format.
		/// </summary>
		internal override DataItemNumericFormat GetAutoFormat() {
			if(DifferenceType == DifferenceType.Percentage)
				return GetDefaultPercentageFormat();
			return base.GetAutoFormat();
		}
		protected override bool Equals(DifferenceCalculation other) {
			return Target == other.Target && DifferenceType == other.DifferenceType;
		}
		/// <summary>
		/// Writes the fields directly instead of through the setters, so copying settings from
		/// another instance raises no per-property change.
		/// </summary>
		protected override void AssignCore(DifferenceCalculation source) {
			target = source.Target;
			differenceType = source.DifferenceType;
		}
		protected override CriteriaOperator GetCriteria(CriteriaOperator argument) {
			switch (DifferenceType) {
				case DifferenceType.Absolute:
					// For example, a current value of 120 and a looked-up value of 100 at the
					// Target shift give 20.
					return argument - InMemoryDataProcessor.WindowLookupOperator.New(argument, Target.ToLookupShiftCriteria());
				case DifferenceType.Percentage:
					CriteriaOperator shift = Target.ToLookupShiftCriteria();
					// The numerator is converted to double so the ratio stays fractional: 120
					// against a looked-up 100 gives 20 / 100 = 0.2, which GetAutoFormat shows as a
					// percentage.
					return (argument - InMemoryDataProcessor.WindowLookupOperator.New(argument, shift)).ToDouble() / InMemoryDataProcessor.WindowLookupOperator.New(argument, shift);
				default:
					throw new System.NotSupportedException();
			}
		}
		protected override string GetNameFormatString() {
			return DashboardLocalizer.GetString(DashboardStringId.DifferenceCalculationMeasureCaptionFormatString);
		}
		protected internal override XElement SaveToXml() {
			var element = new XElement(xmlName);
			// An attribute is written only when its setting differs from the default, so an
			// untouched calculation saves as a bare element.
			if(target != defaultTarget)
				element.Add(new XAttribute(xmlTarget, target));
			if(differenceType != defaultDifferenceType)
				element.Add(new XAttribute(xmlDifferenceType, differenceType));
			return element;
		}
		protected internal override void LoadFromXml(XElement element) {
			// A missing attribute leaves the current field value in place, which for a freshly
			// constructed instance is the default.
			string attrTarget = XmlHelper.GetAttributeValue(element, xmlTarget);
			if(attrTarget != null)
				target = XmlHelper.EnumFromString<DifferenceTarget>(attrTarget);
			string attrDifferenceType = XmlHelper.GetAttributeValue(element, xmlDifferenceType);
			if(attrDifferenceType != null)
				differenceType = XmlHelper.EnumFromString<DifferenceType>(attrDifferenceType);
		}
	}
}
