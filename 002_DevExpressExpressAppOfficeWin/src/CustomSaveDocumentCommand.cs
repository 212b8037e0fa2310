/*
 * Turns Save in a rich-edit control into a hand-off: the command's control copies its OpenXML
 * bytes into a separate parent editor, which is then flagged modified, while the source is marked
 * unmodified.
 */
using System;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Model;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Layout.Export;
using DevExpress.Printing;
using DevExpress.Export;
using DevExpress.XtraPrinting;
using DevExpress.Utils.Export;
using DevExpress.Utils;
using DevExpress.XtraRichEdit.Internal;

namespace DevExpress.ExpressApp.Office.Win {
	public class CustomSaveDocumentCommand : SaveDocumentCommand {
		RichEditControl parentRichEditControl;
		public CustomSaveDocumentCommand(IRichEditControl control, RichEditControl parentRichEditControl)
			: base(control) {
			this.parentRichEditControl = parentRichEditControl;
		}
		protected override void ExecuteCore() {
			RichEditControl richEditControl = (RichEditControl)Control;
			parentRichEditControl.OpenXmlBytes = richEditControl.OpenXmlBytes;
			// The parent's flag is queued to run later on its thread, but the source's flag is
			// cleared at once.
			parentRichEditControl.BeginInvoke((Action)(() => {
				parentRichEditControl.Modified = true;
			}));
			richEditControl.Modified = false;
		}
	}
}
