/*
 * Keeps the base encrypt command's UI state for spreadsheet documents, but disables the command
 * whenever its control is a SpreadsheetControl that is read-only.
 */
using DevExpress.Utils.Commands;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
namespace DevExpress.ExpressApp.Office.Win {
	public class CustomEncryptSpreadsheetDocumentCommand : EncryptDocumentCommand {
		public CustomEncryptSpreadsheetDocumentCommand(ISpreadsheetControl control) : base(control) { }
		public override void UpdateUIState(ICommandUIState state) {
			base.UpdateUIState(state);
			SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
			if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
				state.Enabled = false;
			}
		}
	}
}
