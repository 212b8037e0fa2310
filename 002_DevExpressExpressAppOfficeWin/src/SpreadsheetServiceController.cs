/*
 * Lets application code customize spreadsheet controls and the ribbon form that shows a
 * spreadsheet in a separate window. CreatePreviewForm builds a SpreadsheetRibbonForm and runs
 * SetupSpreadsheetControl on its control. It then raises CustomCreateSpreadsheetRibbonForm so a
 * handler can adjust or replace the form. SetupSpreadsheetControl raises
 * CustomizeSpreadsheetControl and then resets Modified to false, so edits made by handlers are not
 * seen as pending user changes.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Services;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Export;
using System;
using System.Windows.Forms;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.Office.History;
using DevExpress.XtraRichEdit.Services;
using System.Drawing.Printing;
using System.ComponentModel.Design;
using DevExpress.XtraRichEdit.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraRichEdit.Import.OpenDocument;
using DevExpress.ExpressApp.Actions;
using DevExpress.XtraRichEdit.Localization;
using DevExpress.ExpressApp.Win;
using DevExpress.XtraSpreadsheet;

namespace DevExpress.ExpressApp.Office.Win {
	public class CustomSpreadsheetRibbonFormEventArgs : EventArgs {
		public SpreadsheetRibbonForm SpreadsheetRibbonForm { get; set; }
	}
	public class CustomizeSpreadsheetToolbarTypeEventArgs : EventArgs {
		public SpreadsheetToolbarType SpreadsheetToolbarType { get; set; }
	}
	public class CustomizeSpreadsheetEventArgs : EventArgs {
		public SpreadsheetControl SpreadsheetControl { get; private set; }
		public CustomizeSpreadsheetEventArgs(SpreadsheetControl spreadsheetControl) {
			SpreadsheetControl = spreadsheetControl;
		}
	}
	public class SpreadsheetServiceController : WindowController {
		public event EventHandler<CustomSpreadsheetRibbonFormEventArgs> CustomCreateSpreadsheetRibbonForm;
		public event EventHandler<CustomizeSpreadsheetEventArgs> CustomizeSpreadsheetControl;
		public SpreadsheetRibbonForm CreatePreviewForm() {
			var result = new SpreadsheetRibbonForm();
			var eventArgs = new CustomSpreadsheetRibbonFormEventArgs();
			eventArgs.SpreadsheetRibbonForm = result;
			SetupSpreadsheetControl(result, result.SpreadsheetControl);
			OnCustomCreateSpreadsheetRibbonForm(eventArgs);
			// A handler may swap in another form through the event arguments; that form is
			// returned without SetupSpreadsheetControl being applied to it.
			return eventArgs.SpreadsheetRibbonForm;
		}
		public void SetupSpreadsheetControl(object source, SpreadsheetControl spreadsheetControl) {
			var eventArgs = new CustomizeSpreadsheetEventArgs(spreadsheetControl);
			// Raised with the caller-supplied source as sender;
			// SpreadsheetShowDocumentInPopupController passes itself here when it prepares its
			// popup.
			OnCustomizeSpreadsheetControl(source, eventArgs);
			// Cleared only after handlers run, so the flag is false on return whatever the
			// handlers did to the control.
			spreadsheetControl.Modified = false;
		}
		protected virtual void OnCustomCreateSpreadsheetRibbonForm(CustomSpreadsheetRibbonFormEventArgs eventArgs) {
			if(CustomCreateSpreadsheetRibbonForm != null) {
				CustomCreateSpreadsheetRibbonForm(this, eventArgs);
			}
		}
		protected virtual void OnCustomizeSpreadsheetControl(object sender, CustomizeSpreadsheetEventArgs eventArgs) {
			if(CustomizeSpreadsheetControl != null) {
				CustomizeSpreadsheetControl(sender, eventArgs);
			}
		}
	}
}
