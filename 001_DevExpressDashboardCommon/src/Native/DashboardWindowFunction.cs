/*
 * Declares dashboard window functions for the criteria language as metadata only. Each class
 * supplies a name, an operand-count range, a result type, a localized description and the
 * calculation level of its result and of each argument, and Evaluate returns null. A layered set
 * of abstract bases fixes those levels, so most concrete functions only set a name and counts. The
 * w function also checks that its partition and order arguments are partitionBy and orderBy calls.
 * Two static helpers work on parsed criteria: one flattens nested expandableargs calls, and the
 * other picks the last lastin dimension present in the current slice.
 */
namespace DevExpress.DashboardCommon.Native {
	using System;
	using System.Collections.Generic;	
	using System.Linq;
	using DevExpress.Data.Filtering;
	using DevExpress.DashboardCommon.Localization;
	using DevExpress.DataProcessing;
	using DevExpress.Utils;
	using DevExpress.PivotGrid.CriteriaVisitors;
	using DevExpress.PivotGrid.ServerMode;
	using DevExpress.PivotGrid.ServerMode.Queryable;
	using DevExpress.DataProcessing.InMemoryDataProcessor;

	/// <summary>
	/// Root of all window functions: descriptions are localized through LocalizationStringId, and
	/// the levels reported to validation come from the two abstract level members.
	/// </summary>
	public abstract class DashboardWindowFunctionBase : ICustomFunctionOperatorBrowsableEx, ICustomFunctionValidatable {
		/// <summary>
		/// Built on first access to BrowsableOverloads, so the localized description is read then
		/// rather than at construction, and the same overload object is returned on every later
		/// access.
		/// </summary>
		Lazy<ICustomFunctionOverload> overload;
		abstract protected DashboardStringId LocalizationStringId { get; }
		abstract public string Name { get; }
		abstract public Type ResultType(params Type[] operands);
		abstract public int MinOperandCount { get; }
		abstract public int MaxOperandCount { get; }
		abstract protected CriteriaCalculationLevel CriteriaCalculationLevel { get; }
		abstract protected CriteriaCalculationLevel GetArgumentType(int index);
		public DashboardWindowFunctionBase() {
			overload = new Lazy<ICustomFunctionOverload>(() => new CustomFunctionOverloadBrowsable(-1, ((ICustomFunctionOperatorBrowsable)this).Description));
		}
		/// <summary>
		/// Window functions are not computed through this interface, which yields null for any
		/// operands.
		/// </summary>
		object ICustomFunctionOperator.Evaluate(params object[] operands) {
			return null;
		}
		FunctionCategory ICustomFunctionOperatorBrowsable.Category {
			get { return FunctionCategory.Misc; }
		}
		string ICustomFunctionOperatorBrowsable.Description {
			get { return DashboardLocalizer.GetString(LocalizationStringId); }
		}
		/// <summary>
		/// These two checks accept every operand count and type.
		/// </summary>
		bool ICustomFunctionOperatorBrowsable.IsValidOperandCount(int count) {
			return true;
		}
		bool ICustomFunctionOperatorBrowsable.IsValidOperandType(int operandIndex, int operandCount, Type type) {
			return true;
		}
		IEnumerable<ICustomFunctionOverloadBrowsable> ICustomFunctionOperatorBrowsableEx.BrowsableOverloads {
			// Yields exactly one overload, whose description is the localized text.
			get { yield return (ICustomFunctionOverloadBrowsable)overload.Value; }
		}
		public virtual string CategoryString {
			get { return DashboardLocalizer.GetString(DashboardStringId.FunctionCategoryWindow); }
		}
		/// <summary>
		/// By default there is no inplace pattern and the caret offset is -1; among the classes
		/// here only the w function overrides them.
		/// </summary>
		public virtual string InplacePattern { get { return null; } }
		public virtual int InplaceCaretOffset { get { return -1; } }
		/// <summary>
		/// These explicit implementations forward to the protected abstract members, so subclasses
		/// choose levels without exposing them publicly.
		/// </summary>
		CriteriaCalculationLevel ICustomFunctionValidatable.ResultLevel {
			get { return CriteriaCalculationLevel; }
		}
		CriteriaCalculationLevel ICustomFunctionValidatable.GetArgumentLevel(int index) {
			return GetArgumentType(index);
		}
	}

	/// <summary>
	/// Moves its subclasses into the advanced function category instead of the window category.
	/// </summary>
	public abstract class DashbordWindowDefinitionFunctionBase : DashboardWindowFunctionBase {
		public override string CategoryString {
			get { return DashboardLocalizer.GetString(DashboardStringId.FunctionCategoryAdvanced); }
		}
	}

