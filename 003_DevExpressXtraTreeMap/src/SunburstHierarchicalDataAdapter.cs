/*
 * Builds sunburst items from a hierarchical data source whose levels are described by
 * SunburstHierarchicalDataMapping entries. The data source, the mappings and their serialization
 * checks all forward to a SunburstHierarchicalDataAdapterBehavior created once per adapter. Assign
 * copies that behavior's state from another adapter of the same type.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DevExpress.TreeMap;
using DevExpress.XtraTreeMap.Data;
using DevExpress.Data;
using System.Drawing.Design;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;
using DevExpress.TreeMap.Native;
namespace DevExpress.XtraTreeMap {
	public class SunburstHierarchicalDataAdapter : SunburstDataAdapterBase {
		/// <summary>
		/// The field is readonly, so Assign copies state into this behavior rather than replacing
		/// it.
		/// </summary>
		readonly SunburstHierarchicalDataAdapterBehavior behavior;
		[
		AttributeProvider(typeof(IListSource)),
		Category("Data"),
		DefaultValue(null),
		DevExpressXtraTreeMapLocalizedDescription("SunburstHierarchicalDataAdapterDataSource"),
		]
		public object DataSource {
			get { return behavior.DataSource; }
			set { behavior.DataSource = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstHierarchicalDataAdapterMappings"),
		Editor("DevExpress.XtraTreeMap.Design.SunburstMappingEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		XtraSerializableProperty(XtraSerializationVisibility.Content, true)]
		public IList<SunburstHierarchicalDataMapping> Mappings {
			// The mappings are edited in place through this list. Content serialization reads and
			// fills its entries, since there is no setter.
			get { return behavior.Mappings; }
		}
		bool ShouldSerializeMappings() {
			return behavior.ShouldSerializeMappings();
		}
		void ResetMappings() {
			behavior.ResetMappings();
		}
		public SunburstHierarchicalDataAdapter() {
			behavior = new SunburstHierarchicalDataAdapterBehavior(this);
		}
		protected override SunburstElement CreateObject() {
			return new SunburstHierarchicalDataAdapter();
		}
		public override void Assign(SunburstElement obj) {
			// Base state comes first. A source of another type leaves the mappings unchanged.
			base.Assign(obj);
			SunburstHierarchicalDataAdapter dataAdapter = obj as SunburstHierarchicalDataAdapter;
			if(dataAdapter != null)
				behavior.Assign(dataAdapter.behavior);
		}
	}
}
