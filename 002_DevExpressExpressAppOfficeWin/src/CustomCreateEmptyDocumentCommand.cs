/*
 * Disables the spreadsheet's create-empty-document command whenever the underlying
 * SpreadsheetControl is read-only, after letting the base command set the rest of its UI state.
 */
using DevExpress.ExpressApp;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.ExpressApp.Office;

namespace DevExpress.ExpressApp.Office.Win {
    public class CustomCreateEmptyDocumentCommand : CreateEmptyDocumentCommand {
        public CustomCreateEmptyDocumentCommand(ISpreadsheetControl control)
            : base(control) {
        }
        public override void UpdateUIState(DevExpress.Utils.Commands.ICommandUIState state) {
            base.UpdateUIState(state);
            SpreadsheetControl spreadsheetControl = Control as SpreadsheetControl;
            // A control of another type gives null here and keeps whatever state the base call
            // set.
            if(spreadsheetControl != null && spreadsheetControl.ReadOnly) {
                state.Enabled = false;
            }
        }
    }
}