	public static class ExpandableAgrsFunction {
		internal const string FunctionName = "expandableargs";
		/// <summary>
		/// Flattens recursively. Null entries are dropped, and an expandableargs call is replaced
		/// by its operands after the first, each expanded in turn. Anything else passes through
		/// unchanged, so a call with operands [x, b, c] contributes b and c.
		/// </summary>
		static internal IEnumerable<CriteriaOperator> ExpandArgsList(IEnumerable<CriteriaOperator> criterias) {
			foreach(var criteria in criterias) {
				if(criteria == null)
					continue;
				var func = criteria as FunctionOperator;
				if(func.IsFunctionWithName(FunctionName)) {
					foreach(var c in ExpandArgsList(func.Operands.Skip(1)))
						yield return c;
				}
				else {
					yield return criteria;
				}
			}
		}
	}
	public static class DashboardWindowLastInFunction {
		internal const string FunctionName = "lastin";		
		/// <summary>
		/// Takes the dimensions after the first operand and keeps those also in sliceDims;
		/// Intersect keeps this list's order and drops repeats. It returns the last match, or null
		/// when none match. With operands [x, A, B, C] and slice dims {C, A}, the result is C.
		/// </summary>
		public static CriteriaOperator ResolveLastInArguments(FunctionOperator lastInFunc, IEnumerable<CriteriaOperator> sliceDims) { 
			var dimOp = new List<CriteriaOperator>();
			for(int i = 1; i < lastInFunc.Operands.Count; i++) {
				dimOp.Add(lastInFunc.Operands[i]);
			}
			return dimOp.Intersect(sliceDims).LastOrDefault();
		}
		
	}

