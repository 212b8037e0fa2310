// Stand-in for the flat-data binding and the range colorizer (compiled into 003's assembly: they hold its GroupDataMemberCollection and DoubleCollection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.Data.Helpers;
using DevExpress.TreeMap;

namespace DevExpress.XtraTreeMap.Native {
	// Finds or makes the chain of group items for a row's group values; a made group is added to its parent's children.
	public class GroupController {
		readonly IFlatDataAdapter adapter;
		readonly Dictionary<IList<IHierarchicalItem>, Dictionary<object, IHierarchicalItem>> groups = new Dictionary<IList<IHierarchicalItem>, Dictionary<object, IHierarchicalItem>>();
		public GroupController(IFlatDataAdapter adapter) {
			this.adapter = adapter;
		}
		public void Reset() {
			groups.Clear();
		}
		public IList<IHierarchicalItem> GetItems(IList<IHierarchicalItem> roots, object[] groupValues) {
			IList<IHierarchicalItem> items = roots;
			for(int level = 0; level < groupValues.Length; level++) {
				Dictionary<object, IHierarchicalItem> levelGroups;
				if(!groups.TryGetValue(items, out levelGroups))
					groups.Add(items, levelGroups = new Dictionary<object, IHierarchicalItem>());
				object key = groupValues[level] ?? DBNull.Value;
				IHierarchicalItem group;
				if(!levelGroups.TryGetValue(key, out group)) {
					group = adapter.CreateGroupItem(level, groupValues[level], null);
					levelGroups.Add(key, group);
					items.Add(group);
				}
				items = group.Children;
			}
			return items;
		}
	}

	// Rows of DataSource (and DataMember) become leaf items (ValueDataMember, LabelDataMember, the row as tag) under groups made from
	// GroupDataMembers, level by level. Any setting change, or a change of a bound IBindingList, rebuilds the adapter's items.
	public class FlatDataAdapterBehavior<T> where T : class, IHierarchicalItem {
		readonly IFlatDataAdapter adapter;
		readonly GroupController groupController;
		readonly GroupDataMemberCollection groupDataMembers = new GroupDataMemberCollection();
		object dataSource;
		string dataMember = string.Empty, valueDataMember = string.Empty, labelDataMember = string.Empty;
		IBindingList boundList;
		public FlatDataAdapterBehavior(IFlatDataAdapter adapter, GroupController groupController) {
			this.adapter = adapter;
			this.groupController = groupController;
			groupDataMembers.CollectionChanged += (s, e) => UpdateData();
		}
		public object DataSource {
			get { return dataSource; }
			set {
				if(dataSource == value)
					return;
				dataSource = value;
				UpdateData();
			}
		}
		public string DataMember {
			get { return dataMember; }
			set { SetMember(ref dataMember, value); }
		}
		public string ValueDataMember {
			get { return valueDataMember; }
			set { SetMember(ref valueDataMember, value); }
		}
		public string LabelDataMember {
			get { return labelDataMember; }
			set { SetMember(ref labelDataMember, value); }
		}
		public GroupDataMemberCollection GroupDataMembers { get { return groupDataMembers; } }
		public string GroupDataMembersSerializable {
			get { return groupDataMembers.ToString(); }
			set { groupDataMembers.Parse(value); }
		}
		void SetMember(ref string field, string value) {
			value = value ?? string.Empty;
			if(field == value)
				return;
			field = value;
			UpdateData();
		}
		public void Assign(FlatDataAdapterBehavior<T> behavior) {
			dataSource = behavior.dataSource;
			dataMember = behavior.dataMember;
			valueDataMember = behavior.valueDataMember;
			labelDataMember = behavior.labelDataMember;
			groupDataMembers.Parse(behavior.groupDataMembers.ToString());
		}
		public void UpdateData() {
			IList list = MasterDetailHelper.GetDataSource(null, dataSource, dataMember);
			if(boundList != list) {
				if(boundList != null)
					boundList.ListChanged -= OnListChanged;
				boundList = list as IBindingList;
				if(boundList != null)
					boundList.ListChanged += OnListChanged;
			}
			List<IHierarchicalItem> roots = new List<IHierarchicalItem>();
			groupController.Reset();
			if(list != null && valueDataMember.Length > 0)
				foreach(object row in list) {
					object[] groupValues = groupDataMembers.Select(member => DataMemberReader.GetValue(row, member)).ToArray();
					groupController.GetItems(roots, groupValues).Add(adapter.CreateItem(DataMemberReader.ToDouble(DataMemberReader.GetValue(row, valueDataMember)),
						DataMemberReader.GetValue(row, labelDataMember), row));
				}
			adapter.Items.Clear();
			foreach(IHierarchicalItem item in roots)
				adapter.Items.Add(item);
		}
		void OnListChanged(object sender, ListChangedEventArgs e) {
			UpdateData();
		}
	}

	// Leaves get the palette color of the RangeStops interval their value falls in (none outside); groups get GroupColor.
	public class RangeColorizerBehavior : PaletteColorizerBehaviorBase {
		static readonly Color DefaultGroupColor = Color.LightGray;
		readonly DoubleCollection rangeStops = new DoubleCollection();
		Color groupColor = DefaultGroupColor;
		public RangeColorizerBehavior(ISupportPropertyChanged colorizer) : base(colorizer) {
			rangeStops.CollectionChanged += (s, e) => RaiseChanged();
		}
		public Color GroupColor {
			get { return groupColor; }
			set { SetProperty(ref groupColor, value); }
		}
		public DoubleCollection RangeStops { get { return rangeStops; } }
		public string RangeStopsSerializable {
			get { return rangeStops.ToString(); }
			set { rangeStops.Parse(value); }
		}
		public bool ShouldSerializeGroupColor() {
			return groupColor != DefaultGroupColor;
		}
		public bool ShouldSerializeRangeStops() {
			return rangeStops.Count > 0;
		}
		public void ResetGroupColor() {
			GroupColor = DefaultGroupColor;
		}
		public void ResetRangeStops() {
			rangeStops.Clear();
		}
		public override void Assign(PaletteColorizerBehaviorBase behavior) {
			base.Assign(behavior);
			RangeColorizerBehavior source = behavior as RangeColorizerBehavior;
			if(source != null) {
				groupColor = source.groupColor;
				rangeStops.Parse(source.rangeStops.ToString());
			}
		}
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			if(item.Children.Count > 0)
				return groupColor;
			double value = GetValue(item);
			for(int i = 0; i < rangeStops.Count - 1; i++)
				if(value >= rangeStops[i] && (value < rangeStops[i + 1] || value == rangeStops[i + 1] && i == rangeStops.Count - 2))
					return ActualPalette.GetColor(i);
			return Color.Empty;
		}
	}
}
