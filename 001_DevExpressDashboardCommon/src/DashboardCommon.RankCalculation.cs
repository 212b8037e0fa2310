/*
 * Describes a ranking calculation that maps RankType to a named rank function and RankOrder to an
 * "asc" or "desc" argument, combining them into one function operator in GetCriteria.
 * GetAutoFormat shows percentile ranks as percentages and all other ranks as whole numbers. Both
 * settings round-trip through XML as attributes, which are left out when they equal Competition
 * and Ascending.
 */
using System;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Localization;

namespace DevExpress.DashboardCommon {
	public class RankCalculation : BaseCalculation<RankCalculation> {
		internal const string xmlName = "Rank";
		const string xmlRankType = "RankType";
		const string xmlRankOrder = "RankOrder";

		const RankType defaultRankType = RankType.Competition;
		const RankOrder defaultRankOrder = RankOrder.Ascending;

		RankType rankType = defaultRankType;
		RankOrder rankOrder;

		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.RankCalculationRankType))]
		[System.ComponentModel.DefaultValue(RankType.Competition)]
		public RankType RankType {
			get {
				return rankType;
			}
			set {
				if(value != rankType) {
					rankType = value;
					RaiseChanged();
				}
			}
		}
		[DevExpressDashboardCoreLocalizedDescription(nameof(DashboardCoreLocalizer.RankCalculationRankOrder))]
		[System.ComponentModel.DefaultValue(RankOrder.Ascending)]
		public RankOrder RankOrder {
			get {
				return rankOrder;
			}
			set {
				if(value != rankOrder) {
					rankOrder = value;
					RaiseChanged();
				}
			}
		}

		public RankCalculation() { }

		/// <summary>
		/// Non-percentile ranks are integer positions, so they get a number format with zero
		/// decimals.
		/// </summary>
		internal override DataItemNumericFormat GetAutoFormat() {
			if(RankType == RankType.Percentile)
				return GetDefaultPercentageFormat();

			return new DataItemNumericFormat() { 
				FormatType = DataItemNumericFormatType.Number,
				Precision = 0
			};
		}
		protected override bool Equals(RankCalculation other) {
			return RankType == other.RankType && RankOrder == other.RankOrder;
		}

		/// <summary>
		/// Copies the fields directly, bypassing the setters and their change notification.
		/// </summary>
		protected override void AssignCore(RankCalculation source) {
			rankType = source.RankType;
			rankOrder = source.RankOrder;
		}
		/// <summary>
		/// For example, Dense with Descending order yields RankDense(argument, 'desc').
		/// </summary>
		protected override CriteriaOperator GetCriteria(CriteriaOperator argument) {
			return 
				new FunctionOperator(GetRankFunction(RankType), argument, RankOrder == RankOrder.Ascending ? "asc" : "desc");
		}
		/// <summary>
		/// Each listed enum member maps to exactly one function name. Any other value throws
		/// NotSupportedException instead of producing an unknown function name.
		/// </summary>
		static string GetRankFunction(RankType rankType) {
			switch (rankType) {
				case RankType.Competition:
					return "RankCompetition";
				case RankType.Unique:
					return "RankUnique";
				case RankType.Dense:
					return "RankDense";
				case RankType.Modified:
					return "RankModified";
				case RankType.Percentile:
					return "RankPercentile";
				default:
					throw new NotSupportedException();
			}
		}
		protected override string GetNameFormatString() {
			return DashboardLocalizer.GetString(DashboardStringId.RankCalculationMeasureCaptionFormatString);
		}
		/// <summary>
		/// Writes an attribute only for a setting that differs from its default, so default
		/// settings save as a bare Rank element.
		/// </summary>
		protected internal override XElement SaveToXml() {
			var element = new XElement(xmlName);
			if(rankType != defaultRankType)
				element.Add(new XAttribute(xmlRankType, rankType));
			if(rankOrder != defaultRankOrder)
				element.Add(new XAttribute(xmlRankOrder, rankOrder));
			return element;
		}
		/// <summary>
		/// An absent attribute keeps the value the instance already holds.
		/// </summary>
		protected internal override void LoadFromXml(XElement element) {
			string attrRankType = XmlHelper.GetAttributeValue(element, xmlRankType);
			if(attrRankType != null)
				rankType = XmlHelper.EnumFromString<RankType>(attrRankType);
			string attrRankOrder = XmlHelper.GetAttributeValue(element, xmlRankOrder);
			if(attrRankOrder != null)
				rankOrder = XmlHelper.EnumFromString<RankOrder>(attrRankOrder);
		}
	}
}
