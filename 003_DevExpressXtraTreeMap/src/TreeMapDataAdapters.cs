/*
 * Defines data adapters that hold the items a tree map or sunburst displays. The two abstract
 * bases each keep an item collection, pass their owner on to it, and raise DataAdapterChanged
 * whenever it changes. Their Assign replaces the items with those of the source.
 * TreeMapFlatDataAdapter fills its items from a bound data source: its data properties forward to
 * a FlatDataAdapterBehavior, and IFlatDataAdapter supplies item creation and the group list. A
 * nested type converter offers the bound list's column names as choices for LabelDataMember.
 * GroupDataMemberCollection parses group member names from a separated string.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Helpers;
using DevExpress.TreeMap;
using DevExpress.TreeMap.Native;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;
using System.Drawing.Design;

namespace DevExpress.XtraTreeMap {
	/// <summary>
	/// Carries no data, so handlers learn which adapter changed only from the sender argument.
	/// </summary>
	public class DataAdapterChangedEventArgs : EventArgs { }

	/// <summary>
	/// The same items collection is exposed through ITreeMapDataAdapter.Items, IItemsHolder.Items
	/// and InnerItems.
	/// </summary>
	public abstract class TreeMapDataAdapterBase : TreeMapElement, IItemsHolder<TreeMapItem>, ISupportPropertyChanged, ITreeMapDataAdapter {
		readonly TreeMapItemCollection items;
		protected internal IList<IHierarchicalItem> InnerItems { get { return items; } }
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		NonTestableProperty,
		XtraSerializableProperty
		]
		public string TypeNameSerializable { get { return GetType().Name; } }
		public TreeMapDataAdapterBase() {
			this.items = new TreeMapItemCollection();
			// Every CollectionChanged from the items, including those caused by Clear and Add in
			// Assign, is forwarded as DataAdapterChanged.
			items.CollectionChanged += (s, e) => RaiseDataAdapterChanged();
		}
		#region DataAdapterChanged
		public event DataAdapterChangedEventHandler DataAdapterChanged;
		#endregion DataAdapterChanged
		#region ITreeMapDataAdapter Members
		IEnumerable<ITreeMapItem> ITreeMapDataAdapter.Items {
			get { return items; }
		}
		#endregion
		#region ISupportPropertyChanged implementation
		/// <summary>
		/// The updateType argument is replaced with UpdateType.Data, so every property change on
		/// this adapter is reported as a data change.
		/// </summary>
		void ISupportPropertyChanged.PropertyChanged(UpdateType updateType) {
			ProcessChanged(UpdateType.Data);
		}
		void ISupportPropertyChanged.PropertyChanging() {
			ApplyPropertyChanging();
		}
		#endregion
		#region IItemHolder impemetation
		HierarchicalItemCollectionBase<TreeMapItem> IItemsHolder<TreeMapItem>.Items { get { return items; } }
		#endregion
		void RaiseDataAdapterChanged() {
			// The null check skips raising the event when there are no subscribers.
			if(DataAdapterChanged != null) { DataAdapterChanged(this, new DataAdapterChangedEventArgs()); }
		}
		#region overrides
		/// <summary>
		/// Passes the new owner on to the item collection.
		/// </summary>
		protected override void OnOwnerChanged(HierarchicalElement oldOwner, HierarchicalElement newOwner) {
			((IOwnedElement)items).Owner = newOwner;
		}
		protected override TreeMapElement CreateObjectForClone() {
			return CreateObject();
		}
		/// <summary>
		/// The current items are cleared, then the source's items are added in the source's order.
		/// </summary>
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapDataAdapterBase adapter = obj as TreeMapDataAdapterBase;
			if(adapter != null) {
				items.Clear();
				foreach(TreeMapItem item in adapter.items) {
					items.Add(item);
				}
			}
		}
		#endregion overrides

		protected abstract TreeMapElement CreateObject();
	}

	/// <summary>
	/// Follows the same design as TreeMapDataAdapterBase but for sunburst items. The difference is
	/// that PropertyChanged passes the update type through unchanged.
	/// </summary>
	public abstract class SunburstDataAdapterBase : SunburstElement, IItemsHolder<SunburstItem>, ISupportPropertyChanged, ISunburstDataAdapter {
		readonly SunburstItemCollection items;
		protected internal IList<IHierarchicalItem> InnerItems { get { return items; } }
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		NonTestableProperty,
		XtraSerializableProperty
		]
		public string TypeNameSerializable { get { return GetType().Name; } }
		public SunburstDataAdapterBase() {
			this.items = new SunburstItemCollection();
			items.CollectionChanged += (s, e) => RaiseDataAdapterChanged();
		}
		#region DataAdapterChanged
		public event DataAdapterChangedEventHandler DataAdapterChanged;
		#endregion DataAdapterChanged
		#region ISunburstDataAdapter Members
		IEnumerable<ISunburstItem> ISunburstDataAdapter.Items {
			get { return items; }
		}
		#endregion
		#region ISupportPropertyChanged implementation
		void ISupportPropertyChanged.PropertyChanged(UpdateType updateType) {
			// Unlike the tree map adapter, the caller's updateType is kept.
			ProcessChanged(updateType);
		}
		void ISupportPropertyChanged.PropertyChanging() {
			ApplyPropertyChanging();
		}
		#endregion
		#region IItemHolder impemetation
		HierarchicalItemCollectionBase<SunburstItem> IItemsHolder<SunburstItem>.Items { get { return items; } }
		#endregion
		void RaiseDataAdapterChanged() {
			if(DataAdapterChanged != null) { DataAdapterChanged(this, new DataAdapterChangedEventArgs()); }
		}
		#region overrides
		protected override void OnOwnerChanged(HierarchicalElement oldOwner, HierarchicalElement newOwner) {
			((IOwnedElement)items).Owner = newOwner;
		}
		protected override SunburstElement CreateObjectForClone() {
			return CreateObject();
		}
		public override void Assign(SunburstElement obj) {
			base.Assign(obj);
			SunburstDataAdapterBase adapter = obj as SunburstDataAdapterBase;
			if(adapter != null) {
				items.Clear();
				foreach(SunburstItem item in adapter.items) {
					items.Add(item);
				}
			}
		}
		#endregion overrides

		protected abstract SunburstElement CreateObject();
	}
	/// <summary>
	/// Every data setting lives in the behavior field created in the constructor; the public
	/// properties only forward to it.
	/// </summary>
	public class TreeMapFlatDataAdapter : TreeMapDataAdapterBase, IFlatDataAdapter, IDataSourceProvider {
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapFlatDataAdapterDataSource")]
		[Category("Data"), DefaultValue(null), AttributeProvider(typeof(IListSource))]
		public object DataSource {
			get {
				return behavior.DataSource;
			}
			set {
				behavior.DataSource = value;
			}
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapFlatDataAdapterDataMember")]
		[Category("Data"), DefaultValue("")]
		[XtraSerializableProperty, 
#pragma warning disable DX0017
		Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
#pragma warning restore DX0017
		public string DataMember {
			get { return behavior.DataMember; }
			set { behavior.DataMember = value; }
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapFlatDataAdapterValueDataMember"), Category("Data"), DefaultValue(""), Editor("DevExpress.XtraTreeMap.Design.DataMemberEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)), 
		XtraSerializableProperty]
		public string ValueDataMember {
			get { return behavior.ValueDataMember; }
			set { behavior.ValueDataMember = value; }
		}
#pragma warning disable DX0001
		/// <summary>
		/// MapColumnNameConverter makes the property grid offer the bound list's column names for
		/// this property.
		/// </summary>
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapFlatDataAdapterLabelDataMember"), Category("Data"), DefaultValue(""), Editor("DevExpress.XtraTreeMap.Design.DataMemberEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		XtraSerializableProperty, TypeConverterAttribute(typeof(MapColumnNameConverter))]
		public string LabelDataMember {
			get { return behavior.LabelDataMember; }
			set { behavior.LabelDataMember = value; }
		}
		[Editor("DevExpress.XtraTreeMap.Design.StringCollectionEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)), XtraSerializableProperty(XtraSerializationVisibility.Hidden), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapFlatDataAdapterGroupDataMembers")]
		public GroupDataMemberCollection GroupDataMembers {
			get { return behavior.GroupDataMembers; }
		}
#pragma warning restore DX0001
		/// <summary>
		/// GroupDataMembers is hidden from serialization and is persisted through this string
		/// instead.
		/// </summary>
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never),
		NonTestableProperty,
		XtraSerializableProperty,
		DefaultValue("")
		]
		public string GroupDataMembersSerializable {
			get { return behavior.GroupDataMembersSerializable; }
			set { behavior.GroupDataMembersSerializable = value; }
		}
		/// <summary>
		/// Supplies a drop-down of the data source's column names, sorted, followed by an empty
		/// entry. The component being edited must implement IDataSourceProvider; otherwise only the
		/// empty entry appears.
		/// </summary>
		internal class MapColumnNameConverter : StringConverter {
			/// <summary>
			/// Returns an empty collection when there is no context or when the edited instance is
			/// not an IDataSourceProvider.
			/// </summary>
			private StringCollection GetColumnNames(ITypeDescriptorContext context) {
				if(context == null) {
					return new StringCollection();
				}
				IDataSourceProvider provider = context.Instance as IDataSourceProvider;
				if(provider == null) {
					return new StringCollection();
				}
				return GetColumnNames(GetList(provider.DataSource, provider.DataMember), provider.DataMember);
			}
			/// <summary>
			/// Property names come from the list's binding manager. Any exception is swallowed,
			/// leaving an empty or partial list, which is then sorted with the default string
			/// comparer.
			/// </summary>
			private StringCollection GetColumnNames(IList listSource, string dataMember) {
				List<string> lst = new List<string>();
				try {
					PropertyDescriptorCollection itemProps = GetItemProperties(listSource, "");
					if(itemProps != null) {
						for(int i = 0; i < itemProps.Count; i++) {
							lst.Add(itemProps[i].Name);
						}
					}
				} catch { }
				lst.Sort();
				StringCollection result = new StringCollection();
				result.AddRange(lst.ToArray());
				return result;
			}
			private PropertyDescriptorCollection GetItemProperties(object dataSource, string dataMember) {
				BindingManagerBase bm = GetBindingManager(dataSource, dataMember);
				if(bm == null)
					return null;
				return bm.GetItemProperties();
			}
			/// <summary>
			/// A single BindingContext per converter instance, so binding managers it creates are
			/// reused across calls.
			/// </summary>
			BindingContext bindingContext = new BindingContext();
			/// <summary>
			/// Uses the data member as the navigation path when it is non-empty. Returns null for a
			/// null source or when the lookup throws.
			/// </summary>
			private BindingManagerBase GetBindingManager(object dataSource, string dataMember) {
				BindingManagerBase bmb = null;
				if(dataSource != null) {
					try {
						if(dataMember.Length > 0) {
							bmb = bindingContext[dataSource, dataMember];
						} else {
							bmb = bindingContext[dataSource];
						}
					} catch { }
				}
				return bmb;
			}
			/// <summary>
			/// A null data member is treated as empty. For a DataSet with a non-empty member, the
			/// helper receives null instead of the binding context.
			/// </summary>
			private IList GetList(object dataSource, string dataMember) {
				if(dataMember == null) {
					dataMember = String.Empty;
				}
#pragma warning disable DX0008
				bool isDataSet = (dataSource is DataSet) && dataMember.Length > 0;
#pragma warning restore DX0008
				return MasterDetailHelper.GetDataSource(isDataSet ? null : bindingContext, dataSource, dataMember);
			}
			/// <summary>
			/// The empty string is appended after the sorted names, so an empty choice always
			/// appears last.
			/// </summary>
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				StringCollection toReturn = GetColumnNames(context);
				toReturn.Add(string.Empty);
				return new StandardValuesCollection(toReturn);
			}
			/// <summary>
			/// Returning true makes the property grid show these values as a drop-down.
			/// </summary>
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
				return true;
			}
			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
				// Null and empty values are displayed as an empty string.
				if(string.IsNullOrEmpty(value as string))
					return "";
				return base.ConvertTo(context, culture, value, destinationType);
			}
			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
				string valueText = value as string;
				// Null or empty text converts to string.Empty; any other text goes to the base
				// StringConverter.
				if(string.IsNullOrEmpty(valueText) || String.Compare(valueText, "", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
					return string.Empty;
				return base.ConvertFrom(context, culture, value);
			}
		}
		readonly FlatDataAdapterBehavior<TreeMapItem> behavior;
		public TreeMapFlatDataAdapter() : base() {
			// The behavior is given this adapter and a GroupController built on it. It holds every
			// setting exposed by the properties above.
			behavior = new FlatDataAdapterBehavior<TreeMapItem>(this, new GroupController(this));
		}
		#region IFlatDataAdapter implementation
		IList<IHierarchicalItem> IFlatDataAdapter.Items {
			get { return InnerItems; }
		}
		/// <summary>
		/// A leaf item carries the data value, its label and tag, and null as the last constructor
		/// argument.
		/// </summary>
		IHierarchicalItem IFlatDataAdapter.CreateItem(double value, object labelObject, object tag) {
			return new TreeMapItem(value, labelObject, tag, null);
		}
		/// <summary>
		/// A group item starts with value 0 and receives the edited label twice. For example, with
		/// the default EditGroupLabel, label "Europe" at level 1 becomes new TreeMapItem(0,
		/// "Europe", tag, "Europe").
		/// </summary>
		IHierarchicalItem IFlatDataAdapter.CreateGroupItem(int groupLevel, object labelObject, object tag) {
			object newLabelObject = EditGroupLabel(groupLevel, labelObject);
			return new TreeMapItem(0, newLabelObject, tag, newLabelObject);
		}
		void IFlatDataAdapter.UpdateData() {
			behavior.UpdateData();
		}
		IEnumerable<string> IFlatDataAdapter.Groups {
			get { return behavior.GroupDataMembers; }
		}
		#endregion IFlatDataAdapter implementation
		#region overrides
		protected override TreeMapElement CreateObject() {
			return new TreeMapFlatDataAdapter();
		}
		/// <summary>
		/// Subclasses can override this to change a group's label by level; the base returns it
		/// unchanged.
		/// </summary>
		protected virtual object EditGroupLabel(int groupLevel, object labelObject) {
			return labelObject;
		}
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapFlatDataAdapter adapter = obj as TreeMapFlatDataAdapter;
			if(adapter != null) {
				behavior.Assign(adapter.behavior);
			}
		}
		#endregion overrides
	}
	/// <summary>
	/// A notification collection of group member names that can also be built from one separated
	/// string.
	/// </summary>
	public class GroupDataMemberCollection : TreeMapNotificationCollection<string> {
		internal GroupDataMemberCollection(string str) : base(str) { }
		public GroupDataMemberCollection()
			: base() {
		}
		/// <summary>
		/// Splits on the separator and trims each piece. Unlike DoubleCollection, empty pieces are
		/// kept: "A, ,B" split on ',' yields ["A", "", "B"].
		/// </summary>
		protected override void CreateCollection(string str, char separator) {
			str.Trim();
			string[] strArray = str.Split(separator);
			for(int i = 0; i < strArray.Length; i++) {
				InnerList.Add(strArray[i].Trim());
			}
		}
	}
}
