/*
 * Runs pieces of a dashboard library one after another on small made-up sales data and writes each
 * result to the console. Main fixes the current culture to the invariant one before any step, so
 * numbers and dates print the same on every machine. The steps share no state: each builds its own
 * objects, usually saves them to XML and reads them back, then prints what the restored or
 * computed objects report. The nested classes are small implementations of the library's
 * interfaces. They give the card, image, spreadsheet and data-flow steps fixed text metrics, an
 * image sink, spreadsheet rows and a numeric column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess.Excel;
using DevExpress.DataAccess.Json;
using DevExpress.DataProcessing.InMemoryDataProcessor;
using DevExpress.PivotGrid.CriteriaVisitors;
using DevExpress.SpreadsheetSource;
using DevExpress.XtraCharts;

namespace DashboardExample {
	// Runs the jobs of the dashboard core on sales figures it makes up, printing what each one gives.
	static class Program {
		/// <summary>
		/// The steps are independent, so their order only sets the order of the console sections.
		/// </summary>
		static void Main() {
			// Set before every step because later formatting depends on the current culture, such
			// as the card values' N0 format and the {1:d} dates.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Calculations();
			WindowFunctions();
			Cards();
			DateFilter();
			Readers();
			Formatting();
			DataSources();
		}
		/// <summary>
		/// Round-trips one calculation of each kind through XML. The saved element is wrapped in a
		/// new Calculation parent before CreateFromXml. The restored calculation is then asked for
		/// its window criteria over the Sales field and for its name built from Sales.
		/// </summary>
		static void Calculations() {
			Console.WriteLine("== Measure calculations and window definitions");
			// Four of the five get a non-default setting (descending rank, StdDev, percentage
			// difference, 3 back and 1 forward), so the printed XML shows whether each setting
			// came back; PercentOfTotalCalculation keeps its defaults.
			var calculations = new MeasureCalculation[] { new RankCalculation { RankOrder = RankOrder.Descending }, new RunningTotalCalculation { SummaryType = SummaryType.StdDev },
				new PercentOfTotalCalculation(), new DifferenceCalculation { DifferenceType = DifferenceType.Percentage }, new MovingCalculation { PreviousValuesCount = 3, NextValuesCount = 1 } };
			foreach(MeasureCalculation calculation in calculations) {
				XElement saved = calculation.SaveToXml();
				IWindowCalculation loaded = MeasureCalculation.CreateFromXml(new XElement("Calculation", saved));
				// {0,-60} pads the saved XML to 60 characters, so the criteria and names line up
				// in one column.
				Console.WriteLine("{0,-60} {1} | {2}", saved, loaded.GetWindowCriteria(new OperandProperty("Sales")), loaded.ConstructName("Sales"));
			}
			// The pie window definition takes the same path: save, wrap in a Window parent, load
			// through the base factory, cast back and print DefinitionMode to check that Arguments
			// survived.
			XElement pie = new PieWindowDefinition { DefinitionMode = PieWindowDefinitionMode.Arguments }.SaveToXml();
			Console.WriteLine("{0} -> {1}", pie, ((PieWindowDefinition)MeasureCalculationWindowDefinition.CreateFromXml(new XElement("Window", pie))).DefinitionMode);
		}
		static void WindowFunctions() {
			Console.WriteLine("== Window functions");
			var functions = new DashboardWindowFunctionBase[] { new DashboardWindowDefinitionFunction(), new DashboardWindowSumFunction(), new DashboardWindowRunningCountFunction(), new DashboardWindowCompetitionRankFunction() };
			// Prints each function's operand count range, its result type for a decimal operand,
			// and the description it shows when browsed.
			foreach(var function in functions)
				Console.WriteLine("{0}: {1}..{2} operands, {3} of decimal; {4}", function.Name, function.MinOperandCount, function.MaxOperandCount, function.ResultType(typeof(decimal)).Name, ((ICustomFunctionOperatorBrowsable)function).Description);
			// Parses to a FunctionOperator with Sum, partitionBy and orderBy operands; it is
			// checked by functions[0], the definition function.
			var window = (FunctionOperator)CriteriaOperator.Parse("w(Sum([Sales]), partitionBy([Region]), orderBy([Month]))");
			var rank = (FunctionOperator)CriteriaOperator.Parse("RankDense(Sum([Sales]), 'upward')");
			Console.WriteLine("{0}: valid {1}", window, ((ICustomFunctionCustomValidatable)functions[0]).Validate(window).IsValid);
			// For the dense rank call with the 'upward' operand, only the validation message is
			// printed.
			Console.WriteLine("{0}: {1}", rank, ((ICustomFunctionCustomValidatable)new DashboardWindowDenseRankFunction()).Validate(rank).Message);
		}
		/// <summary>
		/// Fixed metrics, so card layout needs no real font. Width is 0.6 of the font size per
		/// character and height is 1.5 of it, both in integer arithmetic, and the last value is
		/// fontSize / 3. For "Sales" at size 12: width 5*12*6/10 = 36, height 12*3/2 = 18, last
		/// value 4.
		/// </summary>
		class Measurer : ICardStringMeasurer {
			public ElementSize MeasureString(string text, int fontSize) {
				return new ElementSize(new Size(text.Length * fontSize * 6 / 10, fontSize * 3 / 2), fontSize / 3);
			}
		}
		/// <summary>
		/// Saves a stretched template and reads the lightweight layout's rows. It then binds one
		/// card definition to three regions' data, lays it out, draws it through a callback,
		/// hit-tests it, and finally runs a standalone arranger and a bound image view.
		/// </summary>
		static void Cards() {
			Console.WriteLine("== Cards");
			var template = new CardStretchedLayoutTemplate();
			template.SubValue.Visible = false;
			var xml = new XElement("Template");
			template.SaveToXml(xml);
			var layoutTemplate = new CardLightweightLayoutTemplate();
			layoutTemplate.DeltaIndicator.Visible = true;
			// Prints how many child elements the stretched template wrote with its sub-value
			// hidden, and how many rows the lightweight layout has.
			Console.WriteLine("Stretched saved as {0} child elements; Lightweight layout has {1} rows", xml.Elements().Count(), layoutTemplate.GetLayout().Rows.Count);
			var data = new MultiDimensionalData();
			// SeriesDimensionId must match the axis name used in AddAxisPoint below ("Region"), so
			// that each region becomes one card.
			var viewModel = new CardDashboardItemViewModel { HasSeriesDimensions = true, SeriesDimensionId = "Region" };
			viewModel.ContentDescription.ArrangementMode = ContentArrangementMode.FlowHorizontal;
			// One card definition whose value is the Sales measure and whose target is Plan. Both
			// ids must match the measure names passed to SetValue.
			viewModel.Cards.Add(new CardViewModel { ID = "Sales", TargetID = "Plan", Title = "Sales", ValueFormat = "N0", Layout = new CardLayoutViewModel { MinWidth = 100, Layout = layoutTemplate.GetLayout() } });
			// Three cases for the target: North is above plan (1200 vs 1000), South below it (800
			// vs 950) and East exactly on it (640 vs 640).
			foreach(var region in new[] { new { Name = "North", Sales = 1200, Plan = 1000 }, new { Name = "South", Sales = 800, Plan = 950 }, new { Name = "East", Sales = 640, Plan = 640 } }) {
				AxisPoint point = data.AddAxisPoint("Region", region.Name);
				data.SetValue(point, "Sales", region.Sales);
				data.SetValue(point, "Plan", region.Plan);
			}
			var control = new CardDashboardItemViewControl(new Measurer());
			// Adds a "$" only when the raw value is an int, which is what SetValue received for
			// both measures.
			control.CustomDisplayText += (sender, e) => { if(e.Value is int) e.DisplayText = "$" + e.DisplayText; };
			control.Update(viewModel, data);
			control.UpdateVisualState(new CardStyleProperties());
			// The card area is measured against a 400x200 viewport, and the result becomes the
			// drawing rectangle below.
			Size size = control.GetVirtualSize(new Size(400, 200), 17);
			Console.WriteLine("Virtual size {0}", size);
			// Called once for each drawn card with its bounds and parts; a part with no text is
			// shown by its indicator type instead.
			control.Draw(new Rectangle(Point.Empty, size), null, null, (bounds, parts, selected, highlighted) =>
				Console.WriteLine("  card at {0}: {1}", bounds, string.Join(" | ", parts.Select(p => p.Text ?? p.IndicatorType.ToString()))));
			// Prints the selection values of the card at (30,30) and, through ?., the tooltip text
			// at (60,80) or nothing if there is no tooltip there.
			Console.WriteLine("Hit at (30,30): {0}; tooltip: {1}", string.Join(",", control.GetHitItem(new Point(30, 30)).SelectionValues.Cast<object>()), control.GetToolTipInfo(new Point(60, 80))?.Text);
			var arranger = new CardContentArranger();
			// Ten cards of 100x60 in horizontal flow; the printout shows the virtual size in a
			// 500x300 area, card 0's bounds and which card index lies under (300,150).
			arranger.Update(new Size(100, 60), 10, ContentArrangementMode.FlowHorizontal, 0);
			Console.WriteLine("10 cards of 100x60 in 500x300: {0}, card 0 at {1}, card under (300,150): {2}", arranger.GetVirtualSize(new Size(500, 300), 17), arranger.CalcCardBounds(0), arranger.GetHitCardIndex(new Point(300, 150)));
			var imageView = new BoundImageDashboardItemViewControl(new ImageSink());
			var pictures = new MultiDimensionalData();
			pictures.AddAxisPoint("Photo", "north.png");
			// The single Photo value fills the {0} of UriPattern in Uri binding mode, and
			// ImageSink prints what arrives.
			imageView.Update(pictures, new BoundImageDashboardItemViewModel { ImageDimensionId = "Photo", DataBindingMode = ImageBindingMode.Uri, UriPattern = "http://127.0.0.1/images/{0}" }, null);
		}
		/// <summary>
		/// Only UpdateImage reports anything; the size mode and alignment calls are accepted and
		/// ignored.
		/// </summary>
		class ImageSink : IBoundDashboardImage {
			public void UpdateImage(byte[] imageData, string uri, bool isDefaultImage, DevExpress.DashboardCommon.Printing.IExportUriResolver uriResolver) {
				// imageData may be null and is then counted as 0 bytes.
				Console.WriteLine("Bound image: uri {0}, {1} bytes, default {2}", uri, imageData?.Length ?? 0, isDefaultImage);
			}
			public void SetSizeMode(ImageSizeMode sizeMode) { }
			public void SetAlignment(ImageHorizontalAlignment horizontalAlignment, ImageVerticalAlignment verticalAlignment) { }
		}
		/// <summary>
		/// Builds a date filter with one named period, saves it, loads it into an empty item, and
		/// prints the view model and data query made from the loaded copy.
		/// </summary>
		static void DateFilter() {
			Console.WriteLine("== Date filter");
			var filter = new DateFilterDashboardItem { ComponentName = "dateFilter1", FilterType = DateFilterType.After, Dimension = new Dimension("OrderDate", "OrderDate") };
			filter.DateTimePeriods.Add(new DateTimePeriod("Year 2024", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
			// The default period is chosen by name; the loaded view model reports it as an index
			// into the periods, printed below.
			filter.DefaultDateTimePeriodName = "Year 2024";
			var xml = new XElement("DateFilter");
			filter.SaveToXml(xml);
			var loaded = new DateFilterDashboardItem();
			loaded.LoadFromXml(xml);
			var viewModel = (DateFilterDashboardItemViewModel)loaded.CreateViewModel();
			Console.WriteLine(xml);
			// Reads only the first slice of the query and prints each measure as
			// id=summary(member).
			Console.WriteLine("Loaded: {0}, {1}, period index {2}; query measures {3}", viewModel.FilterType, loaded.Dimension.DataMember, viewModel.DefaultDateTimePeriodIndex,
				string.Join(", ", loaded.CreateDataQuery().Slices[0].Measures.Select(m => m.UniqueId + "=" + m.SummaryType + "(" + m.DataMember + ")")));
		}
		/// <summary>
		/// Replays fixed rows as spreadsheet data. index starts at -1, so the first Read moves to
		/// row 0, and Read returns false once index reaches the row count. The other members read
		/// the current row, so they are valid only after a Read that returned true.
		/// </summary>
		class SheetReader : ISpreadsheetDataReader {
			readonly object[][] rows;
			int index = -1;
			public SheetReader(params object[][] rows) { this.rows = rows; }
			public bool Read() { return ++index < rows.Length; }
			public bool IsNull(int column) { return rows[index][column] == null; }
			/// <summary>
			/// A null cell becomes an empty string, because Convert.ToString returns string.Empty
			/// for null.
			/// </summary>
			public object GetDisplayText(int column, CultureInfo culture) { return Convert.ToString(rows[index][column], culture); }
			/// <summary>
			/// Unboxes directly, so the cell must hold a DateTime.
			/// </summary>
			public DateTime GetDateTime(int column) { return (DateTime)rows[index][column]; }
		}
		/// <summary>
		/// One int column named Amount backed by nullable ints; the data comes from
		/// CreateMaterializedFlow.
		/// </summary>
		class NumberColumn : IDataFlowStorageColumn {
			readonly int?[] values;
			public NumberColumn(params int?[] values) { this.values = values; }
			public string Name { get { return "Amount"; } }
			public Type Type { get { return typeof(int); } }
			public bool IsSupportSurrogates { get { return false; } }
			/// <summary>
			/// The cast through object lets the int flow be returned for a generic T, and it
			/// succeeds when T is int.
			/// </summary>
			public IDataFlow<T> CreateMaterializedFlow<T>() { return (IDataFlow<T>)(object)new Flow(values); }
			public IDataMaterializer<T> CreateMaterializer<T>() { return null; }
			public IDataFlow<int> CreateSubstitutesFlow<T>() { return null; }
			/// <summary>
			/// Walks the values from position; Skip only moves position forward.
			/// </summary>
			class Flow : IDataFlow<int> {
				readonly int?[] values;
				int position;
				public Flow(int?[] values) { this.values = values; }
				public bool IsEOF { get { return position >= values.Length; } }
				public void Skip(int count) { position += count; }
				public void Next(IDataVector<int> result) {
					// Fills as many slots as the vector has or as values remain, whichever is
					// fewer. A 4-slot vector over the 4 values gets all of them in one call; a
					// 3-slot vector would get 3 and leave 1 for the next call.
					result.Count = Math.Min(result.Data.Length, values.Length - position);
					for(int i = 0; i < result.Count; i++, position++) {
						// A null is marked DBNull in SpecialData and stored as 0 in Data, so
						// readers must check SpecialData before using Data.
						result.SpecialData[i] = values[position].HasValue ? SpecialDataValue.None : SpecialDataValue.DBNull;
						result.Data[i] = values[position] ?? 0;
					}
				}
			}
		}
		static void Readers() {
			Console.WriteLine("== Readers and data flow");
			var table = new DataTable();
			table.Columns.Add("Region", typeof(string));
			table.Columns.Add("Sales", typeof(int));
			table.Rows.Add("North", 1200);
			table.Rows.Add("South", 800);
			table.Rows.Add("East", 640);
			// The column description types Sales as decimal although the table holds int, so the
			// printed type is the description's. Under the [Sales] > 700 filter only East's 640
			// fails.
			var reader = new TypedDataReaderIDataReaderWrapper(table.CreateDataReader(), new[] { new DevExpress.DataAccess.Native.ColumnDescription { Name = "Region", Type = typeof(string) }, new DevExpress.DataAccess.Native.ColumnDescription { Name = "Sales", Type = typeof(decimal) } }, CriteriaOperator.Parse("[Sales] > 700"), -1);
			while(reader.Read())
				Console.WriteLine("  {0}: {1} ({2})", reader.GetValue(0), reader.GetValue(1), reader.Columns[1].Type.Name);
			// Two spreadsheet rows: the text "1.5" with a date, and a null rate with a date. The
			// field infos ask for double and DateTime, parsed with the invariant culture.
			var sheet = new TypedDataReaderSpreadsheetDataReaderWrapper(new SheetReader(new object[] { "1.5", new DateTime(2024, 3, 1) }, new object[] { null, new DateTime(2024, 4, 1) }),
				new[] { new FieldInfo { Name = "Rate", Type = typeof(double) }, new FieldInfo { Name = "Day", Type = typeof(DateTime) } }, CultureInfo.InvariantCulture, null, -1);
			while(sheet.Read())
				Console.WriteLine("  sheet: {0} {1:d}", sheet.GetValue(0) ?? "(empty)", sheet.GetValue(1));
			// A computed Ratio column over Amount applies 10 / x in integer division, widened to
			// double by the Func's return type. 1 gives 10 and 2 gives 5; the 0 and the null are
			// the edge cases the printout shows.
			IDataFlowStorageColumn column = new DataFlowStorageComplexColumn(new NumberColumn(1, 2, 0, null), "Ratio", new Func<int, double>(x => 10 / x));
			// Four slots match the four values, so one Next call is enough when the flow fills up
			// to the vector's length.
			var vector = new DataVector<double>(4);
			column.CreateMaterializedFlow<double>().Next(vector);
			// Each slot prints its value, or DBNull when SpecialData holds anything but None.
			Console.WriteLine("  10/x over 1,2,0,null: {0}", string.Join(", ", Enumerable.Range(0, vector.Count).Select(i => vector.SpecialData[i] == SpecialDataValue.None ? vector.Data[i].ToString() : "DBNull")));
		}
		/// <summary>
		/// Builds a chart viewer over numeric arguments from 1000 to 250000. It then asks a
		/// value-axis and an argument-axis label formatter for label text, and finally makes a
		/// colour-scheme key and a lookup.
		/// </summary>
		static void Formatting() {
			Console.WriteLine("== Axis labels, colour keys, lookup");
			var chart = new ChartControl();
			var axis = new AxisYBase("Sales");
			var viewer = new DashboardChartControlViewer(chart, new ChartViewerDataControllerBase(ChartArgumentType.Numeric, new object[] { 1000, 250000 }), new ChartDashboardItemViewModel { Argument = new ChartArgumentViewModel { AxisXNumericFormatSupported = true } });
			var values = new AxisLabelFormatter(axis, new ValueAxisLabelDisplayTextProvider(viewer));
			// The argument formatter is built with a null axis; its text provider still comes from
			// the same viewer.
			var arguments = new AxisLabelFormatter(null, new ArgumentAxisLabelDisplayTextProvider(viewer));
			// The value axis gets the range 0 to 2500000 before any label text is requested.
			chart.SetAxisRange(axis, 0, 2500000);
			Console.WriteLine("Value axis 1250000 -> {0}; argument axis 125000 -> {1}", ((DevExpress.Charts.Native.IAxisLabelFormatterCore)values).GetAxisLabelText(1250000), ((DevExpress.Charts.Native.IAxisLabelFormatterCore)arguments).GetAxisLabelText(125000));
			var key = new ColorSchemeMeasureKey(new MeasureDefinition("Sales", SummaryType.Sum));
			// The dictionary has int keys, is given typeof(double), and is queried below with the
			// double 2.0.
			var lookup = new ConvertibleDictionary<int, string>(new Dictionary<int, string> { { 1, "one" }, { 2, "two" } }, typeof(double));
			Console.WriteLine("Colour key of {0} measure(s); lookup 2.0 -> {1}", key.MeasureDefinitions.Count, lookup.GetValue(2.0));
		}
		static void DataSources() {
			Console.WriteLine("== Data sources");
			// A client-mode SQL source with one query that takes an @region parameter.
			var source = new DashboardSqlDataSource { ComponentName = "sales", ConnectionName = "SalesDb", DataProcessingMode = DataProcessingMode.Client };
			source.Queries.Add(new DevExpress.DataAccess.Sql.SqlQuery("Orders", "SELECT * FROM Orders WHERE Region = @region"));
			// The two lambdas build controllers over the same source this serializer writes; the
			// copy below gets its own pair over itself.
			var serializer = new DashboardSqlDataSourceSerializer(source, () => new DataSourceComponentNameController(source), () => new CalculatedFieldsController(source));
			XElement xml = serializer.SaveToXml(null);
			var copy = new DashboardSqlDataSource();
			// Loads the saved XML into an empty source, so the printout shows which name, mode and
			// query text came through.
			new DashboardSqlDataSourceSerializer(copy, () => new DataSourceComponentNameController(copy), () => new CalculatedFieldsController(copy)).LoadFromXml(xml, null);
			Console.WriteLine("{0}\nLoaded: {1}, {2}, {3}", xml, copy.ComponentName, copy.DataProcessingMode, copy.Queries[0].Sql);
			// The parameters take the connection string and its name from an ORM data source set
			// to the in-memory provider.
			var xpo = new XpoDataSourceConnectionParameters(new DashboardXpoDataSource { ConnectionString = "XpoProvider=InMemoryDataStore", ConnectionStringName = "Local" });
			var json = new JsonSourceConnectionParameters();
			// Assign copies a JSON source that has credentials into an empty parameter object;
			// HasSensitiveInfo is printed for the copy.
			json.Assign(new JsonSourceConnectionParameters { JsonSource = new UriJsonSource(new Uri("http://127.0.0.1/sales.json")) { Credentials = new System.Net.NetworkCredential("user", "secret") } });
			Console.WriteLine("ORM: {0} ({1}); JSON has sensitive info: {2}", xpo.ConnectionString, xpo.ConnectionStringName, json.HasSensitiveInfo);
		}
	}
}
