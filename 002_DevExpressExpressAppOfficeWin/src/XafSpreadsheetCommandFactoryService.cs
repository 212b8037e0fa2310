/*
 * Spreadsheet command factory that wraps another factory and substitutes custom commands for a
 * fixed set of command ids, delegating every other id to the wrapped service. The excludeSave
 * flag, fixed at construction, chooses between two save and open modes. One mode pairs a no-op
 * save with the standard open. The other pairs a save that copies the workbook into the parent
 * control with an open that flags the control modified.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.Spreadsheet;
using DevExpress.Utils.Commands;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Services;

namespace DevExpress.ExpressApp.Office.Win {
	public class XafSpreadsheetCommandFactoryService : ISpreadsheetCommandFactoryService {
		private SpreadsheetControl control;
		private SpreadsheetControl parentSpreadsheetControl;
		private ISpreadsheetCommandFactoryService service;
		private bool excludeSave;
		public ITypeInfo TargetTypeInfo { get; set; }
		/// <summary>
		/// The short constructor passes no parent control and excludeSave true, so FileSave always
		/// yields the no-op command and no parent is needed.
		/// </summary>
		public XafSpreadsheetCommandFactoryService(SpreadsheetControl control, ISpreadsheetCommandFactoryService service) : this(control, service, null, true) {
		}
		public XafSpreadsheetCommandFactoryService(SpreadsheetControl control, ISpreadsheetCommandFactoryService service, SpreadsheetControl parentSpreadsheetControl, bool excludeSave) {
			// A null control or service is rejected here; parentSpreadsheetControl may be null.
			Guard.ArgumentNotNull(control, "control");
			Guard.ArgumentNotNull(service, "service");
			this.control = control;
			this.service = service;
			this.parentSpreadsheetControl = parentSpreadsheetControl;
			this.excludeSave = excludeSave;
		}
		public virtual SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) {
			if(excludeSave && id == SpreadsheetCommandId.FileSave) {
				return new SpreadsheetEmptySaveDocumentCommand(control);
			}
			else if(!excludeSave && id == SpreadsheetCommandId.FileSave) {
				return new SpreadsheetCustomSaveDocumentCommand(control, parentSpreadsheetControl);
			}
			else if(id == SpreadsheetCommandId.FileOpen) {
				// The flag is forwarded so the open command runs in the same mode as the save
				// command.
				return new SpreadsheetCustomLoadDocumentCommand(control, excludeSave);
			}
			else if(id == SpreadsheetCommandId.FileEncrypt) {
				return new CustomEncryptSpreadsheetDocumentCommand(control);
			}
			else if(id == SpreadsheetCommandId.PageSetupPrintGridlines) {
				return new CustomPageSetupPrintGridlinesCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewShowGridlines) {
				return new CustomViewShowGridlinesCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewShowHeadings) {
				return new CustomViewShowHeadingsCommand(control);
			}
			else if(id == SpreadsheetCommandId.PageSetupPrintHeadings) {
				return new CustomPageSetupPrintHeadingsCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewShowFormulas) {
				return new CustomViewShowFormulasCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewZoom) {
				return new CustomViewZoomCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewZoomIn) {
				return new CustomViewZoomInCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewZoomOut) {
				return new CustomViewZoomOutCommand(control);
			}
			else if(id == SpreadsheetCommandId.ViewZoom100Percent) {
				return new CustomViewZoom100PercentCommand(control);
			}
			else if(id == SpreadsheetCommandId.FileNew) {
				return new CustomCreateEmptyDocumentCommand(control);
			}
			// Any id not matched above falls through to the wrapped factory.
			return service.CreateCommand(id);
		}
	}
}
