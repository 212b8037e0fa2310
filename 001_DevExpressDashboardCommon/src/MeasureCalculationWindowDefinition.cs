/*
 * Window definitions describe how a measure calculation's window runs for one kind of visual. A
 * static table maps each kind's element name to a constructor. CreateFromXml looks for those names
 * among the children of the given element, builds the first kind it finds and loads it from that
 * child, and returns null when none is present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Base of the per-visual window definitions. The visual's own mode enum is stored as the generic
	/// WindowDefinitionMode it maps to; each visual writes one element named after its class.
	/// </summary>
	public abstract class MeasureCalculationWindowDefinition {
		protected const string xmlDefinitionMode = "DefinitionMode";
		static Dictionary<string, Func<MeasureCalculationWindowDefinition>> definitionFactory = new Dictionary<string, Func<MeasureCalculationWindowDefinition>>() {
			{ CardWindowDefinition.xmlName, () => new CardWindowDefinition() },
			{ ChartWindowDefinition.xmlName, () => new ChartWindowDefinition() },
			{ GridWindowDefinition.xmlName, () => new GridWindowDefinition() },
			{ PieWindowDefinition.xmlName, () => new PieWindowDefinition() },
			{ GaugeWindowDefinition.xmlName, () => new GaugeWindowDefinition() },
		};
		internal static MeasureCalculationWindowDefinition CreateFromXml(XElement element) {
			// Only direct children are examined. If several kinds are present, the one met first
			// while enumerating the table wins.
			foreach(var item in definitionFactory) {
				var child = element.Element(item.Key);
				if(child != null) {
					var definition = item.Value();
					definition.LoadFromXmlInternal(child);
					return definition;
				}
			}
			return null;
		}
		protected MeasureCalculationWindowDefinition(WindowDefinitionMode definitionMode) {
			DefinitionModeInternal = definitionMode;
		}
		internal WindowDefinitionMode DefinitionModeInternal { get; set; }
		protected abstract MeasureCalculationWindowDefinition CreateInstance();
		protected abstract XElement SaveToXmlInternal();
		protected abstract void LoadFromXmlInternal(XElement element);
		public XElement SaveToXml() {
			return SaveToXmlInternal();
		}
		/// <summary>
		/// Unlike CreateFromXml, this expects the kind's own element, not its parent.
		/// </summary>
		public void LoadFromXml(XElement element) {
			LoadFromXmlInternal(element);
		}
		public MeasureCalculationWindowDefinition Clone() {
			// Clone copies the mode alone; any other state of a derived kind is whatever
			// CreateInstance gives it.
			MeasureCalculationWindowDefinition clone = CreateInstance();
			clone.DefinitionModeInternal = DefinitionModeInternal;
			return clone;
		}
	}
}
