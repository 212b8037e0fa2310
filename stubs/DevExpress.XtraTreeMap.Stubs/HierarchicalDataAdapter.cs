// Stand-in for the treemap library's nested-object binding: mappings pick value, label and children members per object type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.TreeMap;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;

namespace DevExpress.XtraTreeMap {
	public abstract class HierarchicalDataMappingBase {
		Type type;
		string typeName = string.Empty;
		public Type Type {
			get { return type; }
			set {
				type = value;
				typeName = value == null ? string.Empty : value.FullName;
			}
		}
		[XtraSerializableProperty, DefaultValue("")]
		public string TypeName {
			get { return typeName; }
			set {
				typeName = value ?? string.Empty;
				type = null;
			}
		}
		[XtraSerializableProperty, DefaultValue("")]
		public string ValueDataMember { get; set; } = string.Empty;
		[XtraSerializableProperty, DefaultValue("")]
		public string LabelDataMember { get; set; } = string.Empty;
		[XtraSerializableProperty, DefaultValue("")]
		public string ChildrenDataMember { get; set; } = string.Empty;
		internal bool Fits(object obj) {
			if(type != null)
				return type.IsInstanceOfType(obj);
			return typeName.Length == 0 || obj.GetType().FullName == typeName || obj.GetType().Name == typeName;
		}
	}
	public class SunburstHierarchicalDataMapping : HierarchicalDataMappingBase { }
}

namespace DevExpress.XtraTreeMap.Native {
	public static class DataMemberReader {
		public static IEnumerable GetList(object dataSource) {
			IListSource listSource = dataSource as IListSource;
			return listSource != null ? listSource.GetList() : dataSource as IEnumerable;
		}
		public static object GetValue(object obj, string member) {
			if(obj == null || string.IsNullOrEmpty(member))
				return null;
			PropertyDescriptor property = TypeDescriptor.GetProperties(obj).Find(member, true);
			object value = property == null ? null : property.GetValue(obj);
			return value is DBNull ? null : value;
		}
		public static double ToDouble(object value) {
			double result;
			if(value is IConvertible && !(value is string))
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			return value != null && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
	}
	public abstract class HierarchicalDataController<T> where T : class, IHierarchicalItem {
		public abstract T CreateItem(double value, object label, object tag);
	}
	public class DataMappingCollection<T> : ObservableCollection<T> { }
	public class SunburstDataMappingCollection : DataMappingCollection<SunburstHierarchicalDataMapping> { }

	// Walks DataSource: each object that a mapping fits becomes an item; its children member is walked the same way.
	public abstract class HierarchicalDataAdapterBehavior<TItem, TMapping> where TItem : class, IHierarchicalItem where TMapping : HierarchicalDataMappingBase {
		readonly IItemsHolder<TItem> dataAdapter;
		readonly HierarchicalDataController<TItem> dataController;
		readonly DataMappingCollection<TMapping> mappings;
		object dataSource;
		protected HierarchicalDataAdapterBehavior(IItemsHolder<TItem> dataAdapter) {
			this.dataAdapter = dataAdapter;
			dataController = CreateDataController();
			mappings = CreateMappings();
			mappings.CollectionChanged += (s, e) => UpdateItems();
		}
		protected abstract HierarchicalDataController<TItem> CreateDataController();
		protected abstract DataMappingCollection<TMapping> CreateMappings();
		public object DataSource {
			get { return dataSource; }
			set {
				if(dataSource == value)
					return;
				dataSource = value;
				UpdateItems();
			}
		}
		public IList<TMapping> Mappings { get { return mappings; } }
		public bool ShouldSerializeMappings() {
			return mappings.Count > 0;
		}
		public void ResetMappings() {
			mappings.Clear();
		}
		public void Assign(HierarchicalDataAdapterBehavior<TItem, TMapping> behavior) {
			dataSource = behavior.dataSource;
			mappings.Clear();
			foreach(TMapping mapping in behavior.mappings)
				mappings.Add(mapping);
		}
		public void UpdateItems() {
			HierarchicalItemCollectionBase<TItem> items = dataAdapter.Items;
			items.Clear();
			IEnumerable list = DataMemberReader.GetList(dataSource);
			if(list == null)
				return;
			foreach(object obj in list) {
				TItem item = CreateItem(obj);
				if(item != null)
					items.Add(item);
			}
		}
		TItem CreateItem(object obj) {
			TMapping mapping = obj == null ? null : mappings.FirstOrDefault(m => m.Fits(obj));
			if(mapping == null)
				return null;
			TItem item = dataController.CreateItem(DataMemberReader.ToDouble(DataMemberReader.GetValue(obj, mapping.ValueDataMember)),
				DataMemberReader.GetValue(obj, mapping.LabelDataMember), obj);
			IEnumerable children = DataMemberReader.GetValue(obj, mapping.ChildrenDataMember) as IEnumerable;
			if(children != null && !(children is string))
				foreach(object child in children) {
					TItem childItem = CreateItem(child);
					if(childItem != null)
						item.Children.Add(childItem);
				}
			return item;
		}
	}
}
