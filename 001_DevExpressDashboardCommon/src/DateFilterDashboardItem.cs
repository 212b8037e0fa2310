/*
 * Binds a single date dimension and turns it into a date-range filter item, querying the minimum
 * and maximum of that dimension as two generated measures. The dimension lives in dimensionBox,
 * whose Changed event is the one path that tells the base item and dateFilterArgumentHolder about
 * added and removed dimensions. Predefined DateTimePeriods point back to this item through their
 * Context and report edits as client-data changes. DefaultDateTimePeriodName must name one of
 * those periods when set through the property, so periods have to be present first. Layout
 * settings, periods and the selected period name round-trip through SaveToXml and
 * LoadFromXmlInternal, and the dimension is finished in OnEndLoading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DataProcessing;
using DevExpress.DashboardCommon.DataProcessing;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Represents a dashboard item that allows filtering using date ranges.
	/// </summary>
	[DashboardItemType("DATEFILTER")]
	public class DateFilterDashboardItem : DataDashboardItem, IDateTimePeriodContext, ISupportDateTimePeriods, IEditNameProvider {
		/// <summary>
		/// Unique ids of the generated min and max measures; IsDataItemValid accepts them and the
		/// view model passes them as MinimumId and MaximumId, so both sides refer to the same ids.
		/// </summary>
		internal const string MinMeasureId = "DateFilterMin";
		internal const string MaxMeasureId = "DateFilterMax";
		const string xmlDimension = "Dimension";
		const string xmlFilterType = "FilterType";
		const string xmlArrangementMode = "ArrangementMode";
		const string xmlDatePickerLocation = "DatePickerLocation";
		const string xmlDisplayTextPattern = "DisplayTextPattern";
		const string xmlSelectedDateTimePeriodIndex = "SelectedDateTimePeriodIndex";
		/// <summary>
		/// These constants feed both the DefaultValue attributes and the default arguments of
		/// XmlHelper.Save in SaveToXml, so designer defaults and saved defaults stay the same.
		/// </summary>
		const DateFilterType DefaultFilterType = DateFilterType.Between;
		const DateFilterArrangementMode DefaultArrangementMode = DateFilterArrangementMode.AutoHeight;
		const DatePickerLocation DefaultDatePickerLocation = DatePickerLocation.Far;
		const string DefaultDisplayTextPattern = "";
		readonly DataItemBox<Dimension> dimensionBox;
		readonly DateTimePeriodCollection dateTimePeriods = new DateTimePeriodCollection();
		readonly DateFilterDimensionHolder dateFilterArgumentHolder;
		DateFilterType filterType;
		DateFilterArrangementMode arrangementMode;
		DatePickerLocation datePickerLocation = DatePickerLocation.Far;
		string displayTextPattern = "";
		/// <summary>
		/// Holds a period name rather than an index; DateTimePeriodIndex resolves it against
		/// DateTimePeriods each time it is read.
		/// </summary>
		string defaultDateTimePeriodName;
		/// <summary>
		/// Gets or sets whether single or double date pickes should be used.
		/// </summary>
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemFilterType")]
		[Category("Behavior")]
		[DefaultValue(DefaultFilterType)]
		public DateFilterType FilterType {
			get { return filterType; }
			// Unlike the layout properties below, a filter type change is reported through
			// FilterTypeChanged as an Interactivity change, and only when the value really
			// differs.
			set {
				if(filterType != value) {
					filterType = value;
					FilterTypeChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the dashboard item arrangement.
		/// </summary>
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemArrangementMode")]
		[Category("Behavior")]
		[DefaultValue(DefaultArrangementMode)]
		public DateFilterArrangementMode ArrangementMode {
			get { return arrangementMode; }
			// Arrangement, picker location and text pattern only affect presentation, so each
			// raises a View change, and only on an actual change.
			set {
				if(arrangementMode != value) {
					arrangementMode = value;
					OnChanged(ChangeReason.View);
				}
			}
		}
		/// <summary>
		/// Gets or sets the location of the editor(s) that allow you to specify filter bounds.
		/// </summary>
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemDatePickerLocation")]
		[Category("Behavior")]
		[DefaultValue(DefaultDatePickerLocation)]
		public DatePickerLocation DatePickerLocation {
			get { return datePickerLocation; }
			set {
				if(datePickerLocation != value) {
					datePickerLocation = value;
					OnChanged(ChangeReason.View);
				}
			}
		}
		/// <summary>
		/// Gets or sets the pattern that defines a text that is displayed for the selected filter.
		/// </summary>
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemDisplayTextPattern")]
		[Category("Behavior")]
		[Localizable(false)]
		[DefaultValue(DefaultDisplayTextPattern)]
		public string DisplayTextPattern {
			get { return displayTextPattern; }
			set {
				if(displayTextPattern != value) {
					displayTextPattern = value;
					OnChanged(ChangeReason.View);
				}
			}
		}
		#region Data
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemDimension")]
		[Category("Data")]
		[TypeConverter("DevExpress.DashboardWin.Design.CreatableDimensionPropertyTypeConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign)]
		[Editor("DevExpress.DashboardWin.Native.ListSelectorEditor, " + AssemblyInfo.SRAssemblyDashboardWin, typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue(null)]
		public Dimension Dimension {
			get { return dimensionBox.DataItem; }
			// No notification is raised here; the dimensionBox.Changed handler wired in the
			// constructor reports the change and updates the argument holder.
			set {
				dimensionBox.DataItem = value;
			}
		}
		///<summary>
		///Gets a collection of <see cref="DateTimePeriod"/> objects that represent predefined date-time ranges.
		///</summary>
		[DevExpressDashboardCoreLocalizedDescription("DateFilterDashboardItemDateTimePeriods")]
		[Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("DevExpress.DashboardWin.Design.DateTimePeriodsManageEditor, " + AssemblyInfo.SRAssemblyDashboardWinDesign, typeof(System.Drawing.Design.UITypeEditor))]
		public DateTimePeriodCollection DateTimePeriods { get { return dateTimePeriods; } }
		/// <summary>
		/// Returns the position of the first period whose Name equals the stored name, or -1 when
		/// none matches; with periods "Week" and "Month" and the name "Month" it yields 1, and with
		/// duplicate names the first wins.
		/// </summary>
		internal int DateTimePeriodIndex {
			get {
				var defaultDateTimeGroup = DateTimePeriods.FirstOrDefault(p => p.Name == defaultDateTimePeriodName);
				return defaultDateTimeGroup != null ? DateTimePeriods.IndexOf(defaultDateTimeGroup) : -1;
			}
		}
		/// <summary>
		/// Gets or sets the name of the predefined date-time grouping/filtering option that is selected through the dashboard interface.
		/// </summary>
		/// <value>An empty string, if no predefined date-time ranges are used; otherwise, the name of predefined date-time range.</value>
		/// <exception cref="System.ArgumentException">The specified value is not empty and does not coincide with the name of a date-time period in the <see cref="DateFilterDashboardItem.DateTimePeriods"/> collection.</exception>
		[DefaultValue(null)]
		[Browsable(false)]
		public string DefaultDateTimePeriodName {
			get { return defaultDateTimePeriodName; }
			set {
				// A non-empty name must match an existing period or ArgumentException is thrown
				// before the field changes; null or empty is always accepted and clears the
				// choice.
				if(value != defaultDateTimePeriodName) {
					if(!string.IsNullOrEmpty(value)) {
						if(DateTimePeriods.FirstOrDefault(p => p.Name == value) == null)
							throw new ArgumentException(DevExpress.DashboardCommon.Localization.DashboardLocalizer.GetString(Localization.DashboardStringId.MessageWrongDateTimePeriodName));
					}
					defaultDateTimePeriodName = value;
					OnInteractivityOptionsChanged(this, new DevExpress.DashboardCommon.Native.ChangedEventArgs(DevExpress.DashboardCommon.Native.ChangeReason.Interactivity, null, null));
				}
			}
		}
		/// <summary>
		/// Exposes one data slot, the range filter argument, backed by dateFilterArgumentHolder.
		/// </summary>
		protected override IEnumerable<DataDashboardItemDescription> ItemDescriptions {
			get {
				yield return new DataDashboardItemDescription(DevExpress.DashboardCommon.Localization.DashboardLocalizer.GetString(DevExpress.DashboardCommon.Localization.DashboardStringId.DescriptionItemDimension), DevExpress.DashboardCommon.Localization.DashboardLocalizer.GetString(DevExpress.DashboardCommon.Localization.DashboardStringId.DescriptionItemDimension), 
					ItemKind.RangeFilterArgument, dateFilterArgumentHolder);
			}
		}
		/// <summary>
		/// Each read builds a new Measure from Dimension.DataMember, so Dimension must be non-null;
		/// GetMetadataInternal and CreateDataQueryInternal check this before using them.
		/// </summary>
		Measure MinMeasure { get { return new Measure(MinMeasureId, Dimension.DataMember, SummaryType.Min); } }
		Measure MaxMeasure { get { return new Measure(MaxMeasureId, Dimension.DataMember, SummaryType.Max); } }
		protected internal override string CaptionPrefix {
			get { return DevExpress.DashboardCommon.Localization.DashboardLocalizer.GetString(DevExpress.DashboardCommon.Localization.DashboardStringId.DefaultNameDateFilterItem); }
		}
		protected internal override bool HasDataItems { get { return Dimension != null; } }
		protected internal override DashboardItemMasterFilterMode MasterFilterMode { get { return DashboardItemMasterFilterMode.Multiple; } }
		/// <summary>
		/// Returns a fresh array on each call: empty without a dimension, otherwise the dimension
		/// alone.
		/// </summary>
		protected internal override IList<Dimension> SelectionDimensionList {
			get { return Dimension == null ? new Dimension[0] : new Dimension[] { Dimension }; }
		}
		#endregion
		public DateFilterDashboardItem() {
			// The holder is created before the box subscribes its Changed handler, because that
			// handler calls dateFilterArgumentHolder.
			this.dateFilterArgumentHolder = new DateFilterDimensionHolder(this);
			this.dimensionBox = new DataItemBox<Dimension>(this, xmlDimension);
			this.dimensionBox.Changed += (sender, e) =>
			{
				// Reports the new dimension as added and the old as removed, with an empty array
				// for a null side; replacing A with B gives added [B], removed [A], and clearing A
				// gives added [], removed [A].
				if(e.NewDataItem != null)
					OnDataItemsChanged(new Dimension[] { e.NewDataItem }, e.OldDataItem == null ? new Dimension[0] : new Dimension[] { e.OldDataItem });
				else
					OnDataItemsChanged(new Dimension[] { }, e.OldDataItem == null ? new Dimension[0] : new Dimension[] { e.OldDataItem });
				dateFilterArgumentHolder.OnDataItemChanged(sender, e);
			};
			dateTimePeriods.CollectionChanged += OnDateTimePeriodsCollectionChanged;
		}
		/// <summary>
		/// Added periods get this item as Context so their edits come back through
		/// IDateTimePeriodContext.OnChanged; removed periods are detached, and one change is raised
		/// only if something was added or removed.
		/// </summary>
		void OnDateTimePeriodsCollectionChanged(object sender, DataAccess.NotifyingCollectionChangedEventArgs<DateTimePeriod> e) {
			foreach(DateTimePeriod dateTimeGroup in e.AddedItems) {
				dateTimeGroup.Context = this;
			}
			foreach(DateTimePeriod dateTimeGroup in e.RemovedItems) {
				dateTimeGroup.Context = null;
			}
			if(e.AddedItems.Count > 0 || e.RemovedItems.Count > 0)
				((IDateTimePeriodContext)this).OnChanged(null);
		}
		void FilterTypeChanged() {
			OnChanged(ChangeReason.Interactivity);
		}
		#region Serialization
		/// <summary>
		/// The selected period name is written only when non-empty, and the value stored under the
		/// SelectedDateTimePeriodIndex key is the name itself.
		/// </summary>
		protected internal override void SaveToXml(XElement element) {
			base.SaveToXml(element);
			dimensionBox.SaveToXml(element);
			XmlHelper.Save<DateFilterType>(element, xmlFilterType, filterType, DefaultFilterType);
			XmlHelper.Save<DateFilterArrangementMode>(element, xmlArrangementMode, arrangementMode, DefaultArrangementMode);
			XmlHelper.Save<DatePickerLocation>(element, xmlDatePickerLocation, datePickerLocation, DefaultDatePickerLocation);
			XmlHelper.Save<string>(element, xmlDisplayTextPattern, displayTextPattern, DefaultDisplayTextPattern);
			dateTimePeriods.SaveToXml(element);
			if(!string.IsNullOrEmpty(defaultDateTimePeriodName))
				XmlHelper.Save<string>(element, xmlSelectedDateTimePeriodIndex, defaultDateTimePeriodName);
		}
		/// <summary>
		/// Assigns fields directly instead of through the setters, so loading raises no change
		/// events and does not validate the period name.
		/// </summary>
		protected internal override void LoadFromXmlInternal(XElement element) {
			base.LoadFromXmlInternal(element);
			dimensionBox.LoadFromXml(element);
			XmlHelper.LoadEnum<DateFilterType>(element, xmlFilterType, x => filterType = x);
			XmlHelper.LoadEnum<DateFilterArrangementMode>(element, xmlArrangementMode, x => arrangementMode = x);
			XmlHelper.LoadEnum<DatePickerLocation>(element, xmlDatePickerLocation, x => datePickerLocation = x);
			XmlHelper.Load<string>(element, xmlDisplayTextPattern, x => displayTextPattern = x);
			dateTimePeriods.LoadFromXml(element);
			// A loaded name that matches no loaded period is kept as is, and DateTimePeriodIndex
			// then returns -1.
			XmlHelper.Load<string>(element, xmlSelectedDateTimePeriodIndex, x => defaultDateTimePeriodName = x);
		}
		internal override bool IsCalculationSupported() {
			return false;
		}
		protected override void OnEndLoading() {
			base.OnEndLoading();
			// The dimension box finishes its own loading only after the base item has finished.
			dimensionBox.OnEndLoading();
		}
		#endregion
		#region Data
		/// <summary>
		/// Without a dimension no slice is added; with one, the slice holds the hidden measures
		/// plus min and max, and both axes are left empty.
		/// </summary>
		protected override void CreateDataQueryInternal(SliceDataQueryBuilder queryBuilder) {
			if(Dimension != null) {
				queryBuilder.AddSlice(HiddenMeasures, GetQueryVisibleMeasures());
				queryBuilder.SetAxes(new List<Dimension>(), new Dimension[] { });
			}
		}
		protected override void GetMetadataInternal(MetadataBuilder builder) {
			base.GetMetadataInternal(builder);
			if(Dimension != null) {
				// Places the dimension on the "Default" column hierarchy, the same axis name
				// GetAxes returns.
				builder.SetColumnHierarchyDimensions("Default", new Dimension[] { Dimension });
				builder.AddMeasure(MinMeasure);
				builder.AddMeasure(MaxMeasure);
			}
		}
		protected override FilterableDashboardItemInteractivityOptions CreateInteractivityOptions() {
			return new FilterableDashboardItemInteractivityOptions(true);
		}
		protected override DimensionAxis[] GetAxes(Measure measure, bool visibleOnly) {
			// Ignores both arguments; NotNull drops a null Dimension, giving an axis with no
			// dimensions.
			return new DimensionAxis[] { new DimensionAxis { Name = "Default", Dimensions = new[] { Dimension }.NotNull(), Type = AxisType.Single } };
		}
		protected override IEnumerable<Measure> GetQueryVisibleMeasures() {
			return new[] { MinMeasure, MaxMeasure };
		}
		/// <summary>
		/// GroupInterval falls back to None and DateTimeFormat stays unset when there is no
		/// dimension; each period is converted to its own view model in collection order.
		/// </summary>
		protected internal override DashboardItemViewModel CreateViewModel() {
			bool hasDimension = Dimension != null;
			var result = new DateFilterDashboardItemViewModel(this) {
				FilterType = FilterType,
				ArrangementMode = ArrangementMode,
				DatePickerLocation = DatePickerLocation,
				DisplayTextPattern = DisplayTextPattern,
				DateTimePeriods = new List<DateTimePeriodViewModel>(),
				GroupInterval = hasDimension ? Dimension.ActualDateTimeGroupInterval : DateTimeGroupInterval.None,
				HasDimension = hasDimension,
				MinimumId = MinMeasureId,
				MaximumId = MaxMeasureId,
				DefaultDateTimePeriodIndex = DateTimePeriodIndex,
			};
			if(hasDimension)
				result.DateTimeFormat = new DateTimeFormatViewModel(Dimension.DateTimeFormat);
			foreach(DateTimePeriod dateTimeGroup in DateTimePeriods){
				result.DateTimePeriods.Add(dateTimeGroup.CreateViewModel());
			}
			return result;
		}
		protected override DimensionGroupIntervalInfo GetDimensionGroupIntervalInfo(Dimension dimension) {
			return DimensionGroupIntervalInfo.Continuous;
		}
		#endregion
		#region IDateTimePeriodContext
		/// <summary>
		/// Period edits are forwarded as ClientData changes with this item as the source and the
		/// caller's param passed through unchanged.
		/// </summary>
		void IDateTimePeriodContext.OnChanged(object param) {
			((IChangeService)this).OnChanged(new DevExpress.DashboardCommon.Native.ChangedEventArgs(DevExpress.DashboardCommon.Native.ChangeReason.ClientData, this, param));
		}
		Dimension ISupportDateTimePeriods.Argument { get { return Dimension; } }
		DashboardItem ISupportDateTimePeriods.DashboardItem { get { return this; } }
		#endregion
		#region IEditNameProvider
		/// <summary>
		/// Registers the display text pattern as an editable name; IEditNameProvider.EditName maps
		/// to DisplayTextPattern, so edits go through its setter and raise a View change.
		/// </summary>
		protected override void FillEditNameDescriptions(IList<EditNameDescription> descriptions) {
			base.FillEditNameDescriptions(descriptions);
			descriptions.Add(new EditNameDescription(DevExpress.DashboardCommon.Localization.DashboardLocalizer.GetString(DevExpress.DashboardCommon.Localization.DashboardStringId.DateFilterDisplayTextPattern), new DateFilterDashboardItem[] { this }));
		}
		string IEditNameProvider.EditName {
			get { return DisplayTextPattern; }
			set { DisplayTextPattern = value; }
		}
		string IEditNameProvider.DisplayName {
			get { return DisplayTextPattern; }
		}
		#endregion
		#region IDashboardDataAnalysisClient
		/// <summary>
		/// The generated min and max measures are not held as data items, so their ids are accepted
		/// here explicitly.
		/// </summary>
		protected override bool IsDataItemValid(DataItem dataItem) {
			return base.IsDataItemValid(dataItem) || dataItem.UniqueId == MinMeasureId || dataItem.UniqueId == MaxMeasureId;
		}
		#region IFilterableDashboardItem
		protected internal override bool IsSortingEnabled(Dimension dimension) {
			return false;
		}
		protected internal override bool CanSpecifyTopNOptions(Dimension dimension) {
			return false;
		}
		#endregion
		#region IDashboardDataService
		protected override void ConfigureDashboardItemDataDescription(DashboardItemDataDescription description) {
			base.ConfigureDashboardItemDataDescription(description);
			description.AddMainDimension(Dimension);
			foreach(DateTimePeriod dateTimeGroup in DateTimePeriods){
				description.DateTimePeriods.Add(dateTimeGroup);
			}
			description.DefaultDateTimePeriodName = DefaultDateTimePeriodName;
		}
		/// <summary>
		/// Dimensions are visited as sparkline argument, then main, then additional; the first
		/// compatible one becomes Dimension while it is still null, and every other goes to hidden.
		/// With A incompatible and B, C compatible: A is hidden, B becomes Dimension, C is hidden.
		/// </summary>
		internal override void AssignDashboardItemDataDescriptionCore(DashboardItemDataDescription description) {
			base.AssignDashboardItemDataDescriptionCore(description);
			IEnumerable<Dimension> dimensions = new[] { description.SparklineArgument }.Concat(description.MainDimensions).Concat(description.AdditionalDimensions).NotNull();
			foreach(Dimension dimension in dimensions) {
				if(Dimension == null && ((IDataItemHolder)dateFilterArgumentHolder).IsCompatible(dimension, FieldInfoProvider, DataSourceName, DataMember))
					this.Dimension = dimension;
				else
					AddDescriptionDimensionsToHidden(dimension);
			}
			// Location, tooltip dimensions and all measures from the other item are kept as hidden
			// data items, and CreateDataQueryInternal includes HiddenMeasures in the slice.
			AddDescriptionDimensionsToHidden(description.Latitude);
			AddDescriptionDimensionsToHidden(description.Longitude);
			AddDescriptionDimensionsToHidden(description.TooltipDimensions.ToArray());
			AddDescriptionMeasuresToHidden(description.Measures.ToArray());
			AddDescriptionMeasuresToHidden(description.TooltipMeasures.ToArray());
			// Periods are added before the name is assigned so the DefaultDateTimePeriodName
			// setter can find the name, and each Add sets the period's Context.
			foreach(DateTimePeriod dateTimeGroup in description.DateTimePeriods) {
				dateTimePeriods.Add(dateTimeGroup);
			}
			DefaultDateTimePeriodName = description.DefaultDateTimePeriodName;
		}
		/// <summary>
		/// NotNull lets callers pass possibly null values such as Latitude, which arrive as a
		/// one-element array holding null, without adding nulls to the hidden collection.
		/// </summary>
		void AddDescriptionDimensionsToHidden(params Dimension[] dimensions) {
			foreach(Dimension dimension in dimensions.NotNull())
				HiddenDimensions.Add(dimension);
		}
		void AddDescriptionMeasuresToHidden(params Measure[] measures) {
			foreach(Measure measure in measures.NotNull())
				HiddenMeasures.Add(measure);
		}
		#endregion
		#endregion
	}
}
