/*
 * Gauge window definition for measure calculations. It seeds the base mode with Axis1 and offers
 * no mode of its own. It saves an empty named element and ignores that element on load.
 */
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
namespace DevExpress.DashboardCommon {
	public class GaugeWindowDefinition : MeasureCalculationWindowDefinition {
		internal const string xmlName = "GaugeWindowDefinition";
		public GaugeWindowDefinition() :base(WindowDefinitionMode.Axis1) { }
		protected override MeasureCalculationWindowDefinition CreateInstance() {
			return new GaugeWindowDefinition();
		}
		protected override System.Xml.Linq.XElement SaveToXmlInternal() {
			return new XElement(xmlName);
		}
		protected override void LoadFromXmlInternal(XElement element) {
		}
	}
}
