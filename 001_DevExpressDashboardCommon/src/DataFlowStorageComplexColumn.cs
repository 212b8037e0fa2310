using System;
using System.Linq;
using DevExpress.DataProcessing;
using DevExpress.DataProcessing.InMemoryDataProcessor;

namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Represents the column that creates data row values by mapping original row values. 
	/// </summary>
	class DataFlowStorageComplexColumn : IDataFlowStorageColumn {
		readonly IDataFlowStorageColumn source;
		readonly string name;
		readonly Delegate lambda;

		readonly Type sourceType;
		readonly Type outType;

		public DataFlowStorageComplexColumn(IDataFlowStorageColumn source, string name, Delegate lambda) {
			this.source = source;
			this.name = name;
			this.lambda = lambda;
			this.sourceType = source.Type;
			this.outType = lambda.GetType().GetGenericArguments()[1];
		}
		#region IDataFlowStorageColumn

		bool IDataFlowStorageColumn.IsSupportSurrogates { get { return false; } }

		/// <summary>
		/// Gets the column name.
		/// </summary>
		string IDataFlowStorageColumn.Name { get { return name; } }

		/// <summary>
		/// Returns a System.Type object that represents the column data type.
		/// </summary>
		/// <returns>The System.Type object that represents the column data type.</returns>
		Type IDataFlowStorageColumn.Type { get { return outType; } }


		/// <summary>
		/// Creates an <see cref="IDataFlow"/> instance that returns mapped column values.
		/// </summary>
		/// <typeparam name="TOut">A mapped column value type.</typeparam>
		/// <returns>The <see cref="IDataFlow"/> instance that returns mapped column values.</returns>
		IDataFlow<TOut> IDataFlowStorageColumn.CreateMaterializedFlow<TOut>() {
			return (IDataFlow<TOut>)Activator.CreateInstance(typeof(ComplexIDataFlow<,>).MakeGenericType(sourceType, outType), new object[] { lambda, source});
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		/// <typeparam name="T">For internal use.</typeparam>
		/// <returns>For internal use.</returns>
		IDataMaterializer<T> IDataFlowStorageColumn.CreateMaterializer<T>() {
			throw new InvalidOperationException();
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		/// <typeparam name="T">For internal use.</typeparam>
		/// <returns>For internal use.</returns>
		IDataFlow<int> IDataFlowStorageColumn.CreateSubstitutesFlow<T>() {
			throw new InvalidOperationException();
		}
		#endregion
	}

	class ComplexIDataFlow<TIn, Tout> : IDataFlow<Tout> {
		readonly Func<TIn, Tout> getComplex;
		readonly IDataFlow<TIn> source;
		
		IDataVector<TIn> vector;
		public ComplexIDataFlow(Func<TIn, Tout> getComplex, IDataFlowStorageColumn source) {
			this.getComplex = getComplex;
			this.source = source.CreateMaterializedFlow<TIn>();
		}
		#region IDataFlow<Tout>
		bool IDataFlow<Tout>.IsEOF { get { return source.IsEOF; } }

		void IDataFlow<Tout>.Next(IDataVector<Tout> result) {
			if(vector == null || vector.Data.Length != result.Data.Length) {
				vector = new DataVector<TIn>(result.Data.Length);
			}
			source.Next(vector);
			result.Count = vector.Count;
			for(int i = 0; i < result.Count; i++) {
				SpecialDataValue value = vector.SpecialData[i];
				try {
					if(value == SpecialDataValue.None) {
						result.Data[i] = getComplex(vector.Data[i]);
					}
				}
				catch {
					value = SpecialDataValue.DBNull;
				}
				result.SpecialData[i] = value;
			}
		}

		void IDataFlow<Tout>.Skip(int count) {
			source.Skip(count);
		}
		#endregion
	}
}
