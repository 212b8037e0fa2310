using System.Collections.Generic;
using System.Drawing;
namespace DevExpress.DashboardCommon.Viewer {
	public class ElementSize {
		public Size Size { get; private set; }
		public int Descent { get; private set; }
		public ElementSize(Size size, int descent) {
			this.Size = size;
			this.Descent = descent;
		}
	}
	public class RowSizes {
		public IList<ElementSize> ElementSizes { get { return sizes; } }
		IList<ElementSize> sizes = new List<ElementSize>();
	}
	public class CardContentSize {
		public IList<RowSizes> RowContentSizes { get { return rowContentSizes; } }
		IList<RowSizes> rowContentSizes = new List<RowSizes>();
	}
}