	/// <summary>
	/// The result and every argument are at data-source level.
	/// </summary>
	public abstract class DashbordDataSourceLevelArgumentWindowDefinitionFunctionBase : DashbordWindowDefinitionFunctionBase {
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.DataSource;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.DataSource;
		}
	}

	/// <summary>
	/// The result is at summary level, but every argument is at data-source level.
	/// </summary>
	public abstract class DashboardSummaryLevelArgumentWindowFunctionBase : DashbordWindowDefinitionFunctionBase {
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.Summary;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.DataSource;
		}
	}
	
	/// <summary>
	/// The w function itself takes three operands, and its result is typed like the first argument
	/// and leveled with the current slice dimensions.
	/// </summary>
	public class DashboardWindowDefinitionFunction : DashbordWindowDefinitionFunctionBase, ICustomFunctionCustomValidatable {
		public override string Name { get { return WindowDefinitionDashboardOperator.DefaultOperatorName; } }
		public override int MinOperandCount { get { return 3; } }
		public override int MaxOperandCount { get { return 3; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionWindowDefinition; } }
		/// <summary>
		/// Offset 27 falls between the parentheses of orderBy() in this 29-character pattern.
		/// </summary>
		public override string InplacePattern { get { return "w(, partitionBy(), orderBy())"; } }
		public override int InplaceCaretOffset { get { return 27; } }
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.DataSourceCurrentSliceDims;
			}
		}
		/// <summary>
		/// Argument 0 is at summary level, argument 1 at data-source level, and any later index at
		/// the data-source-all level.
		/// </summary>
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			switch(index) {
				case 1: return CriteriaCalculationLevel.DataSource;
				case 0: return CriteriaCalculationLevel.Summary;
				default: return CriteriaCalculationLevel.DataSourceAll;
			}
		}
		/// <summary>
		/// Requires at least one operand type, and the result keeps the first argument's type.
		/// </summary>
		public override Type ResultType(params Type[] operands) {
			return operands[0];
		}
		/// <summary>
		/// Only operands at indices 2 and 3 are inspected, so func must have at least four. Each
		/// must be the matching partitionBy or orderBy call; otherwise the error names this
		/// function, the expected operator and its position.
		/// </summary>
		Validity ICustomFunctionCustomValidatable.Validate(FunctionOperator func) {
			if(!WindowDefinitionDashboardOperator.PartitionByOperator.Is(func.Operands[2]))
				return Validity.Invalid(DevExpress.Data.PivotGrid.ErrorId.FuncNeedsNArguments, Name, WindowDefinitionDashboardOperator.PartitionByOperator.DefaultOperatorName, 2);
			if(!WindowDefinitionDashboardOperator.OrderByOperator.Is(func.Operands[3]))
				return Validity.Invalid(DevExpress.Data.PivotGrid.ErrorId.FuncNeedsNArguments, Name, WindowDefinitionDashboardOperator.OrderByOperator.DefaultOperatorName, 3);
			return Validity.Valid;
		}
	}

	/// <summary>
	/// Takes the result type from the first operand, or object when no operand types are given.
	/// </summary>
	public abstract class DashbordFirstArgumentTypeWindowDefinitionFunctionBase : DashbordDataSourceLevelArgumentWindowDefinitionFunctionBase {
		public override Type ResultType(params Type[] operands) {
			if(operands == null || operands.Length == 0)
				return typeof(object);
			return operands[0];
		}
	}
	/// <summary>
	/// Always reports object as the result type.
	/// </summary>
	public abstract class DashbordObjectTypeWindowDefinitionFunctionBase : DashbordDataSourceLevelArgumentWindowDefinitionFunctionBase {
		public override Type ResultType(params Type[] operands) {
			return typeof(object);
		}
	}

	/// <summary>
	/// Accepts any number of operands, including none.
	/// </summary>
	public class DashboardWindowDefinitionPartitionByFunction : DashbordObjectTypeWindowDefinitionFunctionBase {
		public override string Name { get { return WindowDefinitionDashboardOperator.PartitionByOperator.DefaultOperatorName; } }
		public override int MinOperandCount { get { return 0; } }
		public override int MaxOperandCount { get { return Int32.MaxValue; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionWindowDefinitionPartitionBy; } }
	}
	/// <summary>
	/// Unlike partitionBy, its result and arguments are at data-source-all level.
	/// </summary>
	public class DashboardWindowDefinitionOrderByFunction : DashbordObjectTypeWindowDefinitionFunctionBase {
		public override string Name { get { return WindowDefinitionDashboardOperator.OrderByOperator.DefaultOperatorName; } }
		public override int MinOperandCount { get { return 0; } }
		public override int MaxOperandCount { get { return Int32.MaxValue; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionWindowDefinitionOrderBy; } }
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.DataSourceAll;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.DataSourceAll;
		}
	}
	/// <summary>
	/// Takes exactly one operand, evaluated at data-source-all level like orderBy.
	/// </summary>
	public class DashboardWindowDefinitionAscOrderFunction : DashbordObjectTypeWindowDefinitionFunctionBase {
		public override string Name { get { return "asc"; } }
		public override int MinOperandCount { get { return 1; } }
		public override int MaxOperandCount { get { return 1; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionWindowDefinitionOrderAsc; } }
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.DataSourceAll;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.DataSourceAll;
		}
	}
	/// <summary>
	/// Mirrors asc: one operand at data-source-all level.
	/// </summary>
	public class DashboardWindowDefinitionDescOrderFunction : DashbordObjectTypeWindowDefinitionFunctionBase {
		public override string Name { get { return "desc"; } }
		public override int MinOperandCount { get { return 1; } }
		public override int MaxOperandCount { get { return 1; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionWindowDefinitionOrderDesc; } }
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.DataSourceAll;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.DataSourceAll;
		}		
	}
	/// <summary>
	/// The result and every argument are at summary level.
	/// </summary>
	public abstract class DashboardWindowSummaryLevelArgumentFunctionBase: DashboardWindowFunctionBase {
		protected override CriteriaCalculationLevel CriteriaCalculationLevel {
			get {
				return CriteriaCalculationLevel.Summary;
			}
		}
		protected override CriteriaCalculationLevel GetArgumentType(int index) {
			return CriteriaCalculationLevel.Summary;
		}
	}
	/// <summary>
	/// Derives the result type from the first operand's type together with the subclass's
	/// aggregation type, so at least one operand type is required.
	/// </summary>
	public abstract class DashboardWindowSummaryLevelAggregationFunctionBase : DashboardWindowSummaryLevelArgumentFunctionBase {
		abstract protected AggregationType AggregationType { get; }
		public override Type ResultType(params Type[] operands) {
			return AggregateTypesHelper.GetResultType(operands[0], AggregationType);
		}
	}
	/// <summary>
	/// Takes two summary-level operands, and the result is typed like the first.
	/// </summary>
	public class DashboardWindowLookupFunction : DashboardWindowSummaryLevelArgumentFunctionBase {
		public override string Name { get { return "Lookup"; } }
		public override int MinOperandCount { get { return 2; } }
		public override int MaxOperandCount { get { return 2; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionLookup; } }
		public override Type ResultType(params Type[] operands) {
			return operands[0];
		}
	}

	/// <summary>
	/// Always returns int, with the result at summary level and the arguments at data-source level.
	/// </summary>
	public abstract class DashboardIndexWindowFunctionBase : DashboardSummaryLevelArgumentWindowFunctionBase {
		public override Type ResultType(params Type[] operands) {
			return typeof(int);
		}
	}
	/// <summary>
	/// Index, Size and First differ only in name and description, and each takes no operands.
	/// </summary>
	public class DashboardWindowIndexFunction : DashboardIndexWindowFunctionBase {
		public override string Name { get { return "Index"; } }
		public override int MinOperandCount { get { return 0; } }
		public override int MaxOperandCount { get { return 0; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionIndex; } }
	}
	public class DashboardWindowSizeFunction : DashboardIndexWindowFunctionBase {
		public override string Name { get { return "Size"; } }
		public override int MinOperandCount { get { return 0; } }
		public override int MaxOperandCount { get { return 0; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionSize; } }
	}
	public class DashboardWindowFirstFunction : DashboardIndexWindowFunctionBase {
		public override string Name { get { return "First"; } }
		public override int MinOperandCount { get { return 0; } }
		public override int MaxOperandCount { get { return 0; } }
		protected override DashboardStringId LocalizationStringId { get { return DashboardStringId.FunctionDescriptionFirst; } }
	}
}
