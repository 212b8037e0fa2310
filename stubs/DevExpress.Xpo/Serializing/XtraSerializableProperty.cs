// Stand-in for the layout serializer's metadata: which properties are saved and how collection items are recreated.
using System;
using System.Collections.Generic;

namespace DevExpress.Utils.Serializing {
	/// <summary>
	/// This stub's enum has only Hidden, Visible and Content, while the DevExpress enum also has
	/// values for collections and references, such as Collection and Reference.
	/// </summary>
	public enum XtraSerializationVisibility { Hidden, Visible, Content }

	[AttributeUsage(AttributeTargets.Property)]
	public class XtraSerializablePropertyAttribute : Attribute {
		public XtraSerializablePropertyAttribute() : this(XtraSerializationVisibility.Visible, false) { }
		public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility) : this(visibility, false) { }
		public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility, bool useCreateItem) {
			Visibility = visibility;
			UseCreateItem = useCreateItem;
		}
		public XtraSerializationVisibility Visibility { get; }
		public bool UseCreateItem { get; }
	}

	public interface IXtraSupportDeserializeCollectionItem {
		object CreateCollectionItem(string propertyName, XtraItemEventArgs e);
		void SetIndexCollectionItem(string propertyName, XtraSetItemIndexEventArgs e);
	}

	// One saved property: a simple value (Value) or the saved properties of an object or the items of a collection (ChildProperties).
	public class XtraPropertyInfo {
		public XtraPropertyInfo(string name, object value) {
			Name = name;
			Value = value;
		}
		public string Name { get; }
		public object Value { get; set; }
		public List<XtraPropertyInfo> ChildProperties { get; } = new List<XtraPropertyInfo>();
		public XtraPropertyInfo this[string name] { get { return ChildProperties.Find(p => p.Name == name); } }
	}

	public class XtraItemEventArgs : EventArgs {
		public XtraItemEventArgs(object owner, object collection, XtraPropertyInfo item, int index) {
			Owner = owner;
			Collection = collection;
			Item = item;
			Index = index;
		}
		public object Owner { get; }
		public object Collection { get; }
		public XtraPropertyInfo Item { get; }
		public int Index { get; }
	}

	public class XtraSetItemIndexEventArgs : XtraItemEventArgs {
		public XtraSetItemIndexEventArgs(object owner, object collection, XtraPropertyInfo item, int index) : base(owner, collection, item, index) { }
	}
}
