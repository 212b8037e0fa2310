/*
 * Holds sunburst items that are added directly instead of being produced from a data source, and
 * exposes the base InnerItems as a SunburstItemCollection. It implements the serializer's
 * collection-item callbacks. When a saved layout is loaded, each stored item is created from its
 * recorded type and appended to Items.
 */
namespace DevExpress.XtraTreeMap {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using DevExpress.Utils.Design;
	using DevExpress.Utils.Serializing;
	using DevExpress.Utils.Serializing.Helpers;
	using DevExpress.XtraTreeMap.Native;
	public class SunburstItemStorage : SunburstDataAdapterBase, IXtraSupportDeserializeCollectionItem {
		[DevExpressXtraTreeMapLocalizedDescription("SunburstItemStorageItems"),
		 XtraSerializableProperty(XtraSerializationVisibility.Content, true),
		 Editor("DevExpress.XtraTreeMap.Design.SunburstItemCollectionEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(System.Drawing.Design.UITypeEditor)),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		 TypeConverter(typeof(CollectionTypeConverter))]
		public SunburstItemCollection Items { get { return (SunburstItemCollection)InnerItems; } }
		#region IXtraSupportDeserializeCollectionItem Members 
		object IXtraSupportDeserializeCollectionItem.CreateCollectionItem(string propertyName, XtraItemEventArgs e) {
			// The instance is built from the type data in e, looked up in the executing assembly
			// and public namespace; propertyName is not consulted.
			return XtraSerializingUtils.GetContentPropertyInstance(e, SerializationUtils.ExecutingAssembly, SerializationUtils.PublicNamespace);
		}
		void IXtraSupportDeserializeCollectionItem.SetIndexCollectionItem(string propertyName, XtraSetItemIndexEventArgs e) {
			// Each deserialized item is appended, so Items ends up in the order items arrive. A
			// value that is not a SunburstItem throws InvalidCastException.
			Items.Add((SunburstItem)e.Item.Value);
		}
		#endregion
		protected override SunburstElement CreateObject() {
			return new SunburstItemStorage();
		}
	}
}
