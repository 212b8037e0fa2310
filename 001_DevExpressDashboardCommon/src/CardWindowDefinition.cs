/*
 * Card-specific window definition for measure calculations. The constructor seeds the base mode
 * with Axis1, and DefinitionMode casts that shared base value to and from the card enum. The XML
 * overrides save or restore only that mode.
 */
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	public class CardWindowDefinition : MeasureCalculationWindowDefinition {
		internal const string xmlName = "CardWindowDefinition";
		const CardWindowDefinitionMode defaultDefinitionMode = CardWindowDefinitionMode.Cards;
		public CardWindowDefinition() :base(WindowDefinitionMode.Axis1) { }
		[DevExpressDashboardCoreLocalizedDescription("CardWindowDefinitionDefinitionMode")]
		[DefaultValue(defaultDefinitionMode)]
		public CardWindowDefinitionMode DefinitionMode {
			// Both accessors cast, so the card enum and the base enum read and write one stored
			// value.
			get { return (CardWindowDefinitionMode)base.DefinitionModeInternal; }
			set { base.DefinitionModeInternal = (WindowDefinitionMode)value; }
		}
		protected override MeasureCalculationWindowDefinition CreateInstance() {
			return new CardWindowDefinition();
		}
		protected override XElement SaveToXmlInternal() {
			XElement element = new XElement(xmlName);
			// Cards is left out, so a bare element stands for the default.
			if(DefinitionMode != defaultDefinitionMode)
				element.Add(new XAttribute(xmlDefinitionMode, DefinitionMode));
			return element;
		}
		protected override void LoadFromXmlInternal(XElement element) {
			string strMode = XmlHelper.GetAttributeValue(element, xmlDefinitionMode);
			// A missing attribute keeps the mode the constructor set.
			if(strMode != null)
				DefinitionMode = XmlHelper.EnumFromString<CardWindowDefinitionMode>(strMode);
		}
	}
}
