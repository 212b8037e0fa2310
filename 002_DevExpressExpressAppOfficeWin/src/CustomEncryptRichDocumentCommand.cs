/*
 * Keeps the base encrypt command's UI state for rich text documents, but disables the command
 * whenever its control is a RichEditControl that is read-only.
 */
using DevExpress.Utils.Commands;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
namespace DevExpress.ExpressApp.Office.Win {
	public class CustomEncryptRichDocumentCommand : EncryptDocumentCommand {
		public CustomEncryptRichDocumentCommand(IRichEditControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			RichEditControl richEditControl = Control as RichEditControl;
			if(richEditControl != null && richEditControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
}
