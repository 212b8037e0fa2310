/*
 * Connects a tree-map data adapter to the control in the same way as the sunburst controller. It
 * also adds ShouldSerialize and Reset methods for the DataAdapter property.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.TreeMap;
 
namespace DevExpress.XtraTreeMap.Native {
	public class TreeMapDataController : DataController {
		ITreeMapDataAdapter dataAdapter;
		public ITreeMapDataAdapter DataAdapter {
			get { return dataAdapter; }
			// The old adapter is released and unsubscribed before the new one is attached. A data
			// update is raised for any real change, including a change to null.
			set {
				if(dataAdapter != value) {
					if(dataAdapter != null)
						UnregisterDataAdapter(dataAdapter);
					dataAdapter = value;
					RegisterDataAdapter(dataAdapter);
					ProcessChanged(UpdateType.Data);
				}
			}
		}
		/// <summary>
		/// Null when there is no adapter or the adapter has no items.
		/// </summary>
		public override IEnumerable<DevExpress.TreeMap.IHierarchicalItem> Items {
			get {
				return dataAdapter != null && dataAdapter.Items != null ? dataAdapter.Items : null;
			}
		}
		public TreeMapDataController(HierarchicalElement treeMap) : base(treeMap) { }
		void RegisterDataAdapter(ITreeMapDataAdapter adapter) {
			if(adapter != null) {
				ChangeAdapterOwner(adapter as IOwnedElement, Owner);
				adapter.DataAdapterChanged += OnDataAdapterDataChanged;
			}
		}
		void UnregisterDataAdapter(ITreeMapDataAdapter adapter) {
			ChangeAdapterOwner(adapter as IOwnedElement, null);
			adapter.DataAdapterChanged -= OnDataAdapterDataChanged;
		}
		protected override HierarchicalElement CreateObjectForCloneCore() {
			return new TreeMapDataController(null);
		}
		/// <summary>
		/// With ResetDataAdapter, this follows the .NET ShouldSerialize/Reset naming pattern, so
		/// the adapter is written out only when one is set.
		/// </summary>
		public bool ShouldSerializeDataAdapter() {
			return dataAdapter != null;
		}
		/// <summary>
		/// Goes through the property setter, so the current adapter is detached and a data update
		/// is raised.
		/// </summary>
		public void ResetDataAdapter() {
			DataAdapter = null;
		}
	}
}
