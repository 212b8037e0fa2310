/*
 * Defines the abstract base for measure calculations. Each subclass supplies a criteria
 * expression, a caption format and its own XML form, and the base exposes the first two through
 * IWindowCalculation. A static table maps each subclass's XML element name to a factory, which
 * CreateFromXml uses to rebuild a calculation from a parent element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.DashboardCommon.Native;

namespace DevExpress.DashboardCommon {
	public abstract class MeasureCalculation : ClonableModelBase<MeasureCalculation>, IWindowCalculation {
		static Dictionary<string, Func<MeasureCalculation>> calculationFactory = new Dictionary<string, Func<MeasureCalculation>>() {
			{ RankCalculation.xmlName, () => new RankCalculation() },
			{ RunningTotalCalculation.xmlName, () => new RunningTotalCalculation() },
			{ PercentOfTotalCalculation.xmlName, () => new PercentOfTotalCalculation() },
			{ DifferenceCalculation.xmlName, () => new DifferenceCalculation() },
			{ MovingCalculation.xmlName, () => new MovingCalculation() },
		};

		protected abstract CriteriaOperator GetCriteria(CriteriaOperator argument);
		protected abstract string GetNameFormatString();

		protected internal abstract XElement SaveToXml();
		protected internal abstract void LoadFromXml(XElement element);
		/// <summary>
		/// Looks for a child element named after each registered calculation and returns the first
		/// match, already loaded from that child. Returns null when the parent contains none of the
		/// registered names.
		/// </summary>
		internal static MeasureCalculation CreateFromXml(XElement element) {
			foreach(var item in calculationFactory) {
				var child = element.Element(item.Key);
				if(child != null) {
					var calculation = item.Value();
					calculation.LoadFromXml(child);
					return calculation;
				}
			}
			return null;
		}

		internal IMeasureCalculationContext Context { get; set; }
		internal virtual DataItemNumericFormat GetAutoFormat() {
			return null;
		}

		/// <summary>
		/// Change notifications go through the context's change service and are dropped without
		/// error while no context or service is attached.
		/// </summary>
		protected override void OnChanged() {
			if(this.Context != null && Context.ChangeService != null)
				this.Context.ChangeService.OnChanged(new ChangedEventArgs(ChangeReason.ClientData, this, null));
		}

		protected DataItemNumericFormat GetDefaultPercentageFormat() { 
			return new DataItemNumericFormat() {
				FormatType= DataItemNumericFormatType.Percent,
				Precision = 2
			};
		}

		CriteriaOperator IWindowCalculation.GetWindowCriteria(CriteriaOperator argument) {
			return GetCriteria(argument); 
		}
		/// <summary>
		/// The argument name is passed as the first format argument of the subclass's localized
		/// caption format.
		/// </summary>
		string IWindowCalculation.ConstructName(string argumentName) { 
			return string.Format(GetNameFormatString(), argumentName);
		}
	}

}
