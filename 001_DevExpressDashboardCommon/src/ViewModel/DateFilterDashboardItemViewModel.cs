/*
 * Data-only view models that carry a dashboard item's identity and, for a date filter item, its
 * settings; apart from the base constructor copying two names, they hold values and run no logic.
 */
using System.Collections.Generic;

namespace DevExpress.DashboardCommon.ViewModel {
	public abstract class DashboardItemViewModel {
		protected DashboardItemViewModel(DashboardItem dashboardItem) {
			// Name gets the item's ComponentName, while the item's Name becomes Caption; a null
			// item throws NullReferenceException here.
			Name = dashboardItem.ComponentName;
			Caption = dashboardItem.Name;
		}
		public string Name { get; set; }
		public string Caption { get; set; }
	}
	public class DateFilterDashboardItemViewModel : DashboardItemViewModel {
		public DateFilterDashboardItemViewModel(DashboardItem dashboardItem) : base(dashboardItem) {
		}
		public DateFilterType FilterType { get; set; }
		public DateFilterArrangementMode ArrangementMode { get; set; }
		public DatePickerLocation DatePickerLocation { get; set; }
		public string DisplayTextPattern { get; set; }
		public List<DateTimePeriodViewModel> DateTimePeriods { get; set; }
		public int DefaultDateTimePeriodIndex { get; set; }
		public DateTimeGroupInterval GroupInterval { get; set; }
		public DateTimeFormatViewModel DateTimeFormat { get; set; }
		public bool HasDimension { get; set; }
		public string MinimumId { get; set; }
		public string MaximumId { get; set; }
	}
}
