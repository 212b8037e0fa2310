/*
 * Holds one card's data: element tuples by id, its layout model, measure id and selection values.
 * Card views use it for hit results and for highlight matching.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.DashboardCommon.ViewModel;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardLayoutData : IValuesProvider {
		readonly Dictionary<string, CardElementTuple> data;
		CardLayoutViewModel cardModel;
		string measureId;
		IList selectionValues;
		public CardLayoutViewModel CardModel {
			get {
				return cardModel; 
			}
			set {
				cardModel = value;
			}
		}
		public string MeasureID { get { return measureId; } }
		public IList SelectionValues { get { return selectionValues; } }
		public CardLayoutData(Dictionary<string, CardElementTuple> cardElementData, CardLayoutViewModel cardModel, string measureId, IList selectionValues) {
			this.cardModel = cardModel;
			this.data = cardElementData;
			this.measureId = measureId;
			this.selectionValues = selectionValues;
		}
		/// <summary>
		/// Uses the dictionary indexer, so an unknown id throws KeyNotFoundException. CardMeasurer
		/// looks elements up by their value type name.
		/// </summary>
		public CardElementTuple GetCardElementTuple(string id) {
			return data[id];
		}
	}
	/// <summary>
	/// Mutable so that display-text handlers can change a value or text after it is built.
	/// </summary>
	public class CardElementTuple {
		public object Value { get; set; }
		public DevExpress.DashboardCommon.Data.SparklineTooltipValues SparklineTooltipValues { get; set; }
		public string DisplayText { get; set; }
		public IndicatorType IndicatorType { get; set; }
		public bool IsGood { get; set; }
	}
}
