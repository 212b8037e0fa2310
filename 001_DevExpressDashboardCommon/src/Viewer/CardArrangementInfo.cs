/*
 * Holds the result of one card grid layout pass: cell and card sizes, total column and row counts,
 * scrollable size, and leftover pixels.
 */
using System.Drawing;
namespace DevExpress.DashboardCommon.Viewer {
	public class CardArrangementInfo {
		public Size CellSize { get; set; }
		public int AllColumnCount { get; set; }
		public int AllRowCount { get; set; }
		public Size CardActualSize { get; set; }
		public Size VirtualSize { get; set; }
		/// <summary>
		/// Leftover pixels in the client area that CalcCardBounds spreads as one-pixel shifts
		/// across the leading columns and rows.
		/// </summary>
		public int HorizontalRemainder { get; set; }
		public int VerticalRemainder { get; set; }
	}
}
