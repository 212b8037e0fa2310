/*
 * Declares the window functions that calculated expressions can call. Each class supplies a name,
 * the range of operand counts it accepts, and the string id of its description. The aggregate and
 * running functions also name the DataProcessing aggregation they apply. The rank functions share
 * a check on a sort direction operand and always yield int, and Total marks its argument for
 * total-level evaluation. None of these classes evaluates anything itself; they only supply these
 * values.
 */
using DevExpress.Data.Filtering;
using DevExpress.DataAccess;
using DevExpress.DashboardCommon.Localization;
using DevExpress.PivotGrid.CriteriaVisitors;
using DevExpress.PivotGrid.ServerMode.Queryable;
using System;

namespace DevExpress.DashboardCommon.Native {
    using DataProcessing = global::DevExpress.DataProcessing;
    /// <summary>
    /// Last accepts no operands at all, since both its minimum and maximum are zero.
    /// </summary>
    public class DashboardWindowLastFunction : DashboardIndexWindowFunctionBase {
        public override string Name {
            get { return "Last"; }
        }
        public override int MinOperandCount {
            get { return 0; }
        }
        public override int MaxOperandCount {
            get { return 0; }
        }
        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionLast; }
        }
    }

    /// <summary>
    /// Every window aggregate takes exactly three operands. Derived classes only choose a name, an
    /// aggregation and a description.
    /// </summary>
    public abstract class DashboardWindowAggregateFunctionBase : DashboardWindowSummaryLevelAggregationFunctionBase {
        public override int MinOperandCount { get { return 3; } }
        public override int MaxOperandCount { get { return 3; } }
    }

    /// <summary>
    /// WindowCount maps to the Count aggregation; WindowCountDistinct below is a separate function
    /// with its own aggregation.
    /// </summary>
    public class DashboardWindowCountFunction : DashboardWindowAggregateFunctionBase {
        public override string Name { get { return "WindowCount"; } }
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Count; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowCount; }
        }
    }
    public class DashboardWindowSumFunction : DashboardWindowAggregateFunctionBase {
        public override string Name { get { return "WindowSum"; } }
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Sum; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowSum; }
        }
    }
    public class DashboardWindowMinFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Min; } }
        public override string Name { get { return "WindowMin"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowMin; }
        }
    }
    public class DashboardWindowMaxFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Max; } }
        public override string Name { get { return "WindowMax"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowMax; }
        }
    }
    /// <summary>
    /// The Average member of the aggregation enum backs the function named WindowAvg; the two
    /// spellings differ.
    /// </summary>
    public class DashboardWindowAvgFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Average; } }
        public override string Name { get { return "WindowAvg"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowAvg; }
        }
    }
    /// <summary>
    /// WindowStdDev and WindowStdDevp differ only by the trailing p. Each must stay paired with its
    /// own StdDev or StdDevp aggregation.
    /// </summary>
    public class DashboardWindowStdDevFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.StdDev; } }
        public override string Name { get { return "WindowStdDev"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowStdDev; }
        }
    }
    public class DashboardWindowStdDevpFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.StdDevp; } }
        public override string Name { get { return "WindowStdDevp"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowStdDevp; }
        }
    }
    /// <summary>
    /// The same pairing applies to WindowVar with Var and WindowVarp with Varp.
    /// </summary>
    public class DashboardWindowVarFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Var; } }
        public override string Name { get { return "WindowVar"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowVar; }
        }
    }
    public class DashboardWindowVarpFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Varp; } }
        public override string Name { get { return "WindowVarp"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowVarp; }
        }
    }
    public class DashboardWindowCountDistinctFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.CountDistinct; } }
        public override string Name { get { return "WindowCountDistinct"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowCountDistinct; }
        }
    }
    /// <summary>
    /// Median and Mode are handled like the other aggregates here: three operands each.
    /// </summary>
    public class DashboardWindowMedianFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Median; } }
        public override string Name { get { return "WindowMedian"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowMedian; }
        }
    }
    public class DashboardWindowModeFunction : DashboardWindowAggregateFunctionBase {
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Mode; } }
        public override string Name { get { return "WindowMode"; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionWindowMode; }
        }
    }

    /// <summary>
    /// Running functions take exactly one operand, unlike the three of the window aggregates. Each
    /// exposes its name through an internal FunctionName constant, so code elsewhere in the
    /// assembly can use the name without creating an instance.
    /// </summary>
    public class DashboardWindowRunningAvgFunction : DashboardWindowSummaryLevelAggregationFunctionBase {
        internal const string FunctionName = "RunningAvg";

        /// <summary>
        /// RunningAvg uses the same Average aggregation as WindowAvg.
        /// </summary>
        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Average; } }
        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRunningAvg; }
        }
    }
    /// <summary>
    /// RunningCount, RunningMax, RunningMin and RunningSum follow the same pattern, each with the
    /// matching aggregation.
    /// </summary>
    public class DashboardWindowRunningCountFunction : DashboardWindowSummaryLevelAggregationFunctionBase {
        internal const string FunctionName = "RunningCount";

        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Count; } }
        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRunningCount; }
        }
    }
    public class DashboardWindowRunningMaxFunction : DashboardWindowSummaryLevelAggregationFunctionBase {
        internal const string FunctionName = "RunningMax";

        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Max; } }
        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRunningMax; }
        }
    }
    public class DashboardWindowRunningMinFunction : DashboardWindowSummaryLevelAggregationFunctionBase {
        internal const string FunctionName = "RunningMin";

        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Min; } }
        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRunningMin; }
        }
    }
    public class DashboardWindowRunningSumFunction : DashboardWindowSummaryLevelAggregationFunctionBase {
        internal const string FunctionName = "RunningSum";

        protected override DataProcessing.AggregationType AggregationType { get { return DataProcessing.AggregationType.Sum; } }
        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRunningSum; }
        }
    }

    /// <summary>
    /// Within this file the five rank classes differ only in their name and description; all of
    /// them accept one or two operands.
    /// </summary>
    public class DashboardWindowCompetitionRankFunction : DashboardWindowRankFunction {
        public override string Name { get { return "RankCompetition"; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 2; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRankCompetition; }
        }
    }
    public class DashboardWindowDenseRankFunction : DashboardWindowRankFunction {
        public override string Name { get { return "RankDense"; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 2; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRankDense; }
        }
    }
    public class DashboardWindowUniqueRankFunction : DashboardWindowRankFunction {
        public override string Name { get { return "RankUnique"; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 2; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRankUnique; }
        }
    }
    public class DashboardWindowModifiedRankFunction : DashboardWindowRankFunction {
        public override string Name { get { return "RankModified"; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 2; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRankModified; }
        }
    }
    public class DashboardWindowPercentileRankFunction : DashboardWindowRankFunction {
        public override string Name { get { return "RankPercentile"; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 2; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionRankPercentile; }
        }
    }

    /// <summary>
    /// Rank functions add a custom validation step and a fixed int result on top of the argument
    /// function base.
    /// </summary>
    public abstract class DashboardWindowRankFunction : DashboardWindowSummaryLevelArgumentFunctionBase, ICustomFunctionCustomValidatable {
        Validity ICustomFunctionCustomValidatable.Validate(FunctionOperator func) {
            // Only a call with exactly three operands is checked; any other count is accepted at
            // this point.
            if(func.Operands.Count == 3) {
                // The third operand must be a constant that holds a string. Any other operand kind
                // or value type gives null here, and the check fails.
                var sortDirection = (func.Operands[2] as OperandValue)?.Value as string;

                // The comparison goes through ToLower, so "ASC" and "Desc" pass while "ascending"
                // fails.
                if(sortDirection == null || (sortDirection.ToLower() != "asc" && sortDirection.ToLower() != "desc")) {
                    // The error names the function, lists the allowed words as asc'|'desc, and
                    // points at operand index 2.
                    return Validity.Invalid(DevExpress.Data.PivotGrid.ErrorId.UnexpectedFunctionOperand, Name,
                        string.Format("{0}'|'{1}", "asc", "desc"), 2);
                }
            }

            return Validity.Valid;
        }

        /// <summary>
        /// A rank is an int whatever the operand types are.
        /// </summary>
        public override Type ResultType(params Type[] operands) {
            return typeof(int);
        }
    }
    public class DashboardWindowTotalFunction : DashboardWindowSummaryLevelArgumentFunctionBase {
        internal const string FunctionName = "Total";

        public override string Name { get { return FunctionName; } }
        public override int MinOperandCount { get { return 1; } }
        public override int MaxOperandCount { get { return 1; } }

        protected override DashboardStringId LocalizationStringId {
            get { return DashboardStringId.FunctionDescriptionTotal; }
        }

        /// <summary>
        /// The result keeps the operand's type: a Total over a decimal value yields decimal.
        /// </summary>
        public override Type ResultType(params Type[] operands) {
            return operands[0];
        }
        /// <summary>
        /// The first argument is evaluated at Total level and any other index at Default. With the
        /// single operand Total accepts, only index 0 occurs.
        /// </summary>
        protected override CriteriaCalculationLevel GetArgumentType(int index) {
            return index == 0 ? CriteriaCalculationLevel.Total : CriteriaCalculationLevel.Default;
        }
    }
}
