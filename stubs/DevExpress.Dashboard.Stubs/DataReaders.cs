// Stand-in for the data access and in-memory processing pieces behind typed readers and data flows: schemas, spreadsheet reader contract, generic activation, data vectors.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DevExpress.DataAccess.Native {
	public struct ColumnDescription {
		public string Name { get; set; }
		public Type Type { get; set; }
	}
}
namespace DevExpress.DataAccess.Native.Excel {
	public static class ExcelDataLoaderHelper {
		// Day zero of spreadsheet serial dates.
		public static DateTime BaseDateTime { get { return new DateTime(1899, 12, 30); } }
	}
}
namespace DevExpress.DataAccess.Excel {
	public class FieldInfo {
		public string Name { get; set; }
		public Type Type { get; set; }
		public bool Selected { get; set; } = true;
	}
}
namespace DevExpress.SpreadsheetSource {
	public interface ISpreadsheetDataReader {
		bool Read();
		bool IsNull(int index);
		object GetDisplayText(int index, CultureInfo culture);
		DateTime GetDateTime(int index);
	}
}
namespace DevExpress.DashboardCommon.Native {
	public class DataSourceFilterContainsAggrFunctionException : Exception {
		public DataSourceFilterContainsAggrFunctionException() : base("A data source filter cannot contain the Aggr function.") { }
	}
}
namespace DevExpress.DataProcessing.InMemoryDataProcessor {
	// Creates a constructed generic type, public or not; an exception thrown by the constructor is passed on as it is.
	public static class GenericActivator {
		public static T New<T>(Type genericType, Type[] typeArguments, params object[] args) {
			Type type = genericType.MakeGenericType(typeArguments);
			try {
				return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
			}
			catch(TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
		public static T New<T>(Type genericType, Type typeArgument, params object[] args) {
			return New<T>(genericType, new[] { typeArgument }, args);
		}
	}
	public enum SpecialDataValue { None, DBNull }
	public interface IDataVector<T> {
		int Count { get; set; }
		T[] Data { get; }
		SpecialDataValue[] SpecialData { get; }
	}
	public class DataVector<T> : IDataVector<T> {
		public DataVector(int size) {
			Data = new T[size];
			SpecialData = new SpecialDataValue[size];
		}
		public int Count { get; set; }
		public T[] Data { get; }
		public SpecialDataValue[] SpecialData { get; }
	}
	// A forward-only stream of column values, read a vector at a time.
	public interface IDataFlow<T> {
		bool IsEOF { get; }
		void Next(IDataVector<T> result);
		void Skip(int count);
	}
	public interface IDataMaterializer<T> { }
	public interface IDataFlowStorageColumn {
		string Name { get; }
		Type Type { get; }
		bool IsSupportSurrogates { get; }
		IDataFlow<T> CreateMaterializedFlow<T>();
		IDataMaterializer<T> CreateMaterializer<T>();
		IDataFlow<int> CreateSubstitutesFlow<T>();
	}
}
