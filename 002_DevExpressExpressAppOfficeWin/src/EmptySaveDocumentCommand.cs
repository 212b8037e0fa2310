/*
 * Rich-edit save command with an empty ExecuteCore, so running it skips SaveDocumentCommand's own
 * save step while everything else is inherited from the base class.
 */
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
	public class EmptySaveDocumentCommand : SaveDocumentCommand {
		public EmptySaveDocumentCommand(IRichEditControl control)
			: base(control) {
		}
		protected override void ExecuteCore() {
		}
	}
}
