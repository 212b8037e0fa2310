/*
 * Pie-specific window definition for measure calculations. Unlike the card, chart, gauge and grid
 * definitions, its constructor seeds the base mode with Axis2. DefinitionMode casts that base
 * value to and from the pie enum, and the XML overrides save or restore only the mode.
 */
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	public class PieWindowDefinition : MeasureCalculationWindowDefinition {
		internal const string xmlName = "PieWindowDefinition";
		const PieWindowDefinitionMode defaultDefinitionMode = PieWindowDefinitionMode.Series;
		public PieWindowDefinition() : base(WindowDefinitionMode.Axis2) { }
		[DevExpressDashboardCoreLocalizedDescription("PieWindowDefinitionDefinitionMode")]
		[DefaultValue(defaultDefinitionMode)]
		public PieWindowDefinitionMode DefinitionMode {
			// Both accessors cast, so the pie enum shares the base's single stored mode.
			get { return (PieWindowDefinitionMode)base.DefinitionModeInternal; }
			set { base.DefinitionModeInternal = (WindowDefinitionMode)value; }
		}
		protected override MeasureCalculationWindowDefinition CreateInstance() {
			return new PieWindowDefinition();
		}
		protected override XElement SaveToXmlInternal() {
			XElement element = new XElement(xmlName);
			// Series is skipped, so only a non-default mode produces an attribute.
			if(DefinitionMode != defaultDefinitionMode)
				element.Add(new XAttribute(xmlDefinitionMode, DefinitionMode));
			return element;
		}
		protected override void LoadFromXmlInternal(XElement element) {
			string strMode = XmlHelper.GetAttributeValue(element, xmlDefinitionMode);
			// If the attribute is absent, the mode keeps its current value.
			if(strMode != null)
				DefinitionMode = XmlHelper.EnumFromString<PieWindowDefinitionMode>(strMode);
		}
	}
}
