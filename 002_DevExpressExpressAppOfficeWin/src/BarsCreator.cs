/*
 * Exposes a bar-manager factory that is hidden from the designer property grid and IntelliSense
 * and forwards unchanged to RichTextBarsCreator.CreateBarManager.
 */
using System.ComponentModel;
using DevExpress.XtraBars;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.UI;

namespace DevExpress.ExpressApp.Office.Win {
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class BarsCreator {
		public static BarManager CreateBarManager(RichEditControl richEditControl, RichEditToolbarType richEditToolbarType) {
			return RichTextBarsCreator.CreateBarManager(richEditControl, richEditToolbarType);
		}
	}
}
