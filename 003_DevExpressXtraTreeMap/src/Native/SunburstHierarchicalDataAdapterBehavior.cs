/*
 * Supplies the sunburst-specific pieces for the generic hierarchical adapter behavior: a sunburst
 * hierarchical data controller and a sunburst mapping collection.
 */
using DevExpress.XtraTreeMap.Native;
 
namespace DevExpress.XtraTreeMap.Native {
	public class SunburstHierarchicalDataAdapterBehavior : HierarchicalDataAdapterBehavior<SunburstItem, SunburstHierarchicalDataMapping> {
		public SunburstHierarchicalDataAdapterBehavior(IItemsHolder<SunburstItem> dataAdapter) : base(dataAdapter) {
		}
		protected override HierarchicalDataController<SunburstItem> CreateDataController() {
			return new SunburstHierarchicalDataController();
		}
		protected override DataMappingCollection<SunburstHierarchicalDataMapping> CreateMappings() {
			return new SunburstDataMappingCollection();
		}
	}
}
