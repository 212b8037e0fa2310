/*
 * Adapts an IDataReader to the typed reader base. A static step builds one typed column per field
 * before the base constructor runs, taking names and target types from the given schema or, when
 * none is given, from the reader. ReadRow then advances the reader and loads each field into its
 * column's value container.
 */
namespace DevExpress.DashboardCommon.Native {
	using System;
	using System.Data;
	using System.Linq;
	using DevExpress.DataProcessing.InMemoryDataProcessor;
	
	public class TypedDataReaderIDataReaderWrapper : TypedDataReaderWrapperBase {
		readonly IDataReader dataReader;
		/// <summary>
		/// Pairs schema entry i with reader field i and renames entries of the passed array in
		/// place.
		/// </summary>
		static TypedDataReaderColumnBase[] GetColumns(IDataReader dataReader, DataAccess.Native.ColumnDescription[] schema) {
			if(schema == null) {
				schema = new DataAccess.Native.ColumnDescription[dataReader.FieldCount];
				for(int i = 0; i < schema.Length; i++) {
					schema[i].Type = dataReader.GetFieldType(i);
					schema[i].Name = dataReader.GetName(i);
				}
			}
			// Each blank name, and each name that repeats an earlier entry, becomes the first free
			// ColumnN. For example, Id, empty, Id becomes Id, Column1, Column2.
			for(int i = 0; i < schema.Length; i++)
				for(int j = 0; j <= i; j++)
					if(string.IsNullOrEmpty(schema[i].Name) || (i != j && schema[i].Name == schema[j].Name)) {
						schema[i].Name = GenerateColumnName(schema);
					}
			var columns = new TypedDataReaderColumnBase[schema.Length];
			for(int i = 0; i < columns.Length; i++) {
				Type sourceType = dataReader.GetFieldType(i), resultType = sourceType;
				ValueContainerBase valueContainer = ValueContainerBase.GetContainer(sourceType);
				// When the schema asks for another type, the container is wrapped to convert to
				// it. If building the wrapper throws one of the caught exceptions, the column
				// keeps the reader's type and container.
				if(sourceType != schema[i].Type && schema[i].Type != null)
					try {
						valueContainer = GenericActivator.New<ValueContainerBase>(typeof(ValueContainerWrapper<,>), new[] { schema[i].Type, sourceType }, valueContainer);
						resultType = schema[i].Type;
					}
					catch(FormatException) {
					}
					catch(InvalidCastException) {
					}
					catch(NotSupportedException) { }
				columns[i] = GenericActivator.New<TypedDataReaderColumnBase>(typeof(TypedDataReaderColumn<>), resultType, schema[i].Name, valueContainer);
			}
			return columns;
		}
		/// <summary>
		/// Counts up from 1 until a name is unused.
		/// </summary>
		static string GenerateColumnName(DataAccess.Native.ColumnDescription[] existingColumns) {
			string name;
			int suffix = 0;
			do {
				name = string.Format("Column{0}", ++suffix);
			} while(existingColumns.Any(c => c.Name == name));
			return name;
		}
		public TypedDataReaderIDataReaderWrapper(IDataReader dataReader, DataAccess.Native.ColumnDescription[] schema)
			: this(dataReader, schema, null, -1) {
		}
		public TypedDataReaderIDataReaderWrapper(IDataReader dataReader, DataAccess.Native.ColumnDescription[] schema, DevExpress.Data.Filtering.CriteriaOperator filterCriteria, int numberOfRows)
			: base(GetColumns(dataReader, schema), filterCriteria, numberOfRows) {
			this.dataReader = dataReader;
		}
		/// <summary>
		/// Returns false once the reader is exhausted; otherwise it loads every field by ordinal
		/// into the matching column.
		/// </summary>
		protected override bool ReadRow() {
			if(!dataReader.Read())
				return false;
			for(int i = 0; i < dataReader.FieldCount; i++)
				Columns[i].ValueContainer.Read(dataReader, i);
			return true;
		}
	}
}
