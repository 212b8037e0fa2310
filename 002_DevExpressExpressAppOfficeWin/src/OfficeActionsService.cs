/*
 * Routes the Open, Save As and save-disabling requests for an office control container to the
 * adapter that recognizes the container's hosted control: one adapter handles rich text editor
 * controls and the other handles spreadsheet controls. OfficeActionsService keeps both adapters in
 * a fixed list. It forwards each call to the first adapter whose CanHandle accepts the container,
 * so the rich text adapter is checked before the spreadsheet adapter. When no adapter accepts the
 * container, the forwarded calls do nothing, and each adapter checks the control type again before
 * acting.
 */
using DevExpress.Utils.Commands;
using DevExpress.XtraBars.Commands;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Services;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Office.Win {
	internal class OfficeActionsService : IOfficeActionsAdapter {
		/// <summary>
		/// Order matters only for lookup, because the first adapter that accepts a container wins.
		/// A control that neither adapter recognizes leaves the service doing nothing for that
		/// container.
		/// </summary>
		private List<IOfficeActionsAdapter> officeActionsAdapters = new List<IOfficeActionsAdapter>() {
			new RichEditActionsAdapter(),
			new SpreadsheetActionsAdapter()
		};
		public bool CanHandle(IOfficeControlContainer officeControlContainer) {
			return officeActionsAdapters.Any(p => p.CanHandle(officeControlContainer));
		}
		public void Open(IOfficeControlContainer officeControlContainer) {
			// The null-conditional call turns an unmatched container into a silent no-op instead
			// of an exception; SaveAs and DisableSaveAction below follow the same pattern.
			officeActionsAdapters.FirstOrDefault(p => p.CanHandle(officeControlContainer))?.Open(officeControlContainer);
		}
		public void SaveAs(IOfficeControlContainer officeControlContainer) {
			officeActionsAdapters.FirstOrDefault(p => p.CanHandle(officeControlContainer))?.SaveAs(officeControlContainer);
		}
		public void DisableSaveAction(IOfficeControlContainer officeControlContainer) {
			officeActionsAdapters.FirstOrDefault(p => p.CanHandle(officeControlContainer))?.DisableSaveAction(officeControlContainer);
		}
	}
	internal class RichEditActionsAdapter : IOfficeActionsAdapter {
		public bool CanHandle(IOfficeControlContainer officeControlContainer) {
			return officeControlContainer.Control is RichEditControl;
		}
		public void Open(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as RichEditControl is RichEditControl richEdit) {
				richEdit.LoadDocument();
			}
		}
		public void SaveAs(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as RichEditControl is RichEditControl richEdit) {
				richEdit.SaveDocumentAs();
			}
		}
		public void DisableSaveAction(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as RichEditControl is RichEditControl richEdit) {
				// Wraps the control's current command factory service, passed in as the inner
				// service, and installs the wrapper in its place, so later command lookups on this
				// control go through the wrapper.
				var service = new XafRichEditCommandFactoryService(richEdit, richEdit.GetService<IRichEditCommandFactoryService>());
				richEdit.ReplaceService<IRichEditCommandFactoryService>(service);
			}
		}
	}
	internal class SpreadsheetActionsAdapter : IOfficeActionsAdapter {
		public bool CanHandle(IOfficeControlContainer officeControlContainer) {
			return officeControlContainer.Control is SpreadsheetControl;
		}
		public void Open(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as SpreadsheetControl is SpreadsheetControl spreadsheetControl) {
				spreadsheetControl.LoadDocument();
			}
		}
		public void SaveAs(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as SpreadsheetControl is SpreadsheetControl spreadsheetControl) {
				spreadsheetControl.SaveDocumentAs();
			}
		}
		public void DisableSaveAction(IOfficeControlContainer officeControlContainer) {
			if(officeControlContainer.Control as SpreadsheetControl is SpreadsheetControl spreadsheetControl) {
				// Same wrapping as the rich text adapter, applied to the spreadsheet command
				// factory service.
				var service = new XafSpreadsheetCommandFactoryService(spreadsheetControl, spreadsheetControl.GetService<ISpreadsheetCommandFactoryService>());
				spreadsheetControl.ReplaceService<ISpreadsheetCommandFactoryService>(service);
			}
		}
	}
}
