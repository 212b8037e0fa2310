/*
 * Tests the date filter dashboard item and chart axis label formatting. The date filter tests run
 * its XML round trip, view model, Changed reasons, min/max data query and conversion to and from a
 * data description, with a fake field provider marking only OrderDate as a date. The axis label
 * tests route values through AxisLabelFormatter with a value or argument text provider and compare
 * the resulting strings. Label formatting depends on the culture, so each label test runs under
 * the invariant culture and restores the previous one afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Charts.Native;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.XtraCharts;
using Xunit;

namespace Syderex.Tests.Dashboard {
	public class DateFilterTests {
		/// <summary>
		/// Reports OrderDate as a nullable DateTime and any other field as string, which lets the
		/// conversion test pick the date dimension by type.
		/// </summary>
		class Fields : IDataFieldsProvider {
			public Type GetFieldType(string dataSourceName, string dataMember, string fieldName) {
				return fieldName == "OrderDate" ? typeof(DateTime?) : typeof(string);
			}
		}
		[Fact]
		public void DateFilterSurvivesXmlAndGivesItsViewModel() {
			var filter = new DateFilterDashboardItem { ComponentName = "dateFilter1", FilterType = DateFilterType.After, ArrangementMode = DateFilterArrangementMode.Horizontal,
				DatePickerLocation = DatePickerLocation.Near, DisplayTextPattern = "{0:d}", Dimension = new Dimension("OrderDate", "OrderDate") { DateTimeGroupInterval = DateTimeGroupInterval.DayMonthYear } };
			filter.DateTimePeriods.Add(new DateTimePeriod("Q1", new DateTime(2024, 1, 1), new DateTime(2024, 3, 31)));
			filter.DateTimePeriods.Add(new DateTimePeriod("Since April", new DateTime(2024, 4, 1), null));
			filter.DefaultDateTimePeriodName = "Since April";
			var xml = new XElement("Item");
			filter.SaveToXml(xml);
			var loaded = new DateFilterDashboardItem();
			loaded.LoadFromXml(xml);
			// The loaded filter produces the view model, so everything asserted below had to
			// survive the XML round trip.
			var viewModel = (DateFilterDashboardItemViewModel)loaded.CreateViewModel();
			Assert.Equal("dateFilter1", viewModel.Name);
			// The caption is not set in this test, so this is the filter's default caption.
			Assert.Equal("Date Filter", viewModel.Caption);
			Assert.Equal(DateFilterType.After, viewModel.FilterType);
			Assert.Equal(DateFilterArrangementMode.Horizontal, viewModel.ArrangementMode);
			Assert.Equal(DatePickerLocation.Near, viewModel.DatePickerLocation);
			Assert.Equal("{0:d}", viewModel.DisplayTextPattern);
			Assert.True(viewModel.HasDimension);
			Assert.Equal(DateTimeGroupInterval.DayMonthYear, viewModel.GroupInterval);
			Assert.Equal(new[] { "Q1", "Since April" }, viewModel.DateTimePeriods.Select(p => p.Name));
			Assert.Equal(new DateTime(2024, 3, 31), viewModel.DateTimePeriods[0].End);
			Assert.Null(viewModel.DateTimePeriods[1].End);
			// The default period is stored by name and the view model turns it into an index, 1
			// for "Since April".
			Assert.Equal(1, viewModel.DefaultDateTimePeriodIndex);
			Assert.Equal("DateFilterMin", viewModel.MinimumId);
			Assert.Equal("OrderDate", loaded.Dimension.DataMember);
		}
		[Fact]
		public void DefaultDateFilterWritesNothing() {
			var filter = new DateFilterDashboardItem();
			var xml = new XElement("Item");
			filter.SaveToXml(xml);
			// An untouched filter writes neither attributes nor child elements.
			Assert.False(xml.HasAttributes);
			Assert.False(xml.HasElements);
			var viewModel = (DateFilterDashboardItemViewModel)filter.CreateViewModel();
			Assert.False(viewModel.HasDimension);
			Assert.Equal(DateTimeGroupInterval.None, viewModel.GroupInterval);
			// With no default period the index is -1.
			Assert.Equal(-1, viewModel.DefaultDateTimePeriodIndex);
		}
		[Fact]
		public void DateFilterReportsChangesAndRefusesUnknownPeriods() {
			var filter = new DateFilterDashboardItem();
			var reasons = new List<ChangeReason>();
			filter.Changed += (sender, e) => reasons.Add(e.Reason);
			var period = new DateTimePeriod("Q1", new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));
			// The repeated FilterType assignment raises nothing, so the six expected reasons map
			// one to one onto the six changing steps: filter type, picker location, dimension, the
			// added period, the rename of that attached period and the default period name.
			filter.FilterType = DateFilterType.Exact;
			filter.FilterType = DateFilterType.Exact;
			filter.DatePickerLocation = DatePickerLocation.Hidden;
			filter.Dimension = new Dimension("OrderDate", "OrderDate");
			filter.DateTimePeriods.Add(period);
			period.Name = "First quarter";
			filter.DefaultDateTimePeriodName = "First quarter";
			Assert.Equal(new[] { ChangeReason.Interactivity, ChangeReason.View, ChangeReason.ClientData, ChangeReason.ClientData, ChangeReason.ClientData, ChangeReason.Interactivity }, reasons.ToArray());
			// A default period name must match a period already in the collection.
			Assert.Throws<ArgumentException>(() => filter.DefaultDateTimePeriodName = "Q2");
			filter.DateTimePeriods.Remove(period);
			period.Name = "Detached";
			// Removing the period, renaming it once detached and the refused assignment together
			// add only one reason.
			Assert.Equal(7, reasons.Count);
			// Loading from XML changes FilterType and Dimension without raising Changed.
			filter.LoadFromXml(new XElement("Item", new XAttribute("FilterType", "Before"), new XElement("Dimension", new XAttribute("DataMember", "ShipDate"))));
			Assert.Equal(7, reasons.Count);
			Assert.Equal(DateFilterType.Before, filter.FilterType);
			Assert.Equal("ShipDate", filter.Dimension.DataMember);
		}
		[Fact]
		public void DateFilterQueriesMinAndMaxOfItsDimension() {
			var filter = new DateFilterDashboardItem();
			// Without a dimension there is nothing to query: no slices and no column hierarchies.
			Assert.Empty(filter.CreateDataQuery().Slices);
			Assert.Empty(filter.GetMetadata().ColumnHierarchies);
			var hidden = new Measure("Sales", "Sales", SummaryType.Sum);
			filter.HiddenMeasures.Add(hidden);
			filter.Dimension = new Dimension("OrderDate", "OrderDate");
			var slice = filter.CreateDataQuery().Slices.Single();
			Assert.Same(hidden, slice.HiddenMeasures.Single());
			// The slice holds two measures over the dimension's data member, Min and Max, with
			// fixed ids that the view model exposes as MinimumId.
			Assert.Equal(new[] { "DateFilterMin Min OrderDate", "DateFilterMax Max OrderDate" }, slice.Measures.Select(m => m.UniqueId + " " + m.SummaryType + " " + m.DataMember));
			var metadata = filter.GetMetadata();
			Assert.Same(filter.Dimension, metadata.ColumnHierarchies["Default"].Single());
			// Metadata lists the hidden measures first, then the min and max measures.
			Assert.Equal(new[] { "Sales", "DateFilterMin", "DateFilterMax" }, metadata.Measures.Select(m => m.UniqueId));
		}
		[Fact]
		public void ConvertingTakesADateDimensionAndHidesTheRest() {
			Dimension region = new Dimension("Region", "Region"), orderDate = new Dimension("OrderDate", "OrderDate");
			var sales = new Measure("Sales", "Sales", SummaryType.Sum);
			var description = new DashboardItemDataDescription { DefaultDateTimePeriodName = "All" };
			description.AddMainDimension(region);
			description.AddMainDimension(orderDate);
			description.Measures.Add(sales);
			description.DateTimePeriods.Add(new DateTimePeriod("All", null, null));
			var filter = new DateFilterDashboardItem { FieldInfoProvider = new Fields() };
			// The date dimension becomes the filter dimension; the other dimension and the measure
			// are kept as hidden items, so converting back puts them in AdditionalDimensions and
			// no data is lost.
			filter.AssignDashboardItemDataDescription(description);
			Assert.Same(orderDate, filter.Dimension);
			Assert.Same(region, filter.HiddenDimensions.Single());
			Assert.Same(sales, filter.HiddenMeasures.Single());
			Assert.Equal("All", filter.DefaultDateTimePeriodName);
			DashboardItemDataDescription back = filter.CreateDashboardItemDataDescription();
			Assert.Same(orderDate, back.MainDimensions.Single());
			Assert.Same(region, back.AdditionalDimensions.Single());
			Assert.Equal("All", back.DateTimePeriods.Single().Name);
		}
	}

	public class AxisLabelTests {
		/// <summary>
		/// Formats one value for the given axis through the formatter's interface.
		/// </summary>
		static string Label(AxisLabelDisplayTextProviderBase provider, object axis, object value) {
			return ((IAxisLabelFormatterCore)new AxisLabelFormatter(axis, provider)).GetAxisLabelText(value);
		}
		/// <summary>
		/// The finally block restores the caller's culture even when an assertion inside fails.
		/// </summary>
		static void WithInvariantCulture(Action action) {
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			try {
				action();
			}
			finally {
				CultureInfo.CurrentCulture = culture;
			}
		}
		[Fact]
		public void ValueAxisLabelsFollowTheRangeTheAxisKindAndItsFormat() {
			WithInvariantCulture(() => {
				var chart = new ChartControl();
				AxisBase y = new AxisYBase("Y"), percent = new AxisYBase("Percent"), x = new AxisBase("X");
				var data = new ChartViewerDataControllerBase(ChartArgumentType.Numeric, new object[0]);
				var viewer = new DashboardChartControlViewer(chart, data, new ChartDashboardItemViewModel());
				viewer.PercentAxes.Add(percent);
				var provider = new ValueAxisLabelDisplayTextProvider(viewer);
				// On a 0 to 2.5 million range a Y axis value is scaled to millions with one
				// decimal, so 1,250,000 shows as "1.3M"; the plain X axis of this chart keeps the
				// full number with group separators.
				chart.SetAxisRange(y, 0, 2500000);
				chart.SetAxisRange(x, 0, 2500000);
				Assert.Equal("1.3M", Label(provider, y, 1250000));
				Assert.Equal("1,250,000", Label(provider, x, 1250000));
				// With a small range no unit is added, and a value on an axis listed in
				// PercentAxes is shown as a percent.
				chart.SetAxisRange(y, 0, 5);
				Assert.Equal("2.5", Label(provider, y, 2.5));
				Assert.Equal("25 %", Label(provider, percent, 0.25));
				var model = new ChartDashboardItemViewModel();
				// An explicit format for the axis overrides the automatic scale once Update hands
				// the model to the viewer: thousands with one decimal gives "1,250.0K".
				model.AxisFormats[y] = new ValueFormatViewModel(new NumericFormatViewModel { Unit = DataItemNumericUnit.Thousands, Precision = 1 });
				viewer.Update(model, data);
				Assert.Equal("1,250.0K", Label(provider, y, 1250000));
				var scatterChart = new ChartControl();
				// The scatter viewer treats its X axis as a value axis, so it is auto-scaled like
				// Y.
				var scatter = new ValueAxisLabelDisplayTextProvider(new DashboardScatterChartControlViewer(scatterChart, data, new ChartDashboardItemViewModel()));
				scatterChart.SetAxisRange(x, 0, 2500000);
				Assert.Equal("1.3M", Label(scatter, x, 1250000));
			});
		}
		[Fact]
		public void ArgumentAxisLabelsUseTheDateFormatOrAnAutoScale() {
			WithInvariantCulture(() => {
				AxisBase axis = new AxisBase("X"), other = new AxisBase("Other");
				var dates = new ChartViewerDataControllerBase(ChartArgumentType.DateTime, new object[] { new DateTime(2024, 1, 15), new DateTime(2024, 2, 15) });
				var model = new ChartDashboardItemViewModel { Argument = new ChartArgumentViewModel { AxisXDateTimeFormatSupported = true } };
				model.AxisFormats[axis] = new ValueFormatViewModel(new DateTimeFormatViewModel(new DateTimeFormatOptions { FormatString = "yyyy-MM" }));
				var provider = new ArgumentAxisLabelDisplayTextProvider(new DashboardChartControlViewer(new ChartControl(), dates, model));
				// For DateTime arguments the label value is an index into the argument list, so 1
				// picks the second argument; an axis with its own format uses it, any other axis
				// the culture's short date.
				Assert.Equal("2024-02", Label(provider, axis, 1));
				Assert.Equal("02/15/2024", Label(provider, other, 1));
				var numbers = new ChartViewerDataControllerBase(ChartArgumentType.Numeric, new object[] { 1000, 250000 });
				var autoScale = new ArgumentAxisLabelDisplayTextProvider(new DashboardChartControlViewer(new ChartControl(), numbers,
					new ChartDashboardItemViewModel { Argument = new ChartArgumentViewModel { AxisXNumericFormatSupported = true } }));
				// With numeric formatting supported, the arguments' range up to 250,000 scales
				// 125,000 to "125K"; without it the raw number is shown.
				Assert.Equal("125K", Label(autoScale, axis, 125000));
				var plain = new ArgumentAxisLabelDisplayTextProvider(new DashboardChartControlViewer(new ChartControl(), numbers, new ChartDashboardItemViewModel()));
				Assert.Equal("125000", Label(plain, axis, 125000));
			});
		}
	}
}
