// Stand-in for the treemap library's items and data adapter interfaces (compiled into 003's assembly: they use its item core and event args).
using System.Collections.Generic;
using System.Reflection;
using DevExpress.TreeMap;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;

namespace DevExpress.XtraTreeMap {
	public delegate void DataAdapterChangedEventHandler(object sender, DataAdapterChangedEventArgs e);
	public interface ISunburstDataAdapter {
		IEnumerable<ISunburstItem> Items { get; }
		event DataAdapterChangedEventHandler DataAdapterChanged;
	}
	public interface ITreeMapDataAdapter {
		IEnumerable<ITreeMapItem> Items { get; }
		event DataAdapterChangedEventHandler DataAdapterChanged;
	}

	// An item keeps its value, label and children in the folder's HierarchicalItemBehavior; seen as IHierarchicalItem its Value is the
	// total (its own value, or the sum of its children's totals when it has none). Changes go to the owner the item's collection gives it.
	public abstract class HierarchicalItem<TItem> : IHierarchicalItem, ISupportPropertyChanged, IOwnedElement, IXtraSupportDeserializeCollectionItem where TItem : class, IHierarchicalItem {
		readonly HierarchicalItemCollectionBase<TItem> children;
		readonly HierarchicalItemBehavior behavior;
		HierarchicalElement owner;
		protected HierarchicalItem(HierarchicalItemCollectionBase<TItem> children, double value, object label, object tag, object groupValue) {
			this.children = children;
			behavior = new HierarchicalItemBehavior(this, children, value, label, tag, groupValue);
			children.CollectionChanged += (s, e) => ((ISupportPropertyChanged)this).PropertyChanged(UpdateType.Data);
		}
		protected HierarchicalItemCollectionBase<TItem> InnerChildren { get { return children; } }
		[XtraSerializableProperty]
		public double Value {
			get { return behavior.Value; }
			set { behavior.Value = value; }
		}
		[XtraSerializableProperty]
		public object Label {
			get { return behavior.Label; }
			set { behavior.Label = value; }
		}
		public object Tag {
			get { return behavior.Tag; }
			set { behavior.Tag = value; }
		}
		public object GroupValue { get { return behavior.GroupValue; } }
		public bool IsGroup { get { return behavior.IsGroup; } }
		[XtraSerializableProperty]
		public string TypeNameSerializable { get { return behavior.TypeNameSerializable; } }
		double IHierarchicalItem.Value { get { return behavior.CalcTotalValue(); } }
		IList<IHierarchicalItem> IHierarchicalItem.Children { get { return children; } }
		HierarchicalElement IOwnedElement.Owner {
			get { return owner; }
			set {
				owner = value;
				((IOwnedElement)children).Owner = value;
			}
		}
		void ISupportPropertyChanged.PropertyChanging() {
			if(owner != null)
				owner.ApplyPropertyChanging();
		}
		void ISupportPropertyChanged.PropertyChanged(UpdateType updateType) {
			if(owner != null)
				owner.ProcessChanged(updateType);
		}
		object IXtraSupportDeserializeCollectionItem.CreateCollectionItem(string propertyName, XtraItemEventArgs e) {
			return ((IXtraSupportDeserializeCollectionItem)behavior).CreateCollectionItem(propertyName, e);
		}
		void IXtraSupportDeserializeCollectionItem.SetIndexCollectionItem(string propertyName, XtraSetItemIndexEventArgs e) {
			((IXtraSupportDeserializeCollectionItem)behavior).SetIndexCollectionItem(propertyName, e);
		}
		public override string ToString() {
			return Label == null ? string.Empty : Label.ToString();
		}
	}
	public class SunburstItem : HierarchicalItem<SunburstItem>, ISunburstItem {
		public SunburstItem() : this(0, null, null) { }
		public SunburstItem(double value, object label, object tag) : this(value, label, tag, null) { }
		public SunburstItem(double value, object label, object tag, object groupValue) : base(new SunburstItemCollection(), value, label, tag, groupValue) { }
		[XtraSerializableProperty(XtraSerializationVisibility.Content, true)]
		public SunburstItemCollection Children { get { return (SunburstItemCollection)InnerChildren; } }
	}
	public class SunburstItemCollection : HierarchicalItemCollectionBase<SunburstItem> { }
	public class TreeMapItem : HierarchicalItem<TreeMapItem>, ITreeMapItem {
		public TreeMapItem() : this(0, null, null, null) { }
		public TreeMapItem(double value, object label, object tag, object groupValue) : base(new TreeMapItemCollection(), value, label, tag, groupValue) { }
		[XtraSerializableProperty(XtraSerializationVisibility.Content, true)]
		public TreeMapItemCollection Children { get { return (TreeMapItemCollection)InnerChildren; } }
	}
	public class TreeMapItemCollection : HierarchicalItemCollectionBase<TreeMapItem> { }
}

namespace DevExpress.XtraTreeMap.Native {
	public class SunburstHierarchicalDataController : HierarchicalDataController<SunburstItem> {
		public override SunburstItem CreateItem(double value, object label, object tag) {
			return new SunburstItem(value, label, tag);
		}
	}
	public static class SerializationUtils {
		public static Assembly ExecutingAssembly { get { return typeof(SerializationUtils).Assembly; } }
		public const string PublicNamespace = "DevExpress.XtraTreeMap";
	}
}

// Namespaces the folder's files import but take nothing from.
namespace DevExpress.XtraTreeMap.Data { }
namespace DevExpress.XtraTreeMap.Extensions { }
namespace DevExpress.Utils.Drawing { }
