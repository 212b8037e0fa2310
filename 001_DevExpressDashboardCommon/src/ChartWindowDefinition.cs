/*
 * Chart-specific window definition for measure calculations. It starts the base mode at Axis1 and
 * exposes it as a chart enum by casting in both directions. SaveToXmlInternal and
 * LoadFromXmlInternal round-trip just that one mode attribute.
 */
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	public class ChartWindowDefinition : MeasureCalculationWindowDefinition {
		internal const string xmlName = "ChartWindowDefinition";
		const ChartWindowDefinitionMode defaultDefinitionMode = ChartWindowDefinitionMode.Arguments;
		public ChartWindowDefinition() : base(WindowDefinitionMode.Axis1) { }
		[DevExpressDashboardCoreLocalizedDescription("ChartWindowDefinitionDefinitionMode")]
		[DefaultValue(defaultDefinitionMode)]
		public ChartWindowDefinitionMode DefinitionMode {
			// The chart enum is a view over the base's DefinitionModeInternal, so no separate
			// field holds the chart mode.
			get { return (ChartWindowDefinitionMode)base.DefinitionModeInternal; }
			set { base.DefinitionModeInternal = (WindowDefinitionMode)value; }
		}
		protected override MeasureCalculationWindowDefinition CreateInstance() {
			return new ChartWindowDefinition();
		}
		protected override XElement SaveToXmlInternal() {
			XElement element = new XElement(xmlName);
			// Arguments is not written; XAttribute stores any other mode by its enum name.
			if(DefinitionMode != defaultDefinitionMode)
				element.Add(new XAttribute(xmlDefinitionMode, DefinitionMode));
			return element;
		}
		protected override void LoadFromXmlInternal(XElement element) {
			string strMode = XmlHelper.GetAttributeValue(element, xmlDefinitionMode);
			// With no attribute, nothing is assigned and the current mode stays.
			if(strMode != null)
				DefinitionMode = XmlHelper.EnumFromString<ChartWindowDefinitionMode>(strMode);
		}
	}
}
