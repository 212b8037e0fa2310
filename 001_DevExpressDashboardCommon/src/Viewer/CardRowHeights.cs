/*
 * Holds each row's height and deepest descent in the card's row order, as built by
 * CardMeasurer.GetRowHeights.
 */
using System.Collections.Generic;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardRowHeights {
		IList<int> rowHeights;
		IList<int> rowMaxDescents;
		public IList<int> Heights { get { return rowHeights; } }
		public IList<int> RowMaxDescents { get { return rowMaxDescents; } }
		public CardRowHeights(IList<int> rowHeights, IList<int> rowMaxDescents) {
			this.rowHeights = rowHeights;
			this.rowMaxDescents = rowMaxDescents;
		}
	}
}
