/*
 * Exposes one card element to CustomDisplayText handlers; its setters write straight through to
 * the element, so changes reach measuring and drawing.
 */
using System;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardDisplayTextEventArgs : EventArgs {
		CardElementTuple tuple;
		public string DisplayText { get {return tuple.DisplayText ; } set { tuple.DisplayText = value; } }
		public object Value { get { return tuple.Value; } set { tuple.Value = value; } }
		public CardDisplayTextEventArgs(CardElementTuple tuple) {
			this.tuple = tuple;
		}
	}
}
