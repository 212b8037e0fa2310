using System;
using System.Xml.Linq;

namespace DevExpress.DashboardCommon.Native {
	public interface ISupportDateTimePeriods {
		Dimension Argument { get; }
		DashboardItem DashboardItem { get; }
	}
	public class DataItemBoxChangedEventArgs<T> : EventArgs where T : DataItem {
		public DataItemBoxChangedEventArgs(T oldDataItem, T newDataItem) {
			OldDataItem = oldDataItem;
			NewDataItem = newDataItem;
		}
		public T OldDataItem { get; }
		public T NewDataItem { get; }
	}
	/// <summary>
	/// Holds one data item of an item's binding slot and saves it as a child element named after the
	/// slot. A loaded item is set when loading ends, so that Changed is raised once the owner is complete.
	/// </summary>
	public class DataItemBox<T> where T : DataItem, new() {
		readonly string xmlName;
		T dataItem;
		T loadedDataItem;
		public DataItemBox(DataDashboardItem dashboardItem, string xmlName) {
			this.xmlName = xmlName;
		}
		public event EventHandler<DataItemBoxChangedEventArgs<T>> Changed;
		public T DataItem {
			get { return dataItem; }
			set {
				if(value != dataItem) {
					T oldDataItem = dataItem;
					dataItem = value;
					if(Changed != null)
						Changed(this, new DataItemBoxChangedEventArgs<T>(oldDataItem, value));
				}
			}
		}
		public void SaveToXml(XElement element) {
			if(dataItem != null) {
				XElement child = new XElement(xmlName);
				dataItem.SaveToXml(child);
				element.Add(child);
			}
		}
		public void LoadFromXml(XElement element) {
			XElement child = element.Element(xmlName);
			if(child != null) {
				loadedDataItem = new T();
				loadedDataItem.LoadFromXml(child);
			}
		}
		public void OnEndLoading() {
			if(loadedDataItem != null) {
				DataItem = loadedDataItem;
				loadedDataItem = null;
			}
		}
	}
	/// <summary>
	/// The Date Filter's binding slot: it takes a dimension whose field holds dates.
	/// </summary>
	public class DateFilterDimensionHolder : IDataItemHolder {
		readonly DateFilterDashboardItem dashboardItem;
		public DateFilterDimensionHolder(DateFilterDashboardItem dashboardItem) {
			this.dashboardItem = dashboardItem;
		}
		public Dimension Dimension { get { return dashboardItem.Dimension; } }
		public event EventHandler Changed;
		internal void OnDataItemChanged(object sender, DataItemBoxChangedEventArgs<Dimension> e) {
			if(Changed != null)
				Changed(this, EventArgs.Empty);
		}
		bool IDataItemHolder.IsCompatible(DataItem dataItem, IDataFieldsProvider fieldsProvider, string dataSourceName, string dataMember) {
			Dimension dimension = dataItem as Dimension;
			if(dimension == null || fieldsProvider == null)
				return false;
			Type fieldType = fieldsProvider.GetFieldType(dataSourceName, dataMember, dimension.DataMember);
			return fieldType != null && (Nullable.GetUnderlyingType(fieldType) ?? fieldType) == typeof(DateTime);
		}
	}
}
