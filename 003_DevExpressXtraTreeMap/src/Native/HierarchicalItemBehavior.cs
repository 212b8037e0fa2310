/*
 * Holds the shared state of a hierarchical item: its value, label, tag, group value and child
 * list. Changes to Value and Label are reported back through the owning item's change callbacks.
 * It also fills the child list during deserialization and computes an item's total as either its
 * own value or the sum of its children.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.Utils.Serializing.Helpers;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;
 
namespace DevExpress.XtraTreeMap.Native {
	public class HierarchicalItemBehavior : IGroupValueProvider, IXtraSupportDeserializeCollectionItem {
		readonly ISupportPropertyChanged item;
		readonly IList<DevExpress.TreeMap.IHierarchicalItem> children;
		double value;
		object label, groupValue, tag;
		public IList<DevExpress.TreeMap.IHierarchicalItem> Children {
			get { return children; }
		}
		/// <summary>
		/// Reports the owning item's runtime type name, not this helper's.
		/// </summary>
		public string TypeNameSerializable {
			get { return item.GetType().Name; }
		}
		public object Tag {
			get { return this.tag; }
			set {
				if(value != this.tag) {
					this.tag = value;
				}
			}
		}
		/// <summary>
		/// Raises the change notifications on every set, even when the label is unchanged, and
		/// reports the change as Appearance only.
		/// </summary>
		public object Label {
			get { return this.label; }
			set {
				item.PropertyChanging();
				this.label = value;
				item.PropertyChanged(UpdateType.Appearance);
			}
		}
		/// <summary>
		/// Notifies only when the value really changes, and reports it as a Data change.
		/// </summary>
		public double Value {
			get { return value; }
			set {
				if(this.value != value) {
					item.PropertyChanging();
					this.value = value;
					item.PropertyChanged(UpdateType.Data);
				}
			}
		}
		public bool IsGroup { get { return children.Count > 0; } }
		double childrenValue = double.NaN;
		public HierarchicalItemBehavior(ISupportPropertyChanged item, IList<DevExpress.TreeMap.IHierarchicalItem> children, double value, object label, object tag, object groupValue) {
			this.item = item;
			this.children = children;
			this.value = value;
			this.label = label;
			this.tag = tag;
			this.groupValue = groupValue;
		}
		object IXtraSupportDeserializeCollectionItem.CreateCollectionItem(string propertyName, XtraItemEventArgs e) {
			return XtraSerializingUtils.GetContentPropertyInstance(e, SerializationUtils.ExecutingAssembly, SerializationUtils.PublicNamespace);
		}
		/// <summary>
		/// Each deserialized child is appended in the order it arrives.
		/// </summary>
		void IXtraSupportDeserializeCollectionItem.SetIndexCollectionItem(string propertyName, XtraSetItemIndexEventArgs e) {
			children.Add((DevExpress.TreeMap.IHierarchicalItem)e.Item.Value);
		}
		/// <summary>
		/// When no group value was given, the item itself serves as its grouping key.
		/// </summary>
		public object GroupValue {
			get { return groupValue != null ? groupValue : item; }
		}
		/// <summary>
		/// A positive own value or a leaf item returns Value. Otherwise the children's Values are
		/// summed; for example, Value 0 with children 2 and 3 gives 5, and Value 4 with children
		/// gives 4.
		/// </summary>
		public double CalcTotalValue() {
			if(Value > 0 || children.Count == 0) return Value;
			double val = 0;
			foreach(var child in children)
				val += child.Value;
			childrenValue = val;
			return val;
		}
	}
}
