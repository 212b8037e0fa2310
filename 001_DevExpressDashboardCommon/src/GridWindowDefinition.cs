/*
 * Grid-specific window definition for measure calculations. The constructor seeds the base mode
 * with Axis1, and DefinitionMode reads and writes that base value through casts to the grid enum.
 * XML saving and loading carry only the mode, and only when it is not the default.
 */
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	public class GridWindowDefinition : MeasureCalculationWindowDefinition {
		internal const string xmlName = "GridWindowDefinition";
		const GridWindowDefinitionMode defaultDefinitionMode = GridWindowDefinitionMode.Rows;
		public GridWindowDefinition() :base(WindowDefinitionMode.Axis1) { }
		[DevExpressDashboardCoreLocalizedDescription("GridWindowDefinitionDefinitionMode")]
		[DefaultValue(defaultDefinitionMode)]
		public GridWindowDefinitionMode DefinitionMode {
			// Casting both ways keeps the grid enum and DefinitionModeInternal as one stored
			// value.
			get { return (GridWindowDefinitionMode)base.DefinitionModeInternal; }
			set { base.DefinitionModeInternal = (WindowDefinitionMode)value; }
		}
		protected override MeasureCalculationWindowDefinition CreateInstance() {
			return new GridWindowDefinition();
		}
		protected override System.Xml.Linq.XElement SaveToXmlInternal() {
			XElement element = new XElement(xmlName);
			// Rows is omitted, so an element without the attribute loads as whatever mode the
			// object already has.
			if(DefinitionMode != defaultDefinitionMode)
				element.Add(new XAttribute(xmlDefinitionMode, DefinitionMode));
			return element;
		}
		protected override void LoadFromXmlInternal(System.Xml.Linq.XElement element) {
			string strMode = XmlHelper.GetAttributeValue(element, xmlDefinitionMode);
			// A null result means the attribute is absent; the mode is then left unchanged.
			if(strMode != null)
				DefinitionMode = XmlHelper.EnumFromString<GridWindowDefinitionMode>(strMode);
		}
	}
}
