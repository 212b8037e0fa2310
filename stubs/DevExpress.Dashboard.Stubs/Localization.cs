// Stand-in for the dashboard library's localizer: the English texts of captions, function descriptions and messages.
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress {
	public static class AssemblyInfo {
		public const string SRAssemblyDashboardWin = "DevExpress.DashboardWin";
		public const string SRAssemblyDashboardWinDesign = "DevExpress.DashboardWin.Design";
	}
}
namespace DevExpress.DashboardCommon {
	// Description texts are looked up by key; no resource exists here, so the key itself is the description.
	[System.AttributeUsage(System.AttributeTargets.All)]
	public class DevExpressDashboardCoreLocalizedDescriptionAttribute : DescriptionAttribute {
		public DevExpressDashboardCoreLocalizedDescriptionAttribute(string key) : base(key) { }
	}
}
namespace DevExpress.DashboardCommon.Localization {
	public enum DashboardStringId {
		DateFilterDisplayTextPattern, DefaultNameDateFilterItem, DescriptionItemDimension, MessageWrongDateTimePeriodName,
		DifferenceCalculationMeasureCaptionFormatString, MovingCalculationMeasureCaptionFormatString, PercentOfTotalCalculationMeasureCaptionFormatString,
		RankCalculationMeasureCaptionFormatString, RunningTotalCalculationMeasureCaptionFormatString,
		FunctionCategoryAdvanced, FunctionCategoryWindow,
		FunctionDescriptionFirst, FunctionDescriptionIndex, FunctionDescriptionLast, FunctionDescriptionLookup, FunctionDescriptionSize, FunctionDescriptionTotal,
		FunctionDescriptionRankCompetition, FunctionDescriptionRankDense, FunctionDescriptionRankModified, FunctionDescriptionRankPercentile, FunctionDescriptionRankUnique,
		FunctionDescriptionRunningAvg, FunctionDescriptionRunningCount, FunctionDescriptionRunningMax, FunctionDescriptionRunningMin, FunctionDescriptionRunningSum,
		FunctionDescriptionWindowAvg, FunctionDescriptionWindowCount, FunctionDescriptionWindowCountDistinct, FunctionDescriptionWindowMax, FunctionDescriptionWindowMedian,
		FunctionDescriptionWindowMin, FunctionDescriptionWindowMode, FunctionDescriptionWindowStdDev, FunctionDescriptionWindowStdDevp, FunctionDescriptionWindowSum,
		FunctionDescriptionWindowVar, FunctionDescriptionWindowVarp,
		FunctionDescriptionWindowDefinition, FunctionDescriptionWindowDefinitionPartitionBy, FunctionDescriptionWindowDefinitionOrderBy,
		FunctionDescriptionWindowDefinitionOrderAsc, FunctionDescriptionWindowDefinitionOrderDesc
	}
	public static class DashboardLocalizer {
		static readonly Dictionary<DashboardStringId, string> texts = new Dictionary<DashboardStringId, string> {
			{ DashboardStringId.DateFilterDisplayTextPattern, "Display Text Pattern" },
			{ DashboardStringId.DefaultNameDateFilterItem, "Date Filter" },
			{ DashboardStringId.DescriptionItemDimension, "Dimension" },
			{ DashboardStringId.MessageWrongDateTimePeriodName, "The specified name does not match the name of any date-time period." },
			{ DashboardStringId.DifferenceCalculationMeasureCaptionFormatString, "Difference of {0}" },
			{ DashboardStringId.MovingCalculationMeasureCaptionFormatString, "Moving Calculation of {0}" },
			{ DashboardStringId.PercentOfTotalCalculationMeasureCaptionFormatString, "Percent of Total of {0}" },
			{ DashboardStringId.RankCalculationMeasureCaptionFormatString, "Rank of {0}" },
			{ DashboardStringId.RunningTotalCalculationMeasureCaptionFormatString, "Running Total of {0}" },
			{ DashboardStringId.FunctionCategoryAdvanced, "Advanced" },
			{ DashboardStringId.FunctionCategoryWindow, "Window" },
			{ DashboardStringId.FunctionDescriptionFirst, "The index of the first row in the window." },
			{ DashboardStringId.FunctionDescriptionIndex, "The index of the current row in the window." },
			{ DashboardStringId.FunctionDescriptionLast, "The index of the last row in the window." },
			{ DashboardStringId.FunctionDescriptionLookup, "The value of the expression in the row at the given offset from the current row." },
			{ DashboardStringId.FunctionDescriptionSize, "The number of rows in the window." },
			{ DashboardStringId.FunctionDescriptionTotal, "The total of the expression over the window." },
			{ DashboardStringId.FunctionDescriptionRankCompetition, "Competition rank: equal values share a rank and the next rank is skipped." },
			{ DashboardStringId.FunctionDescriptionRankDense, "Dense rank: equal values share a rank and no rank is skipped." },
			{ DashboardStringId.FunctionDescriptionRankModified, "Modified competition rank: equal values share the last of their ranks." },
			{ DashboardStringId.FunctionDescriptionRankPercentile, "Percentile rank of the value in the window." },
			{ DashboardStringId.FunctionDescriptionRankUnique, "Unique rank: every row gets its own rank." },
			{ DashboardStringId.FunctionDescriptionRunningAvg, "The running average from the first row to the current one." },
			{ DashboardStringId.FunctionDescriptionRunningCount, "The running count from the first row to the current one." },
			{ DashboardStringId.FunctionDescriptionRunningMax, "The running maximum from the first row to the current one." },
			{ DashboardStringId.FunctionDescriptionRunningMin, "The running minimum from the first row to the current one." },
			{ DashboardStringId.FunctionDescriptionRunningSum, "The running sum from the first row to the current one." },
			{ DashboardStringId.FunctionDescriptionWindowAvg, "The average over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowCount, "The count over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowCountDistinct, "The count of distinct values over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowMax, "The maximum over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowMedian, "The median over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowMin, "The minimum over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowMode, "The most frequent value over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowStdDev, "The sample standard deviation over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowStdDevp, "The population standard deviation over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowSum, "The sum over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowVar, "The sample variance over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowVarp, "The population variance over the rows between two offsets." },
			{ DashboardStringId.FunctionDescriptionWindowDefinition, "Defines the window of a calculation: w(expression, partitionBy(...), orderBy(...))." },
			{ DashboardStringId.FunctionDescriptionWindowDefinitionPartitionBy, "The dimensions that split the rows into windows." },
			{ DashboardStringId.FunctionDescriptionWindowDefinitionOrderBy, "The order of rows within a window." },
			{ DashboardStringId.FunctionDescriptionWindowDefinitionOrderAsc, "Ascending order." },
			{ DashboardStringId.FunctionDescriptionWindowDefinitionOrderDesc, "Descending order." },
		};
		/// <summary>
		/// Every id maps to one fixed English text, whatever the current culture. The library's
		/// localizer returns text from the active localizer, which can be replaced or translated.
		/// </summary>
		public static string GetString(DashboardStringId id) {
			return texts[id];
		}
	}
	// Keys of property descriptions.
	public static class DashboardCoreLocalizer {
		public const string DifferenceCalculationDifferenceType = "DifferenceCalculationDifferenceType";
		public const string DifferenceCalculationTarget = "DifferenceCalculationTarget";
		public const string MovingCalculationNextValuesCount = "MovingCalculationNextValuesCount";
		public const string MovingCalculationPreviousValuesCount = "MovingCalculationPreviousValuesCount";
		public const string MovingCalculationSummaryType = "MovingCalculationSummaryType";
		public const string RankCalculationRankOrder = "RankCalculationRankOrder";
		public const string RankCalculationRankType = "RankCalculationRankType";
		public const string RunningTotalCalculationSummaryType = "RunningTotalCalculationSummaryType";
	}
}
