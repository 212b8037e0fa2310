/*
 * Builds sunburst items from a flat, tabular data source by delegating binding and grouping to a
 * FlatDataAdapterBehavior. Every data property reads and writes the behavior directly.
 * GroupDataMembersSerializable is the serialized form of the group column list. The behavior calls
 * back through the IFlatDataAdapter members. CreateItem makes a valued item, CreateGroupItem makes
 * a zero-valued group item whose label first passes through EditGroupLabel, and the list the
 * behavior works on is this adapter's InnerItems.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using DevExpress.Utils.Serializing;
using DevExpress.TreeMap;
using DevExpress.XtraTreeMap.Data;
using DevExpress.TreeMap.Native;
using System.Drawing.Design;
using DevExpress.Data;
using DevExpress.XtraTreeMap.Extensions;
using DevExpress.XtraTreeMap.Native;
namespace DevExpress.XtraTreeMap {
	public class SunburstFlatDataAdapter : SunburstDataAdapterBase, IFlatDataAdapter, IDataSourceProvider {
		/// <summary>
		/// Holds all binding state; this class only exposes that state as properties and as
		/// IFlatDataAdapter callbacks.
		/// </summary>
		readonly FlatDataAdapterBehavior<SunburstItem> behavior;
		[
		AttributeProvider(typeof(IListSource)),
		Category("Data"),
		DefaultValue(null),
		DevExpressXtraTreeMapLocalizedDescription("SunburstFlatDataAdapterDataSource"),
		]
		public object DataSource {
			get { return behavior.DataSource; }
			set { behavior.DataSource = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstFlatDataAdapterDataMember"),
		Category("Data"),
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		XtraSerializableProperty
		]
		public string DataMember {
			get { return behavior.DataMember; }
			set { behavior.DataMember = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstFlatDataAdapterValueDataMember"),
		Category("Data"),
		DefaultValue(""),
		XtraSerializableProperty,
		TypeConverter(typeof(TreeMapFlatDataAdapter.MapColumnNameConverter)),
		Editor("DevExpress.XtraTreeMap.Design.DataMemberEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor))
		]
		public string ValueDataMember {
			get { return behavior.ValueDataMember; }
			set { behavior.ValueDataMember = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstFlatDataAdapterLabelDataMember"),
		Category("Data"),
		DefaultValue(""),
		XtraSerializableProperty,
		TypeConverter(typeof(TreeMapFlatDataAdapter.MapColumnNameConverter)),
		Editor("DevExpress.XtraTreeMap.Design.DataMemberEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor))
		]
		public string LabelDataMember {
			get { return behavior.LabelDataMember; }
			set { behavior.LabelDataMember = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstFlatDataAdapterGroupDataMembers"),
		Editor("DevExpress.XtraTreeMap.Design.StringCollectionEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		XtraSerializableProperty(XtraSerializationVisibility.Hidden)]
		public GroupDataMemberCollection GroupDataMembers {
			// There is no setter, and the collection is hidden from serialization, so its content
			// is saved through GroupDataMembersSerializable instead.
			get { return behavior.GroupDataMembers; }
		}
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never), NonTestableProperty,
		XtraSerializableProperty,
		DefaultValue("")]
		public string GroupDataMembersSerializable {
			get { return behavior.GroupDataMembersSerializable; }
			set { behavior.GroupDataMembersSerializable = value; }
		}
		public SunburstFlatDataAdapter() {
			// The behavior gets this adapter as its callback target, plus a GroupController built
			// on the same adapter. The field is readonly, so this pairing is fixed for the
			// adapter's lifetime.
			this.behavior = new FlatDataAdapterBehavior<SunburstItem>(this, new GroupController(this));
		}
		#region IFlatDataAdapter
		/// <summary>
		/// The behavior works on the base InnerItems list, so the items it builds are the ones this
		/// adapter exposes.
		/// </summary>
		IList<IHierarchicalItem> IFlatDataAdapter.Items { get { return InnerItems; } }
		IHierarchicalItem IFlatDataAdapter.CreateItem(double value, object labelObject, object tag) {
			return new SunburstItem(value, labelObject, tag);
		}
		IHierarchicalItem IFlatDataAdapter.CreateGroupItem(int groupLevel, object labelObject, object tag) {
			object editedLabelObject = EditGroupLabel(groupLevel, labelObject);
			// Group items carry value 0, and the edited label is passed both as the label and as
			// the last argument. For example, label "North" at level 1 with the default
			// EditGroupLabel yields SunburstItem(0, "North", tag, "North").
			return new SunburstItem(0, editedLabelObject, tag, editedLabelObject);
		}
		void IFlatDataAdapter.UpdateData() {
			behavior.UpdateData();
		}
		/// <summary>
		/// The behavior's group columns are handed back as the grouping levels.
		/// </summary>
		IEnumerable<string> IFlatDataAdapter.Groups { get { return behavior.GroupDataMembers; } }
		#endregion
		protected override SunburstElement CreateObject() {
			return new SunburstFlatDataAdapter();
		}
		/// <summary>
		/// By default the label is returned unchanged; an override can rewrite group labels using
		/// the level the behavior passes in.
		/// </summary>
		protected virtual object EditGroupLabel(int groupLevel, object labelObject) {
			return labelObject;
		}
		public override void Assign(SunburstElement obj) {
			// Base state is copied first. A source of another adapter type leaves this behavior
			// untouched.
			base.Assign(obj);
			SunburstFlatDataAdapter dataAdapter = obj as SunburstFlatDataAdapter;
			if(dataAdapter != null)
				behavior.Assign(dataAdapter.behavior);
		}
	}
}
