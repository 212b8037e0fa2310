/*
 * Connects a sunburst data adapter to the chart. Replacing the adapter detaches the old one,
 * attaches the new one and raises a data update.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.TreeMap;
 
namespace DevExpress.XtraTreeMap.Native {
	public class SunburstDataController : DataController {
		ISunburstDataAdapter dataAdapter;
		public ISunburstDataAdapter DataAdapter {
			get { return dataAdapter; }
			// Order matters: the old adapter is released and unsubscribed before the new one is
			// given the owner and subscribed. The update is raised even when the new value is
			// null.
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
		/// Null when there is no adapter or the adapter has no items. The base class checks for
		/// that before re-parenting.
		/// </summary>
		public override IEnumerable<DevExpress.TreeMap.IHierarchicalItem> Items {
			get {
				return dataAdapter != null && dataAdapter.Items != null ? dataAdapter.Items : null;
			}
		}
		public SunburstDataController(HierarchicalElement treeMap) : base(treeMap) { }
		void RegisterDataAdapter(ISunburstDataAdapter adapter) {
			if(adapter != null) {
				ChangeAdapterOwner(adapter as IOwnedElement, Owner);
				adapter.DataAdapterChanged += OnDataAdapterDataChanged;
			}
		}
		void UnregisterDataAdapter(ISunburstDataAdapter adapter) {
			ChangeAdapterOwner(adapter as IOwnedElement, null);
			adapter.DataAdapterChanged -= OnDataAdapterDataChanged;
		}
		/// <summary>
		/// The clone starts without an owner.
		/// </summary>
		protected override HierarchicalElement CreateObjectForCloneCore() {
			return new SunburstDataController(null);
		}
	}
}
