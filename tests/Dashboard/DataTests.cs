/*
 * Checks the data layer beneath dashboards: typed reader wrappers over ADO.NET and spreadsheet
 * readers, a computed storage column, the SQL data source XML round trip, connection parameter
 * copying, and colour scheme keys with their lookup dictionary. Two in-memory fakes stand in for a
 * spreadsheet reader and an integer storage column so each wrapper sees exactly the rows and nulls
 * a test defines. ReadAll drains any typed wrapper into object arrays, so rows can be compared
 * with a single assertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess.Excel;
using DevExpress.DataAccess.Json;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Sql;
using DevExpress.DataProcessing.InMemoryDataProcessor;
using DevExpress.SpreadsheetSource;
using Xunit;

namespace Syderex.Tests.Dashboard {
	public class DataTests {
		/// <summary>
		/// A spreadsheet reader over fixed rows; index starts at -1 so the first Read moves to row
		/// 0, and GetDisplayText hands back the raw cell, which leaves any parsing to the wrapper.
		/// </summary>
		class SheetReader : ISpreadsheetDataReader {
			readonly object[][] rows;
			int index = -1;
			public SheetReader(params object[][] rows) { this.rows = rows; }
			public bool Read() { return ++index < rows.Length; }
			public bool IsNull(int column) { return rows[index][column] == null; }
			public object GetDisplayText(int column, CultureInfo culture) { return rows[index][column]; }
			public DateTime GetDateTime(int column) { return (DateTime)rows[index][column]; }
		}
		/// <summary>
		/// An integer column named "Amount" that is also its own data flow: CreateMaterializedFlow
		/// returns this object cast to the requested flow type.
		/// </summary>
		class NumberColumn : IDataFlowStorageColumn, IDataFlow<int> {
			readonly int?[] values;
			int position;
			public NumberColumn(params int?[] values) { this.values = values; }
			public string Name { get { return "Amount"; } }
			public Type Type { get { return typeof(int); } }
			public bool IsSupportSurrogates { get { return false; } }
			public IDataFlow<T> CreateMaterializedFlow<T>() { return (IDataFlow<T>)(object)this; }
			public IDataMaterializer<T> CreateMaterializer<T>() { return null; }
			public IDataFlow<int> CreateSubstitutesFlow<T>() { return null; }
			public bool IsEOF { get { return position >= values.Length; } }
			public void Skip(int count) { position += count; }
			/// <summary>
			/// Fills up to the vector's capacity from the current position; a null source value
			/// becomes 0 in Data with DBNull in SpecialData, and position advances so the next call
			/// resumes where this one stopped.
			/// </summary>
			public void Next(IDataVector<int> result) {
				result.Count = Math.Min(result.Data.Length, values.Length - position);
				for(int i = 0; i < result.Count; i++, position++) {
					result.SpecialData[i] = values[position].HasValue ? SpecialDataValue.None : SpecialDataValue.DBNull;
					result.Data[i] = values[position] ?? 0;
				}
			}
		}
		static List<object[]> ReadAll(TypedDataReaderWrapperBase reader) {
			var rows = new List<object[]>();
			while(reader.Read())
				rows.Add(Enumerable.Range(0, reader.Columns.Length).Select(reader.GetValue).ToArray());
			return rows;
		}

		[Fact]
		public void DataReaderColumnsAreTypedRenamedAndFiltered() {
			var table = new DataTable();
			table.Columns.Add("A", typeof(string));
			table.Columns.Add("B", typeof(int));
			table.Columns.Add("C", typeof(int));
			table.Rows.Add("North", 1, 10);
			table.Rows.Add("South", 2, 20);
			table.Rows.Add(null, 3, 30);
			// Both names "X" and an unnamed third column: the wrapper keeps the first "X" and
			// names the other two by position, as the Columns assertion shows.
			var schema = new[] { new ColumnDescription { Name = "X", Type = typeof(string) }, new ColumnDescription { Name = "X", Type = typeof(decimal) }, new ColumnDescription { Type = typeof(Guid) } };
			// The filter refers to the generated name Column1; the trailing 1 leaves a single row
			// although both South and the null-named row pass the filter.
			var reader = new TypedDataReaderIDataReaderWrapper(table.CreateDataReader(), schema, CriteriaOperator.Parse("[Column1] > 1"), 1);
			Assert.Equal(new[] { "X", "Column1", "Column2" }, reader.Columns.Select(c => c.Name));
			// The int source column is reported as decimal where the schema asks for it, while the
			// column declared as Guid keeps its source type int.
			Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(int) }, reader.Columns.Select(c => c.Type));
			Assert.Equal(new[] { new object[] { "South", 2m, 20 } }, ReadAll(reader));
			var all = new TypedDataReaderIDataReaderWrapper(table.CreateDataReader(), null);
			// With no schema all rows pass, and a null string cell reads back as null.
			Assert.Equal(new object[] { null, 3, 30 }, ReadAll(all).Last());
		}
		[Fact]
		public void SpreadsheetColumnsAreSelectedAndConvertedInTheReadersCulture() {
			// Numbers arrive as text with a comma decimal, so they only parse as doubles under a
			// culture such as de-DE that uses a comma.
			var reader = new SheetReader(new object[] { "1,5", "skip", new DateTime(2024, 3, 1) }, new object[] { null, "skip", new DateTime(2024, 4, 1) }, new object[] { "0,5", "skip", new DateTime(2024, 5, 1) });
			var fields = new[] { new FieldInfo { Name = "Rate", Type = typeof(double) }, new FieldInfo { Name = "Note", Type = typeof(string), Selected = false }, new FieldInfo { Name = "Day", Type = typeof(DateTime) } };
			// Note is not selected and is dropped from Columns; of 1.5, null and 0.5 the filter
			// keeps the first two.
			var wrapper = new TypedDataReaderSpreadsheetDataReaderWrapper(reader, fields, new CultureInfo("de-DE"), CriteriaOperator.Parse("[Rate] Is Null Or [Rate] > 1"), -1);
			Assert.Equal(new[] { "Rate", "Day" }, wrapper.Columns.Select(c => c.Name));
			Assert.Equal(new[] { new object[] { 1.5, new DateTime(2024, 3, 1) }, new object[] { null, new DateTime(2024, 4, 1) } }, ReadAll(wrapper));
			// Aggregate functions are refused when the wrapper is built, before any row is read.
			Assert.Throws<DataSourceFilterContainsAggrFunctionException>(() =>
				new TypedDataReaderSpreadsheetDataReaderWrapper(reader, fields, CultureInfo.InvariantCulture, CriteriaOperator.Parse("Aggr(Sum([Rate]), [Day]) > 1"), -1));
		}
		[Fact]
		public void SpreadsheetTimeSpanAndNullableColumnsRead() {
			// Both cells are date-times that the TimeSpan field reads as a span from the
			// spreadsheet epoch: the first becomes 1 hour 30, the second 3 days 6 hours.
			var reader = new SheetReader(new object[] { new DateTime(1899, 12, 30, 1, 30, 0) }, new object[] { new DateTime(1900, 1, 2, 6, 0, 0) });
			var wrapper = new TypedDataReaderSpreadsheetDataReaderWrapper(reader, new[] { new FieldInfo { Name = "Took", Type = typeof(TimeSpan) } }, CultureInfo.InvariantCulture, null, -1);
			Assert.Equal(new[] { new object[] { new TimeSpan(1, 30, 0) }, new object[] { new TimeSpan(3, 6, 0, 0) } }, ReadAll(wrapper));
			// A nullable int field still parses the text "7" into a boxed int.
			var counts = new TypedDataReaderSpreadsheetDataReaderWrapper(new SheetReader(new object[] { "7" }), new[] { new FieldInfo { Name = "Count", Type = typeof(int?) } }, CultureInfo.InvariantCulture, null, -1);
			Assert.Equal(new[] { new object[] { 7 } }, ReadAll(counts));
		}
		[Fact]
		public void ComputedColumnMapsValuesAndFailuresBecomeDBNull() {
			// The function 10 / x maps 1 to 10 and 2 to 5; for 0 the integer division throws and
			// that row becomes DBNull, and the null source row stays DBNull.
			IDataFlowStorageColumn column = new DataFlowStorageComplexColumn(new NumberColumn(1, 2, 0, null), "Ratio", new Func<int, double>(x => 10 / x));
			Assert.Equal(typeof(double), column.Type);
			// Capacity 4 equals the source length, so one Next call reads everything and leaves
			// the flow at EOF.
			var vector = new DataVector<double>(4);
			IDataFlow<double> flow = column.CreateMaterializedFlow<double>();
			flow.Next(vector);
			Assert.Equal(4, vector.Count);
			Assert.Equal(new[] { 10.0, 5.0 }, vector.Data.Take(2));
			Assert.Equal(new[] { SpecialDataValue.None, SpecialDataValue.None, SpecialDataValue.DBNull, SpecialDataValue.DBNull }, vector.SpecialData);
			Assert.True(flow.IsEOF);
		}
		[Fact]
		public void SqlDataSourceSurvivesXmlWithItsDashboardParts() {
			var source = new DashboardSqlDataSource { ComponentName = "sales", ConnectionName = "SalesDb", DataProcessingMode = DataProcessingMode.Client };
			source.Queries.Add(new SqlQuery("Orders", "SELECT * FROM Orders WHERE Region = @region"));
			source.CalculatedFields.Add(new CalculatedField { Name = "Net", Expression = "[Amount] - [Tax]" });
			// The serializer takes factories for the component name and calculated field
			// controllers, so dashboard-specific parts are saved beside the SQL queries.
			XElement xml = new DashboardSqlDataSourceSerializer(source, () => new DataSourceComponentNameController(source), () => new CalculatedFieldsController(source)).SaveToXml(null);
			var copy = new DashboardSqlDataSource();
			new DashboardSqlDataSourceSerializer(copy, () => new DataSourceComponentNameController(copy), () => new CalculatedFieldsController(copy)).LoadFromXml(xml, null);
			Assert.Equal("sales", copy.ComponentName);
			Assert.Equal("SalesDb", copy.ConnectionName);
			Assert.Equal(DataProcessingMode.Client, copy.DataProcessingMode);
			Assert.Equal("SELECT * FROM Orders WHERE Region = @region", copy.Queries.Single().Sql);
			Assert.Equal("[Amount] - [Tax]", copy.CalculatedFields.Single().Expression);
			var server = new XElement("DataSource");
			// The default processing mode writes no attribute at all.
			DashboardSqlDataSourceSerializer.SaveDataProcessingMode(new DashboardSqlDataSource(), server);
			Assert.False(server.HasAttributes);
		}
		[Fact]
		public void ConnectionParametersCopyTheirSource() {
			var xpo = new XpoDataSourceConnectionParameters(new DashboardXpoDataSource { ConnectionString = "XpoProvider=InMemoryDataStore", ConnectionStringName = "Local" });
			Assert.Equal("XpoProvider=InMemoryDataStore", xpo.ConnectionString);
			Assert.Equal("Local", xpo.ConnectionStringName);
			var uri = new UriJsonSource(new Uri("http://127.0.0.1/sales.json")) { Credentials = new NetworkCredential("user", "secret") };
			var json = new JsonSourceConnectionParameters();
			// Assign gives a new source object with the same URI rather than sharing the original.
			json.Assign(new JsonSourceConnectionParameters { JsonSource = uri });
			Assert.NotSame(uri, json.JsonSource);
			Assert.Equal(uri.Uri, ((UriJsonSource)json.JsonSource).Uri);
			// A URI source carrying credentials counts as sensitive; an inline custom JSON source
			// does not.
			Assert.True(json.HasSensitiveInfo);
			json.Assign(new JsonSourceConnectionParameters { JsonSource = new CustomJsonSource("[]") });
			Assert.False(json.HasSensitiveInfo);
		}
		[Fact]
		public void ColourKeysRefuseNullAndLookupToleratesKeyTypes() {
			// Null constructor arguments throw, and ParamName names the parameter.
			Assert.Equal("dimensionDefinition", Assert.Throws<ArgumentNullException>(() => new ColorSchemeDimensionKey(null, 1)).ParamName);
			Assert.Equal("measureDefinitions", Assert.Throws<ArgumentNullException>(() => new ColorSchemeMeasureKey((IEnumerable<MeasureDefinition>)null)).ParamName);
			var measure = new MeasureDefinition("Sales", SummaryType.Sum);
			Assert.Same(measure, new ColorSchemeMeasureKey(measure).MeasureDefinitions.Single());
			// Lookups convert the key to the dictionary's key type first, so 1.0 and 2m find the
			// int keys 1 and 2.
			var numbers = new ConvertibleDictionary<int, string>(new Dictionary<int, string> { { 1, "one" }, { 2, "two" } }, typeof(double));
			Assert.Equal("one", numbers.GetValue(1.0));
			Assert.Equal("two", numbers.GetValue(2m));
			// The conversion also goes from number to text, so 7 finds "7"; a key with no entry
			// yields null instead of throwing.
			var texts = new ConvertibleDictionary<string, string>(new Dictionary<string, string> { { "7", "seven" } }, typeof(int));
			Assert.Equal("seven", texts.GetValue(7));
			Assert.Null(texts.GetValue(8));
		}
	}
}
