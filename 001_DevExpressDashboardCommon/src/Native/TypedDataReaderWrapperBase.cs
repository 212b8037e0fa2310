namespace DevExpress.DashboardCommon.Native {
	using System;
	using System.Linq;
	using DevExpress.Data.Filtering;
	using DevExpress.Data.Filtering.Helpers;

	/// <summary>
	/// Reads rows into typed columns. Read skips rows that do not fit the filter, whose [Name]s are
	/// column names, and stops after numberOfRows rows (a negative number means no limit).
	/// </summary>
	public abstract class TypedDataReaderWrapperBase {
		readonly TypedDataReaderColumnBase[] columns;
		readonly CriteriaOperator filterCriteria;
		readonly int numberOfRows;
		int rowCount;
		protected TypedDataReaderWrapperBase(TypedDataReaderColumnBase[] columns, CriteriaOperator filterCriteria, int numberOfRows) {
			this.columns = columns;
			this.filterCriteria = filterCriteria;
			this.numberOfRows = numberOfRows;
		}
		public TypedDataReaderColumnBase[] Columns { get { return columns; } }
		protected abstract bool ReadRow();
		public bool Read() {
			if(numberOfRows >= 0 && rowCount >= numberOfRows)
				return false;
			while(ReadRow()) {
				if(ReferenceEquals(filterCriteria, null) || new ExpressionEvaluator(new ColumnValueSubstitutor(this).Substitute(filterCriteria)).Fit(null)) {
					rowCount++;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The current row's value of a column, or null.
		/// </summary>
		public object GetValue(int columnIndex) {
			ValueContainerBase container = columns[columnIndex].ValueContainer;
			return container.IsNull ? null : container.GetType().GetProperty("Value").GetValue(container, null);
		}
		class ColumnValueSubstitutor : ClientCriteriaVisitorBase {
			readonly TypedDataReaderWrapperBase reader;
			public ColumnValueSubstitutor(TypedDataReaderWrapperBase reader) {
				this.reader = reader;
			}
			public CriteriaOperator Substitute(CriteriaOperator criteria) {
				return Process(criteria);
			}
			protected override CriteriaOperator Visit(OperandProperty theOperand) {
				int index = Array.FindIndex(reader.columns, c => c.Name == theOperand.PropertyName);
				return index < 0 ? theOperand : new OperandValue(reader.GetValue(index));
			}
		}
	}
}
