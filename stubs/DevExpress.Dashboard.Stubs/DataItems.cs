// Stand-in for the dashboard model's data items (dimensions, measures, date-time periods) and the data description, query and metadata builders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DataAccess;

namespace DevExpress.DashboardCommon {
	public enum DateTimeGroupInterval { None, Year, Quarter, Month, DayMonthYear }
	public enum DateFilterType { Between, After, Before, Exact }
	public enum DateFilterArrangementMode { AutoHeight, Horizontal, Vertical }
	public enum DatePickerLocation { Far, Near, Hidden }
	public enum DashboardItemMasterFilterMode { None, Single, Multiple }

	[AttributeUsage(AttributeTargets.Class)]
	public class DashboardItemTypeAttribute : Attribute {
		public DashboardItemTypeAttribute(string typeName) { TypeName = typeName; }
		public string TypeName { get; }
	}
	public abstract class DataItem {
		protected DataItem(string uniqueId, string dataMember) {
			UniqueId = uniqueId;
			DataMember = dataMember;
		}
		public string UniqueId { get; set; }
		public string DataMember { get; set; }
		public virtual void SaveToXml(XElement element) {
			XmlHelper.Save(element, "UniqueName", UniqueId);
			XmlHelper.Save(element, "DataMember", DataMember);
		}
		public virtual void LoadFromXml(XElement element) {
			XmlHelper.Load<string>(element, "UniqueName", x => UniqueId = x);
			XmlHelper.Load<string>(element, "DataMember", x => DataMember = x);
		}
	}
	public class Dimension : DataItem {
		const DateTimeGroupInterval DefaultGroupInterval = DateTimeGroupInterval.Year;
		public Dimension() : this(null, null) { }
		public Dimension(string uniqueId, string dataMember) : base(uniqueId, dataMember) { }
		public DateTimeGroupInterval DateTimeGroupInterval { get; set; } = DefaultGroupInterval;
		public DateTimeGroupInterval ActualDateTimeGroupInterval { get { return DateTimeGroupInterval; } }
		public DateTimeFormatOptions DateTimeFormat { get; } = new DateTimeFormatOptions();
		/// <summary>
		/// Only the group interval is written beyond the base fields. The dashboard's own Dimension
		/// also saves its sorting, Top N and other settings.
		/// </summary>
		public override void SaveToXml(XElement element) {
			base.SaveToXml(element);
			XmlHelper.Save(element, "DateTimeGroupInterval", DateTimeGroupInterval, DefaultGroupInterval);
		}
		public override void LoadFromXml(XElement element) {
			base.LoadFromXml(element);
			XmlHelper.LoadEnum<DateTimeGroupInterval>(element, "DateTimeGroupInterval", x => DateTimeGroupInterval = x);
		}
	}
	public class Measure : DataItem {
		public Measure(string uniqueId, string dataMember, SummaryType summaryType) : base(uniqueId, dataMember) {
			SummaryType = summaryType;
		}
		public SummaryType SummaryType { get; set; }
	}
	public class DimensionDefinition {
		public DimensionDefinition(string dataMember, DateTimeGroupInterval groupInterval) {
			DataMember = dataMember;
			GroupInterval = groupInterval;
		}
		public string DataMember { get; }
		public DateTimeGroupInterval GroupInterval { get; }
	}
	public class MeasureDefinition {
		public MeasureDefinition(string dataMember, SummaryType summaryType) {
			DataMember = dataMember;
			SummaryType = summaryType;
		}
		public string DataMember { get; }
		public SummaryType SummaryType { get; }
	}
	public interface IDateTimePeriodContext {
		void OnChanged(object param);
	}
	// A named date range; open ends are null. Edits are reported to the owning item through Context.
	public class DateTimePeriod {
		string name;
		/// <summary>
		/// Here the period limits are plain nullable dates. In DevExpress Dashboard, a period's
		/// Start and End are limit objects that can be either fixed dates or offsets from the
		/// current date.
		/// </summary>
		DateTime? start, end;
		public DateTimePeriod() { }
		public DateTimePeriod(string name, DateTime? start, DateTime? end) {
			this.name = name;
			this.start = start;
			this.end = end;
		}
		public IDateTimePeriodContext Context { get; set; }
		public string Name { get { return name; } set { name = value; Context?.OnChanged(this); } }
		public DateTime? Start { get { return start; } set { start = value; Context?.OnChanged(this); } }
		public DateTime? End { get { return end; } set { end = value; Context?.OnChanged(this); } }
		public DateTimePeriodViewModel CreateViewModel() {
			return new DateTimePeriodViewModel { Name = Name, Start = Start, End = End };
		}
		internal XElement SaveToXml() {
			var element = new XElement("DateTimePeriod");
			XmlHelper.Save(element, "Name", name);
			XmlHelper.Save(element, "Start", start);
			XmlHelper.Save(element, "End", end);
			return element;
		}
		internal static DateTimePeriod FromXml(XElement element) {
			var period = new DateTimePeriod();
			XmlHelper.Load<string>(element, "Name", x => period.name = x);
			XmlHelper.Load<DateTime>(element, "Start", x => period.start = x);
			XmlHelper.Load<DateTime>(element, "End", x => period.end = x);
			return period;
		}
	}
	public class DateTimePeriodCollection : Collection<DateTimePeriod> {
		const string xmlDateTimePeriods = "DateTimePeriods";
		public event EventHandler<NotifyingCollectionChangedEventArgs<DateTimePeriod>> CollectionChanged;
		protected override void InsertItem(int index, DateTimePeriod item) {
			base.InsertItem(index, item);
			RaiseChanged(new[] { item }, new DateTimePeriod[0]);
		}
		protected override void SetItem(int index, DateTimePeriod item) {
			DateTimePeriod old = this[index];
			base.SetItem(index, item);
			RaiseChanged(new[] { item }, new[] { old });
		}
		protected override void RemoveItem(int index) {
			DateTimePeriod old = this[index];
			base.RemoveItem(index);
			RaiseChanged(new DateTimePeriod[0], new[] { old });
		}
		protected override void ClearItems() {
			DateTimePeriod[] old = this.ToArray();
			base.ClearItems();
			RaiseChanged(new DateTimePeriod[0], old);
		}
		void RaiseChanged(IList<DateTimePeriod> added, IList<DateTimePeriod> removed) {
			CollectionChanged?.Invoke(this, new NotifyingCollectionChangedEventArgs<DateTimePeriod>(added, removed));
		}
		public void SaveToXml(XElement element) {
			if(Count > 0)
				element.Add(new XElement(xmlDateTimePeriods, this.Select(p => p.SaveToXml())));
		}
		public void LoadFromXml(XElement element) {
			XElement periods = element.Element(xmlDateTimePeriods);
			if(periods == null)
				return;
			Clear();
			foreach(XElement child in periods.Elements())
				Add(DateTimePeriod.FromXml(child));
		}
	}
}
namespace DevExpress.DataAccess {
	public class NotifyingCollectionChangedEventArgs<T> : EventArgs {
		public NotifyingCollectionChangedEventArgs(IList<T> addedItems, IList<T> removedItems) {
			AddedItems = addedItems;
			RemovedItems = removedItems;
		}
		public IList<T> AddedItems { get; }
		public IList<T> RemovedItems { get; }
	}
}
namespace DevExpress.DashboardCommon.ViewModel {
	public class DateTimePeriodViewModel {
		public string Name { get; set; }
		public DateTime? Start { get; set; }
		public DateTime? End { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Native {
	public enum ItemKind { RangeFilterArgument }
	public enum AxisType { Single }
	public interface IDataFieldsProvider {
		Type GetFieldType(string dataSourceName, string dataMember, string fieldName);
	}
	public interface IDataItemHolder {
		bool IsCompatible(DataItem dataItem, IDataFieldsProvider fieldsProvider, string dataSourceName, string dataMember);
	}
	public interface IEditNameProvider {
		string DisplayName { get; }
		string EditName { get; set; }
	}
	public class EditNameDescription {
		public EditNameDescription(string name, IEditNameProvider[] providers) {
			Name = name;
			Providers = providers;
		}
		public string Name { get; }
		public IEditNameProvider[] Providers { get; }
	}
	public class DataDashboardItemDescription {
		public DataDashboardItemDescription(string name, string description, ItemKind kind, IDataItemHolder holder) {
			Name = name;
			Description = description;
			Kind = kind;
			Holder = holder;
		}
		public string Name { get; }
		public string Description { get; }
		public ItemKind Kind { get; }
		public IDataItemHolder Holder { get; }
	}
	public class DimensionAxis {
		public string Name { get; set; }
		public IEnumerable<Dimension> Dimensions { get; set; }
		public AxisType Type { get; set; }
	}
	public class DimensionGroupIntervalInfo {
		DimensionGroupIntervalInfo(bool isContinuous) { IsContinuous = isContinuous; }
		public static DimensionGroupIntervalInfo Default { get; } = new DimensionGroupIntervalInfo(false);
		public static DimensionGroupIntervalInfo Continuous { get; } = new DimensionGroupIntervalInfo(true);
		public bool IsContinuous { get; }
	}
	public class FilterableDashboardItemInteractivityOptions {
		bool ignoreMasterFilters;
		public FilterableDashboardItemInteractivityOptions(bool ignoreMasterFiltersDefault) {
			ignoreMasterFilters = ignoreMasterFiltersDefault;
		}
		public event EventHandler<ChangedEventArgs> Changed;
		public bool IgnoreMasterFilters {
			get { return ignoreMasterFilters; }
			set {
				if(value != ignoreMasterFilters) {
					ignoreMasterFilters = value;
					Changed?.Invoke(this, new ChangedEventArgs(ChangeReason.Interactivity, this, null));
				}
			}
		}
	}
	// What an item holds, in a form another item kind can take over when the item is converted.
	public class DashboardItemDataDescription {
		readonly List<Dimension> mainDimensions = new List<Dimension>();
		readonly List<Dimension> additionalDimensions = new List<Dimension>();
		public IEnumerable<Dimension> MainDimensions { get { return mainDimensions; } }
		public IEnumerable<Dimension> AdditionalDimensions { get { return additionalDimensions; } }
		public IList<Measure> Measures { get; } = new List<Measure>();
		public IList<Dimension> TooltipDimensions { get; } = new List<Dimension>();
		public IList<Measure> TooltipMeasures { get; } = new List<Measure>();
		public IList<DateTimePeriod> DateTimePeriods { get; } = new List<DateTimePeriod>();
		public string DefaultDateTimePeriodName { get; set; }
		public Dimension SparklineArgument { get; set; }
		public Dimension Latitude { get; set; }
		public Dimension Longitude { get; set; }
		public void AddMainDimension(Dimension dimension) {
			if(dimension != null)
				mainDimensions.Add(dimension);
		}
		public void AddAdditionalDimension(Dimension dimension) {
			if(dimension != null)
				additionalDimensions.Add(dimension);
		}
	}
}
namespace DevExpress.DashboardCommon.DataProcessing {
	// Records the slices and axes an item asks for; the data engine that would run the query is not part of this stand-in.
	public class SliceDataQueryBuilder {
		public class Slice {
			public Measure[] HiddenMeasures { get; set; }
			public Measure[] Measures { get; set; }
		}
		public List<Slice> Slices { get; } = new List<Slice>();
		public Dimension[] Axis1 { get; private set; }
		public Dimension[] Axis2 { get; private set; }
		public void AddSlice(IEnumerable<Measure> hiddenMeasures, IEnumerable<Measure> measures) {
			Slices.Add(new Slice { HiddenMeasures = hiddenMeasures.ToArray(), Measures = measures.ToArray() });
		}
		public void SetAxes(IEnumerable<Dimension> axis1, IEnumerable<Dimension> axis2) {
			Axis1 = axis1.ToArray();
			Axis2 = axis2.ToArray();
		}
	}
	public class MetadataBuilder {
		public Dictionary<string, Dimension[]> ColumnHierarchies { get; } = new Dictionary<string, Dimension[]>();
		public List<Measure> Measures { get; } = new List<Measure>();
		public void SetColumnHierarchyDimensions(string name, IEnumerable<Dimension> dimensions) {
			ColumnHierarchies[name] = dimensions.ToArray();
		}
		public void AddMeasure(Measure measure) {
			Measures.Add(measure);
		}
	}
}
