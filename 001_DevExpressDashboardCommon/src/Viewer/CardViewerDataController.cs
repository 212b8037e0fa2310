/*
 * Builds card data lazily: GetCardLayoutData walks the axis points and card models, and
 * CreateCardData reads the actual and target values, derives three variations from them, stores
 * one tuple per element kind, lets the optional callback adjust every tuple, and wraps them in a
 * CardLayoutData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
namespace DevExpress.DashboardCommon.Viewer {
	/// <summary>
	/// Turns the data into cards: one per card model and series axis point (or one per model without
	/// series dimensions). Each card holds a tuple per element kind, keyed by the kind's name; the
	/// variations compare the actual value with the target.
	/// </summary>
	public class CardViewerDataController {
		readonly MultiDimensionalData data;
		readonly CardDashboardItemViewModel viewModel;
		public CardViewerDataController(MultiDimensionalData data, CardDashboardItemViewModel viewModel, bool drilledDown, bool isDesignMode) {
			this.data = data;
			this.viewModel = viewModel;
		}
		public bool IsDataReduced { get { return data != null && data.IsDataReduced; } }
		public IEnumerable<CardLayoutData> GetCardLayoutData(Action<CardElementTuple> customizeTuple) {
			if(data == null)
				yield break;
			// Without series dimensions a single null point is used, so each card model yields
			// exactly one card; with them, cards come grouped by point.
			IList<AxisPoint> points = viewModel.HasSeriesDimensions ? data.GetAxisPointsByDimensionId(viewModel.SeriesDimensionId) : new AxisPoint[] { null };
			foreach(AxisPoint point in points)
				foreach(CardViewModel card in viewModel.Cards)
					yield return CreateCardData(point, card, customizeTuple);
		}
		CardLayoutData CreateCardData(AxisPoint point, CardViewModel card, Action<CardElementTuple> customizeTuple) {
			object actual = data.GetValue(point, card.ID), target = data.GetValue(point, card.TargetID);
			double? actualNumber = ToDouble(actual), targetNumber = ToDouble(target);
			double? absolute = actualNumber - targetNumber;
			// Dividing by the target's magnitude makes the sign follow the difference: actual 80
			// and target -100 give absolute 180 and percent 1.8. A zero or missing target gives
			// null.
			double? percent = targetNumber.HasValue && targetNumber != 0 ? absolute / Math.Abs(targetNumber.Value) : null;
			// A null target compares unequal to 0, but the lifted division then yields null
			// anyway.
			double? percentOfTarget = targetNumber != 0 ? actualNumber / targetNumber : null;
			var tuples = new Dictionary<string, CardElementTuple>();
			Add(tuples, CardRowDataElementType.Title, point == null ? card.Title : point.Value, point == null ? card.Title : point.DisplayText);
			Add(tuples, CardRowDataElementType.Subtitle, card.Title, point == null ? string.Empty : card.Title);
			Add(tuples, CardRowDataElementType.ActualValue, actual, Format(actual, card.ValueFormat));
			Add(tuples, CardRowDataElementType.TargetValue, target, Format(target, card.ValueFormat));
			// Lifted comparisons with a null absolute are false, so a missing actual or target
			// gives no arrow and IsGood false.
			IndicatorType indicator = absolute > 0 ? IndicatorType.UpArrow : absolute < 0 ? IndicatorType.DownArrow : IndicatorType.None;
			foreach(CardElementTuple tuple in new[] {
				Add(tuples, CardRowDataElementType.AbsoluteVariation, absolute, Format(absolute, card.ValueFormat)),
				Add(tuples, CardRowDataElementType.PercentVariation, percent, Format(percent, "P2")),
				Add(tuples, CardRowDataElementType.PercentOfTarget, percentOfTarget, Format(percentOfTarget, "P2")) }) {
				tuple.IndicatorType = indicator;
				tuple.IsGood = absolute >= 0;
			}
			// Runs after all seven tuples exist, so the callback sees the final values and display
			// texts.
			if(customizeTuple != null)
				foreach(CardElementTuple tuple in tuples.Values)
					customizeTuple(tuple);
			return new CardLayoutData(tuples, card.Layout, card.ID, point == null ? new object[0] : new[] { point.Value });
		}
		static CardElementTuple Add(Dictionary<string, CardElementTuple> tuples, CardRowDataElementType type, object value, string displayText) {
			var tuple = new CardElementTuple { Value = value, DisplayText = displayText };
			tuples.Add(type.ToString(), tuple);
			return tuple;
		}
		static double? ToDouble(object value) {
			// Strings and DBNull become null instead of reaching Convert, which would throw
			// FormatException on non-numeric text.
			return value == null || value is DBNull || value is string ? null : (double?)Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
		static string Format(object value, string format) {
			IFormattable formattable = value as IFormattable;
			// Null, including a null double?, goes to Convert.ToString, which returns an empty
			// string.
			return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
}
