/*
 * Lets application code customize rich text editor controls and the ribbon form that shows a
 * document in a separate window. CreatePreviewForm builds a RichTextRibbonForm and runs
 * SetupRichEditControl on its editor. It then raises CustomCreateRichTextRibbonForm so a handler
 * can adjust or replace the form. SetupRichEditControl raises CustomizeRichEditControl and then
 * clears the control's Modified flag, so changes made by handlers do not count as user edits.
 */
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model;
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
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Office.Win {
	public class CustomRichTextRibbonFormEventArgs : EventArgs {
		public RichTextRibbonForm RichTextRibbonForm { get; set; }
	}
	public class CustomizeRichEditToolbarTypeEventArgs : EventArgs {
		public RichEditToolbarType RichEditToolbarType { get; set; }
	}
	public class CustomizeRichEditEventArgs : EventArgs {
		public RichEditControl RichEditControl { get; private set; }
		public CustomizeRichEditEventArgs(RichEditControl richEditControl) {
			RichEditControl = richEditControl;
		}
	}
	public class RichTextServiceController : WindowController {
		public event EventHandler<CustomRichTextRibbonFormEventArgs> CustomCreateRichTextRibbonForm;
		public event EventHandler<CustomizeRichEditEventArgs> CustomizeRichEditControl;
		public RichTextRibbonForm CreatePreviewForm() {
			var result = new RichTextRibbonForm();
			var eventArgs = new CustomRichTextRibbonFormEventArgs();
			eventArgs.RichTextRibbonForm = result;
			SetupRichEditControl(result, result.RichEditControl);
			OnCustomCreateRichTextRibbonForm(eventArgs);
			// Returns whatever form the handler left in the event arguments; a replacement form is
			// returned as is, without SetupRichEditControl having run on it.
			return eventArgs.RichTextRibbonForm;
		}
		public void SetupRichEditControl(object source, RichEditControl richEditControl) {
			var eventArgs = new CustomizeRichEditEventArgs(richEditControl);
			// The caller's source object, not this controller, is passed as the sender, so
			// handlers can tell which form or controller is setting up the control.
			OnCustomizeRichEditControl(source, eventArgs);
			richEditControl.Modified = false;
		}
		protected virtual void OnCustomCreateRichTextRibbonForm(CustomRichTextRibbonFormEventArgs eventArgs) {
			if(CustomCreateRichTextRibbonForm != null) {
				CustomCreateRichTextRibbonForm(this, eventArgs);
			}
		}
		protected virtual void OnCustomizeRichEditControl(object sender, CustomizeRichEditEventArgs eventArgs) {
			if(CustomizeRichEditControl != null) {
				CustomizeRichEditControl(sender, eventArgs);
			}
		}
	}
}
