/*
 * Dashboard items carry a name and a component name, write and read them as XML, and report edits
 * through a Changed event that is muted for the whole of LoadFromXml. The item's own edits and
 * those of its interactivity options all pass through IChangeService.OnChanged, the one place that
 * checks IsLoading. Data-bound items add a data source and member, a list of data items kept
 * current by OnDataItemsChanged, and hidden dimensions and measures. Their query, metadata and
 * data description builders start empty and are filled by virtual hooks that derived items
 * override.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DevExpress.DashboardCommon.DataProcessing;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Base of the dashboard items: names, XML, the view model, and change notifications, which stay
	/// silent while the item loads.
	/// </summary>
	public abstract class DashboardItem : IChangeService {
		const string xmlComponentName = "ComponentName";
		const string xmlName = "Name";
		string name;
		public string ComponentName { get; set; }
		/// <summary>
		/// The caption; an item that has none shows its kind's caption prefix.
		/// </summary>
		public string Name {
			// Because the getter falls back to CaptionPrefix, Name never reads as null. SaveToXml
			// writes the raw field, however, so an unnamed item stays unnamed after a reload.
			get { return name ?? CaptionPrefix; }
			set {
				// The comparison is against the raw field, so giving an unnamed item the text of
				// its prefix still counts as a change.
				if(value != name) {
					name = value;
					OnChanged(ChangeReason.View);
				}
			}
		}
		public bool IsLoading { get; private set; }
		public event EventHandler<ChangedEventArgs> Changed;
		protected internal virtual string CaptionPrefix { get { return string.Empty; } }
		protected internal abstract DashboardItemViewModel CreateViewModel();
		public IList<EditNameDescription> GetEditNameDescriptions() {
			var descriptions = new List<EditNameDescription>();
			FillEditNameDescriptions(descriptions);
			return descriptions;
		}
		protected virtual void FillEditNameDescriptions(IList<EditNameDescription> descriptions) {
		}
		protected internal virtual void SaveToXml(XElement element) {
			XmlHelper.Save(element, xmlComponentName, ComponentName);
			XmlHelper.Save(element, xmlName, name);
		}
		/// <summary>
		/// IsLoading is set before the derived reads and before OnEndLoading, so anything they
		/// trigger stays silent; finally clears it even when loading throws.
		/// </summary>
		public void LoadFromXml(XElement element) {
			IsLoading = true;
			try {
				LoadFromXmlInternal(element);
				OnEndLoading();
			}
			finally {
				IsLoading = false;
			}
		}
		protected internal virtual void LoadFromXmlInternal(XElement element) {
			XmlHelper.Load<string>(element, xmlComponentName, x => ComponentName = x);
			// The field is assigned directly, bypassing the setter and its change notification.
			XmlHelper.Load<string>(element, xmlName, x => name = x);
		}
		protected virtual void OnEndLoading() {
		}
		protected void OnChanged(ChangeReason reason) {
			((IChangeService)this).OnChanged(new ChangedEventArgs(reason, this, null));
		}
		void IChangeService.OnChanged(ChangedEventArgs e) {
			// Changes made while loading are dropped, not queued, so the load itself is followed
			// by no event.
			if(!IsLoading && Changed != null)
				Changed(this, e);
		}
	}

	/// <summary>
	/// Base of the items bound to data: the data source and member, the data items in use, hidden
	/// dimensions and measures, interactivity, the data query and the metadata.
	/// </summary>
	public abstract class DataDashboardItem : DashboardItem {
		const string xmlDataSource = "DataSource";
		const string xmlDataMember = "DataMember";
		readonly List<DataItem> dataItems = new List<DataItem>();
		FilterableDashboardItemInteractivityOptions interactivityOptions;
		public string DataSourceName { get; set; }
		public string DataMember { get; set; }
		public IDataFieldsProvider FieldInfoProvider { get; set; }
		public IList<Dimension> HiddenDimensions { get; } = new List<Dimension>();
		public IList<Measure> HiddenMeasures { get; } = new List<Measure>();
		public IEnumerable<DataItem> DataItems { get { return dataItems; } }
		public FilterableDashboardItemInteractivityOptions InteractivityOptions {
			get {
				// Created on first read and subscribed once. Its events are forwarded through
				// IChangeService, so they are muted during loading too.
				if(interactivityOptions == null) {
					interactivityOptions = CreateInteractivityOptions();
					interactivityOptions.Changed += OnInteractivityOptionsChanged;
				}
				return interactivityOptions;
			}
		}
		protected internal virtual bool HasDataItems { get { return dataItems.Count > 0; } }
		protected internal virtual DashboardItemMasterFilterMode MasterFilterMode { get { return DashboardItemMasterFilterMode.None; } }
		protected internal virtual IList<Dimension> SelectionDimensionList { get { return new Dimension[0]; } }
		protected virtual IEnumerable<DataDashboardItemDescription> ItemDescriptions { get { yield break; } }
		protected virtual FilterableDashboardItemInteractivityOptions CreateInteractivityOptions() {
			return new FilterableDashboardItemInteractivityOptions(false);
		}
		protected void OnInteractivityOptionsChanged(object sender, ChangedEventArgs e) {
			((IChangeService)this).OnChanged(e);
		}
		/// <summary>
		/// Removal runs before addition. An item that is in the list and in both sequences
		/// therefore ends up there once. List.Remove deletes only the first match and ignores items
		/// that are absent. Each call raises one ClientData change, even when both sequences are
		/// empty.
		/// </summary>
		protected void OnDataItemsChanged(IEnumerable<DataItem> addedItems, IEnumerable<DataItem> removedItems) {
			foreach(DataItem item in removedItems)
				dataItems.Remove(item);
			dataItems.AddRange(addedItems);
			OnChanged(ChangeReason.ClientData);
		}
		protected virtual bool IsDataItemValid(DataItem dataItem) {
			// Hidden dimensions and measures count as valid even though DataItems does not list
			// them.
			return dataItems.Contains(dataItem) || HiddenDimensions.Contains(dataItem as Dimension) || HiddenMeasures.Contains(dataItem as Measure);
		}
		protected internal virtual bool IsSortingEnabled(Dimension dimension) {
			return true;
		}
		protected internal virtual bool CanSpecifyTopNOptions(Dimension dimension) {
			return true;
		}
		internal virtual bool IsCalculationSupported() {
			return true;
		}
		protected virtual DimensionGroupIntervalInfo GetDimensionGroupIntervalInfo(Dimension dimension) {
			return DimensionGroupIntervalInfo.Default;
		}
		protected virtual DimensionAxis[] GetAxes(Measure measure, bool visibleOnly) {
			return new DimensionAxis[0];
		}
		protected virtual IEnumerable<Measure> GetQueryVisibleMeasures() {
			return new Measure[0];
		}
		/// <summary>
		/// Each call returns a new builder. Derived items fill it in CreateDataQueryInternal; the
		/// base leaves it empty.
		/// </summary>
		public SliceDataQueryBuilder CreateDataQuery() {
			var builder = new SliceDataQueryBuilder();
			CreateDataQueryInternal(builder);
			return builder;
		}
		protected virtual void CreateDataQueryInternal(SliceDataQueryBuilder queryBuilder) {
		}
		public MetadataBuilder GetMetadata() {
			var builder = new MetadataBuilder();
			GetMetadataInternal(builder);
			return builder;
		}
		/// <summary>
		/// An override that replaces this method without calling base leaves the hidden measures
		/// out of the metadata.
		/// </summary>
		protected virtual void GetMetadataInternal(MetadataBuilder builder) {
			foreach(Measure measure in HiddenMeasures)
				builder.AddMeasure(measure);
		}
		/// <summary>
		/// Describes what the item holds, so that an item of another kind can take it over.
		/// </summary>
		public DashboardItemDataDescription CreateDashboardItemDataDescription() {
			var description = new DashboardItemDataDescription();
			ConfigureDashboardItemDataDescription(description);
			return description;
		}
		/// <summary>
		/// Hidden dimensions go in as additional dimensions and hidden measures join the measures,
		/// so a derived override that calls base keeps both.
		/// </summary>
		protected virtual void ConfigureDashboardItemDataDescription(DashboardItemDataDescription description) {
			foreach(Dimension dimension in HiddenDimensions)
				description.AddAdditionalDimension(dimension);
			foreach(Measure measure in HiddenMeasures)
				description.Measures.Add(measure);
		}
		public void AssignDashboardItemDataDescription(DashboardItemDataDescription description) {
			AssignDashboardItemDataDescriptionCore(description);
		}
		internal virtual void AssignDashboardItemDataDescriptionCore(DashboardItemDataDescription description) {
		}
		/// <summary>
		/// The base fields are written first, then the data source and member; LoadFromXmlInternal
		/// reads them in the same order.
		/// </summary>
		protected internal override void SaveToXml(XElement element) {
			base.SaveToXml(element);
			XmlHelper.Save(element, xmlDataSource, DataSourceName);
			XmlHelper.Save(element, xmlDataMember, DataMember);
		}
		protected internal override void LoadFromXmlInternal(XElement element) {
			base.LoadFromXmlInternal(element);
			XmlHelper.Load<string>(element, xmlDataSource, x => DataSourceName = x);
			XmlHelper.Load<string>(element, xmlDataMember, x => DataMember = x);
		}
	}
}
