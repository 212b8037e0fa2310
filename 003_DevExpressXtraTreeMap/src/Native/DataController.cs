/*
 * Keeps the tree map's items tied to the right owner and turns data-adapter changes into a data
 * update. Owner handling goes through ChangeAdapterOwner, which subclasses call when they attach
 * or detach an adapter. OnDataAdapterDataChanged is the handler they subscribe to the adapter's
 * change event.
 */
using System.Collections;
using DevExpress.Utils;
using System.Collections.Generic;
using DevExpress.TreeMap;
 
namespace DevExpress.XtraTreeMap.Native {
	public abstract class DataController : HierarchicalElement {
		public abstract IEnumerable<DevExpress.TreeMap.IHierarchicalItem> Items { get; }		
		public DataController(HierarchicalElement treeMap) : base(treeMap) { }
		/// <summary>
		/// Walks Items without a null check, so callers test Items first. Items that are not owned
		/// elements are skipped.
		/// </summary>
		void SetOwnerForItems(HierarchicalElement owner) {
			foreach(DevExpress.TreeMap.IHierarchicalItem item in Items) {
				IOwnedElement ownedElement = item as IOwnedElement;
				if(ownedElement != null) {
					ownedElement.Owner = owner;
				}
			}
		}
		/// <summary>
		/// When the event comes from an adapter that does not own its items, the new items get this
		/// controller's owner here. The data update is raised in every case.
		/// </summary>
		protected void OnDataAdapterDataChanged(object sender, DataAdapterChangedEventArgs e) {
			if(sender != null && !(sender is IOwnedElement) && Items != null) {
				SetOwnerForItems(Owner);
			}
			ProcessChanged(UpdateType.Data);
		}
		/// <summary>
		/// An adapter that is an owned element takes the owner itself. Otherwise each of its items
		/// is re-parented directly.
		/// </summary>
		protected void ChangeAdapterOwner(IOwnedElement ownedElement, HierarchicalElement owner) {
			if(ownedElement != null) {
				ownedElement.Owner = owner;
				return;
			}
			if(Items != null)
				SetOwnerForItems(owner);
		}
	}
}
