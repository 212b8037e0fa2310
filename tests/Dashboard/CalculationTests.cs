/*
 * Tests for dashboard measure calculations and the window functions behind them. CalculationTests
 * round-trips each calculation kind and each dashboard item's window definition through XML,
 * checks that the reloaded copy is equal and yields the expected window criteria over [Sales], and
 * checks change notification, Clone, Assign and automatic number formats. WindowFunctionTests
 * checks the window-function set: names, operand counts and result types. It also covers argument
 * validation for w(...) and rank direction, flattening of expandableargs, and resolution of
 * lastin. Reload and Criteria are the shared helpers; no test depends on another's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.Data.Filtering;
using DevExpress.PivotGrid.CriteriaVisitors;
using Xunit;

namespace Syderex.Tests.Dashboard {
	public class CalculationTests {
		/// <summary>
		/// Acts as both the calculation's context and that context's change service, so every
		/// change notification a calculation raises lands in Changes, where tests count it and
		/// inspect its reason and sender.
		/// </summary>
		class ChangeLog : IMeasureCalculationContext, IChangeService {
			public readonly List<ChangedEventArgs> Changes = new List<ChangedEventArgs>();
			public IChangeService ChangeService { get { return this; } }
			public void OnChanged(ChangedEventArgs e) { Changes.Add(e); }
		}
		/// <summary>
		/// The saved element is placed inside a Measure element and read back from that wrapper,
		/// giving a new instance built only from the XML.
		/// </summary>
		static MeasureCalculation Reload(MeasureCalculation calculation) {
			return MeasureCalculation.CreateFromXml(new XElement("Measure", calculation.SaveToXml()));
		}
		/// <summary>
		/// Builds the window criteria over the operand [Sales] and renders it as text, so expected
		/// strings compare directly.
		/// </summary>
		static string Criteria(MeasureCalculation calculation) {
			return ((IWindowCalculation)calculation).GetWindowCriteria(new OperandProperty("Sales")).ToString();
		}

		[Fact]
		public void CalculationsSurviveXmlAndGiveWindowCriteriaAndCaption() {
			// Each case pairs a non-default calculation with its expected criteria. Average maps
			// to RunningAvg, but StdDev comes out as WindowStdDev from First() to offset 0; 3
			// previous and 1 next values become offsets -3 and 1.
			var cases = new Tuple<MeasureCalculation, string>[] {
				Tuple.Create<MeasureCalculation, string>(new RankCalculation { RankType = RankType.Dense, RankOrder = RankOrder.Descending }, "RankDense([Sales], 'desc')"),
				Tuple.Create<MeasureCalculation, string>(new RunningTotalCalculation { SummaryType = SummaryType.Average }, "RunningAvg([Sales])"),
				Tuple.Create<MeasureCalculation, string>(new RunningTotalCalculation { SummaryType = SummaryType.StdDev }, "WindowStdDev([Sales], First(), 0)"),
				Tuple.Create<MeasureCalculation, string>(new PercentOfTotalCalculation(), "ToDouble([Sales]) / Total([Sales])"),
				Tuple.Create<MeasureCalculation, string>(new DifferenceCalculation { Target = DifferenceTarget.Next }, "[Sales] - Lookup([Sales], 1)"),
				Tuple.Create<MeasureCalculation, string>(new DifferenceCalculation { DifferenceType = DifferenceType.Percentage, Target = DifferenceTarget.First },
					"ToDouble([Sales] - Lookup([Sales], First())) / Lookup([Sales], First())"),
				Tuple.Create<MeasureCalculation, string>(new MovingCalculation { SummaryType = SummaryType.Max, PreviousValuesCount = 3, NextValuesCount = 1 }, "WindowMax([Sales], -3, 1)"),
			};
			foreach(var c in cases) {
				MeasureCalculation loaded = Reload(c.Item1);
				// Equality after reload shows the set properties survived. The criteria is taken
				// from the loaded copy, so it reflects the restored values.
				Assert.Equal(c.Item1, loaded);
				Assert.Equal(c.Item2, Criteria(loaded));
			}
			// Captions differ by kind: rank gives "Rank of Sales", moving gives "Moving
			// Calculation of Sales".
			Assert.Equal("Rank of Sales", ((IWindowCalculation)new RankCalculation()).ConstructName("Sales"));
			Assert.Equal("Moving Calculation of Sales", ((IWindowCalculation)new MovingCalculation()).ConstructName("Sales"));
		}
		[Fact]
		public void DefaultCalculationsWriteNoAttributesAndUnknownXmlGivesNone() {
			var defaults = new MeasureCalculation[] { new RankCalculation(), new RunningTotalCalculation(), new PercentOfTotalCalculation(), new DifferenceCalculation(), new MovingCalculation() };
			foreach(MeasureCalculation calculation in defaults) {
				// Default values write no attributes yet reload equal, so defaults are restored
				// from the absence of attributes.
				Assert.False(calculation.SaveToXml().HasAttributes);
				Assert.Equal(calculation, Reload(calculation));
			}
			// A default rank is competition ranking in ascending order.
			Assert.Equal("RankCompetition([Sales], 'asc')", Criteria(new RankCalculation()));
			// An unrecognised child element yields null rather than a calculation.
			Assert.Null(MeasureCalculation.CreateFromXml(new XElement("Measure", new XElement("Unknown"))));
		}
		[Fact]
		public void ChangesReachTheContextOnceAndCloneAndAssignCopy() {
			var log = new ChangeLog();
			var moving = new MovingCalculation { Context = log };
			moving.PreviousValuesCount = 5;
			// The repeated assignment of 5 raises no second change, so the two counted changes are
			// the first PreviousValuesCount and the SummaryType.
			moving.PreviousValuesCount = 5;
			moving.SummaryType = SummaryType.Min;
			Assert.Equal(2, log.Changes.Count);
			Assert.All(log.Changes, e => Assert.Equal(ChangeReason.ClientData, e.Reason));
			Assert.Same(moving, log.Changes[0].Context);
			// Clone gives a separate, equal instance and adds nothing to the log, since the count
			// only moves from 2 to 3 with Assign below.
			MeasureCalculation clone = moving.Clone();
			Assert.NotSame(moving, clone);
			Assert.Equal(moving, clone);
			var target = new MovingCalculation { Context = log };
			target.Assign(moving);
			Assert.Equal(5, target.PreviousValuesCount);
			// Assign reports one change for the whole copy.
			Assert.Equal(3, log.Changes.Count);
			// Calculations of different kinds are not equal.
			Assert.NotEqual<MeasureCalculation>(new RankCalculation(), new RunningTotalCalculation());
		}
		[Fact]
		public void AutoFormatFollowsTheKindOfResult() {
			// Percentile rank formats as percent with 2 decimals; a plain rank formats as a whole
			// number.
			DataItemNumericFormat percentile = new RankCalculation { RankType = RankType.Percentile }.GetAutoFormat();
			Assert.Equal(DataItemNumericFormatType.Percent, percentile.FormatType);
			Assert.Equal(2, percentile.Precision);
			DataItemNumericFormat rank = new RankCalculation().GetAutoFormat();
			Assert.Equal(DataItemNumericFormatType.Number, rank.FormatType);
			Assert.Equal(0, rank.Precision);
			Assert.Equal(DataItemNumericFormatType.Percent, new DifferenceCalculation { DifferenceType = DifferenceType.Percentage }.GetAutoFormat().FormatType);
			// Absolute difference and moving calculations return no automatic format.
			Assert.Null(new DifferenceCalculation().GetAutoFormat());
			Assert.Null(new MovingCalculation().GetAutoFormat());
		}
		[Fact]
		public void WindowDefinitionsMapTheirModeAndSurviveXml() {
			// The chart's Series mode maps onto the internal Axis2 mode; XML saves and restores
			// the public mode.
			var chart = new ChartWindowDefinition { DefinitionMode = ChartWindowDefinitionMode.Series };
			Assert.Equal(WindowDefinitionMode.Axis2, chart.DefinitionModeInternal);
			var loaded = (ChartWindowDefinition)MeasureCalculationWindowDefinition.CreateFromXml(new XElement("Window", chart.SaveToXml()));
			Assert.Equal(ChartWindowDefinitionMode.Series, loaded.DefinitionMode);
			// Clone returns the base type, so the cast recovers the grid definition before its
			// mode is checked.
			var grid = (GridWindowDefinition)new GridWindowDefinition { DefinitionMode = GridWindowDefinitionMode.Columns }.Clone();
			Assert.Equal(GridWindowDefinitionMode.Columns, grid.DefinitionMode);
		}
		[Fact]
		public void DefaultWindowModesWriteNoAttributesAndReloadTheSame() {
			var definitions = new MeasureCalculationWindowDefinition[] { new CardWindowDefinition(), new ChartWindowDefinition(), new GridWindowDefinition(), new PieWindowDefinition(), new GaugeWindowDefinition() };
			foreach(MeasureCalculationWindowDefinition definition in definitions) {
				XElement xml = definition.SaveToXml();
				Assert.False(xml.HasAttributes);
				MeasureCalculationWindowDefinition loaded = MeasureCalculationWindowDefinition.CreateFromXml(new XElement("Window", xml));
				// CreateFromXml restores the concrete definition type even though a default
				// definition writes no attributes.
				Assert.IsType(definition.GetType(), loaded);
				Assert.Equal(definition.DefinitionModeInternal, loaded.DefinitionModeInternal);
			}
			// Default modes: pie shows Series, card shows Cards.
			Assert.Equal(PieWindowDefinitionMode.Series, new PieWindowDefinition().DefinitionMode);
			Assert.Equal(CardWindowDefinitionMode.Cards, new CardWindowDefinition().DefinitionMode);
		}
	}

	public class WindowFunctionTests {
		static CriteriaOperator Parse(string text) {
			return CriteriaOperator.Parse(text);
		}
		[Fact]
		public void CatalogueGivesNamesOperandCountsAndResultTypes() {
			var functions = new DashboardWindowFunctionBase[] { new DashboardWindowDefinitionFunction(), new DashboardWindowDefinitionPartitionByFunction(), new DashboardWindowLookupFunction(),
				new DashboardWindowLastFunction(), new DashboardWindowSumFunction(), new DashboardWindowRunningMinFunction(), new DashboardWindowModifiedRankFunction(), new DashboardWindowTotalFunction() };
			// The three arrays line up by position. For example, w takes exactly 3 operands,
			// partitionBy takes 0 or more (int.MaxValue as the upper bound), and RankModified
			// takes 1 or 2.
			Assert.Equal(new[] { "w", "partitionBy", "Lookup", "Last", "WindowSum", "RunningMin", "RankModified", "Total" }, functions.Select(f => f.Name));
			Assert.Equal(new[] { 3, 0, 2, 0, 3, 1, 1, 1 }, functions.Select(f => f.MinOperandCount));
			Assert.Equal(new[] { 3, int.MaxValue, 2, 0, 3, 1, 2, 1 }, functions.Select(f => f.MaxOperandCount));
			// Result types: sum widens int to long, average gives double, variance keeps decimal,
			// count distinct gives int for strings, and running max keeps DateTime.
			Assert.Equal(typeof(long), new DashboardWindowSumFunction().ResultType(typeof(int)));
			Assert.Equal(typeof(double), new DashboardWindowAvgFunction().ResultType(typeof(int)));
			Assert.Equal(typeof(decimal), new DashboardWindowVarFunction().ResultType(typeof(decimal)));
			Assert.Equal(typeof(int), new DashboardWindowCountDistinctFunction().ResultType(typeof(string)));
			Assert.Equal(typeof(DateTime), new DashboardWindowRunningMaxFunction().ResultType(typeof(DateTime)));
			Assert.Equal(typeof(int), new DashboardWindowPercentileRankFunction().ResultType(typeof(double)));
			Assert.Equal(typeof(object), new DashboardWindowDefinitionOrderByFunction().ResultType());
			var sum = (ICustomFunctionOperatorBrowsableEx)new DashboardWindowSumFunction();
			Assert.Equal(FunctionCategory.Misc, sum.Category);
			Assert.Equal("The sum over the rows between two offsets.", sum.BrowsableOverloads.Single().Description);
			// Evaluate gives null here rather than a sum of 1, 2 and 3.
			Assert.Null(sum.Evaluate(1, 2, 3));
			Assert.Equal("Advanced", new DashboardWindowDefinitionFunction().CategoryString);
			Assert.Equal("Window", new DashboardWindowSumFunction().CategoryString);
			var total = (ICustomFunctionValidatable)new DashboardWindowTotalFunction();
			// Total takes its argument at total level and yields a summary-level result.
			Assert.Equal(CriteriaCalculationLevel.Total, total.GetArgumentLevel(0));
			Assert.Equal(CriteriaCalculationLevel.Summary, total.ResultLevel);
		}
		[Fact]
		public void WindowDefinitionNeedsPartitionByThenOrderBy() {
			var w = (ICustomFunctionCustomValidatable)new DashboardWindowDefinitionFunction();
			// Valid order is the measure, then partitionBy, then orderBy. Swapping the last two
			// fails with a message naming partitionBy; a plain field in place of orderBy fails
			// with a message naming orderBy.
			Assert.True(w.Validate((FunctionOperator)Parse("w(Sum([Sales]), partitionBy([Region]), orderBy([Month]))")).IsValid);
			Validity swapped = w.Validate((FunctionOperator)Parse("w(Sum([Sales]), orderBy([Month]), partitionBy([Region]))"));
			Assert.False(swapped.IsValid);
			Assert.Contains("partitionBy", swapped.Message);
			Assert.Contains("orderBy", w.Validate((FunctionOperator)Parse("w(Sum([Sales]), partitionBy([Region]), [Month])")).Message);
		}
		[Fact]
		public void RankDirectionMustBeAscOrDesc() {
			var rank = (ICustomFunctionCustomValidatable)new DashboardWindowUniqueRankFunction();
			// The direction is optional and matched without case, so 'DESC' passes. 'up' fails
			// with a message naming operand 2, and a field instead of a literal is invalid.
			Assert.True(rank.Validate((FunctionOperator)Parse("RankUnique(Sum([Sales]), 'DESC')")).IsValid);
			Assert.True(rank.Validate((FunctionOperator)Parse("RankUnique(Sum([Sales]))")).IsValid);
			Assert.Equal("The RankUnique function expects 'asc'|'desc' as operand 2.", rank.Validate((FunctionOperator)Parse("RankUnique(Sum([Sales]), 'up')")).Message);
			Assert.False(rank.Validate((FunctionOperator)Parse("RankUnique(Sum([Sales]), [Order])")).IsValid);
		}
		[Fact]
		public void ExpandableArgumentsFlattenAndLastInResolves() {
			// Nulls are dropped and nested expandableargs are flattened recursively: [A], null,
			// expandableargs([B], expandableargs([C])) gives [A], [B], [C].
			IEnumerable<CriteriaOperator> args = ExpandableAgrsFunction.ExpandArgsList(new[] { Parse("[A]"), null, Parse("expandableargs([B], expandableargs([C]))") });
			Assert.Equal(new[] { "[A]", "[B]", "[C]" }, args.Select(a => a.ToString()));
			var lastIn = (FunctionOperator)Parse("lastin([Year], [Quarter], [Month])");
			// Given [Quarter] and [Year], lastin([Year], [Quarter], [Month]) resolves to
			// [Quarter]. That is the last of its arguments found among those given, since [Month]
			// is absent.
			Assert.Equal("[Quarter]", DashboardWindowLastInFunction.ResolveLastInArguments(lastIn, new[] { Parse("[Quarter]"), Parse("[Year]") }).ToString());
		}
	}
}
