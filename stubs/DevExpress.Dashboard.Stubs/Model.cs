// Stand-in for the dashboard model's shared pieces: enums, cloning base, change notification and XML helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;

namespace DevExpress.DashboardCommon {
	public enum SummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, CountDistinct, Median, Mode }
	public enum RankType { Competition, Dense, Unique, Modified, Percentile }
	public enum RankOrder { Ascending, Descending }
	public enum DifferenceTarget { Previous, Next, First, Last }
	public enum DifferenceType { Absolute, Percentage }
	/// <summary>
	/// Only Number and Percent exist here. The library's format type also has further kinds, such
	/// as Auto, General, Currency and Scientific.
	/// </summary>
	public enum DataItemNumericFormatType { Number, Percent }
	public enum CardWindowDefinitionMode { Cards = 1 }
	public enum ChartWindowDefinitionMode { Arguments = 1, Series = 2 }
	public enum GridWindowDefinitionMode { Rows = 1, Columns = 2 }
	public enum PieWindowDefinitionMode { Arguments = 1, Series = 2 }

	public class DataItemNumericFormat {
		public DataItemNumericFormatType FormatType { get; set; }
		public int Precision { get; set; }
	}
	public abstract class ClonableModelBase<T> where T : ClonableModelBase<T> {
		protected abstract T CreateInstance();
		public abstract void Assign(T source);
		public T Clone() {
			T clone = CreateInstance();
			clone.Assign((T)this);
			return clone;
		}
		protected virtual void OnChanged() { }
	}
}
namespace DevExpress.DashboardCommon.Native {
	public enum ChangeReason { View, Interactivity, ClientData }
	public class ChangedEventArgs : EventArgs {
		public ChangedEventArgs(ChangeReason reason, object context, object param) {
			Reason = reason;
			Context = context;
			Param = param;
		}
		public ChangeReason Reason { get; }
		public object Context { get; }
		public object Param { get; }
	}
	public interface IChangeService {
		void OnChanged(ChangedEventArgs e);
	}
	public interface IMeasureCalculationContext {
		IChangeService ChangeService { get; }
	}
	public interface IWindowCalculation {
		CriteriaOperator GetWindowCriteria(CriteriaOperator argument);
		string ConstructName(string argumentName);
	}
	public static class EnumerableExtensions {
		public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source) {
			return source.Where(item => item != null);
		}
	}
	// Attributes are read back with the invariant culture; Save with a default writes nothing when the value equals it.
	public static class XmlHelper {
		public static string GetAttributeValue(XElement element, string name) {
			XAttribute attribute = element.Attribute(name);
			return attribute == null ? null : attribute.Value;
		}
		public static T EnumFromString<T>(string value) {
			return (T)Enum.Parse(typeof(T), value);
		}
		public static T FromString<T>(string value) {
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
		public static void Save<T>(XElement element, string name, T value) {
			if(value != null)
				element.Add(new XAttribute(name, value));
		}
		public static void Save<T>(XElement element, string name, T value, T defaultValue) {
			if(!Equals(value, defaultValue))
				Save(element, name, value);
		}
		public static void Load<T>(XElement element, string name, Action<T> setValue) {
			string value = GetAttributeValue(element, name);
			if(value != null)
				setValue(FromString<T>(value));
		}
		public static void LoadEnum<T>(XElement element, string name, Action<T> setValue) {
			string value = GetAttributeValue(element, name);
			if(value != null)
				setValue(EnumFromString<T>(value));
		}
	}
}
