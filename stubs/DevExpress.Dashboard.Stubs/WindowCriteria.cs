// Stand-in for the data processor's window criteria: window and lookup operators, aggregation types, and checks on custom functions.
using System;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data.PivotGrid;
using DevExpress.DataProcessing;
using DevExpress.PivotGrid.CriteriaVisitors;

namespace DevExpress.DataProcessing {
	public enum AggregationType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, CountDistinct, Median, Mode }
	public static class AggregateTypesHelper {
		public static Type GetResultType(Type operandType, AggregationType aggregation) {
			switch(aggregation) {
				case AggregationType.Count:
				case AggregationType.CountDistinct:
					return typeof(int);
				case AggregationType.Average:
				case AggregationType.StdDev:
				case AggregationType.StdDevp:
				case AggregationType.Var:
				case AggregationType.Varp:
					return operandType == typeof(decimal) ? typeof(decimal) : typeof(double);
				case AggregationType.Sum:
					if(operandType == typeof(decimal) || operandType == typeof(double))
						return operandType;
					if(operandType == typeof(float))
						return typeof(double);
					return operandType == typeof(ulong) ? typeof(decimal) : typeof(long);
				default:
					return operandType;
			}
		}
	}
}
namespace DevExpress.DashboardCommon.InMemoryDataProcessor {
	// Lookup(expr, shift): the value at an offset (a number, or First()/Last()) from the current row.
	public static class WindowLookupOperator {
		public static CriteriaOperator New(CriteriaOperator argument, CriteriaOperator shift) {
			return new FunctionOperator("Lookup", argument, shift);
		}
	}
	// WindowSum(expr, start, end) and so on: an aggregate over the rows between two offsets.
	public static class WindowAggregateOperator {
		public static CriteriaOperator New(AggregationType aggregation, CriteriaOperator argument, int start, int end) {
			return New(aggregation, argument, new OperandValue(start), end);
		}
		public static CriteriaOperator New(AggregationType aggregation, CriteriaOperator argument, CriteriaOperator start, int end) {
			string name = "Window" + (aggregation == AggregationType.Average ? "Avg" : aggregation.ToString());
			return new FunctionOperator(name, argument, start, new OperandValue(end));
		}
	}
	public static class WindowFirstOperator {
		public static CriteriaOperator New() {
			return new FunctionOperator("First");
		}
	}
}
namespace DevExpress.DashboardCommon.Native {
	public static class DifferenceTargetExtensions {
		public static CriteriaOperator ToLookupShiftCriteria(this DashboardCommon.DifferenceTarget target) {
			switch(target) {
				case DashboardCommon.DifferenceTarget.Previous: return new OperandValue(-1);
				case DashboardCommon.DifferenceTarget.Next: return new OperandValue(1);
				case DashboardCommon.DifferenceTarget.First: return new FunctionOperator("First");
				default: return new FunctionOperator("Last");
			}
		}
	}
	public static class DataBindingHelper {
		public static AggregationType ToAggregationType(DashboardCommon.SummaryType summaryType) {
			return (AggregationType)Enum.Parse(typeof(AggregationType), summaryType.ToString());
		}
	}
}
namespace DevExpress.PivotGrid.Criteria {
	public static class CriteriaOperatorExtensions {
		public static CriteriaOperator ToDouble(this CriteriaOperator operand) {
			return new FunctionOperator(FunctionOperatorType.ToDouble, operand);
		}
	}
	public static class CriteriaUtils {
		public static CriteriaOperator WindowTotal(CriteriaOperator operand) {
			return new FunctionOperator("Total", operand);
		}
	}
	public static class AggrFunction {
		public const string FunctionName = "Aggr";
	}
}
namespace DevExpress.Data.PivotGrid {
	public enum ErrorId { FuncNeedsNArguments, UnexpectedFunctionOperand }
}
namespace DevExpress.PivotGrid.CriteriaVisitors {
	public enum CriteriaCalculationLevel { Default, DataSource, DataSourceAll, DataSourceCurrentSliceDims, Summary, Total }
	public interface ICustomFunctionValidatable {
		CriteriaCalculationLevel ResultLevel { get; }
		CriteriaCalculationLevel GetArgumentLevel(int index);
	}
	public interface ICustomFunctionCustomValidatable {
		Validity Validate(FunctionOperator function);
	}
	public class Validity {
		static readonly Validity valid = new Validity(true, null);
		Validity(bool isValid, string message) {
			IsValid = isValid;
			Message = message;
		}
		public static Validity Valid { get { return valid; } }
		public bool IsValid { get; }
		public string Message { get; }
		public static Validity Invalid(ErrorId errorId, params object[] args) {
			string format = errorId == ErrorId.FuncNeedsNArguments ? "The {0} function needs {1}() as operand {2}." : "The {0} function expects '{1}' as operand {2}.";
			return new Validity(false, string.Format(format, args));
		}
	}
	public static class FunctionOperatorExtensions {
		// True for a custom function with this name; the name is held in the first operand.
		public static bool IsFunctionWithName(this FunctionOperator function, string name) {
			if(ReferenceEquals(function, null) || !FunctionOperator.IsCustomFunction(function.OperatorType) || function.Operands.Count == 0)
				return false;
			OperandValue nameOperand = function.Operands[0] as OperandValue;
			return nameOperand != null && string.Equals(nameOperand.Value as string, name, StringComparison.OrdinalIgnoreCase);
		}
	}
	public static class BaseCriteriaChecker {
		public static bool Check(CriteriaOperator criteria, string functionName) {
			var finder = new FunctionFinder(functionName);
			finder.Find(criteria);
			return finder.Found;
		}
		class FunctionFinder : ClientCriteriaVisitorBase {
			readonly string name;
			public FunctionFinder(string name) { this.name = name; }
			public bool Found { get; private set; }
			public void Find(CriteriaOperator criteria) { Process(criteria); }
			protected override CriteriaOperator Visit(FunctionOperator theOperator) {
				if(theOperator.IsFunctionWithName(name))
					Found = true;
				return base.Visit(theOperator);
			}
		}
	}
}
namespace DevExpress.PivotGrid.ServerMode {
	public static class WindowDefinitionDashboardOperator {
		public const string DefaultOperatorName = "w";
		public static class PartitionByOperator {
			public const string DefaultOperatorName = "partitionBy";
			public static bool Is(CriteriaOperator operand) {
				return (operand as FunctionOperator).IsFunctionWithName(DefaultOperatorName);
			}
		}
		public static class OrderByOperator {
			public const string DefaultOperatorName = "orderBy";
			public static bool Is(CriteriaOperator operand) {
				return (operand as FunctionOperator).IsFunctionWithName(DefaultOperatorName);
			}
		}
	}
}
