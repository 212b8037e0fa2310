/*
 * Adds a show-in-popup item to the context menu of each spreadsheet editor in a detail view, which
 * opens a copy of that spreadsheet in a modal ribbon form. The ribbon form comes from
 * SpreadsheetServiceController, fetched from the frame on activation, and the guards in
 * CreateRibbonForm and CustomizeRibbonForm throw when that controller is missing. The popup gets a
 * copy of the parent document, made by saving it to an in-memory XLSX stream and loading that
 * stream back. When the popup closes with changes, the user is asked whether to keep them, and on
 * yes the document is copied back into the parent the same way.
 */
using System;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win.Utils;
using DevExpress.Office.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Menu;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Menu;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.Utils.Menu;
using System.Windows;

namespace DevExpress.ExpressApp.Office.Win {
	public class SpreadsheetShowDocumentInPopupController : ViewController<DetailView> {
		private SpreadsheetServiceController serviceController;
		private const string showInPopupImageName = "Context_Menu_Show_In_Popup";
		protected override void OnActivated() {
			base.OnActivated();
			serviceController = Frame.GetController<SpreadsheetServiceController>();
		}
		protected override void OnViewControlsCreated() {
			base.OnViewControlsCreated();
			foreach(SpreadsheetPropertyEditor propertyEditor in SpreadsheetPropertyEditorHelper.GetSpreadsheetPropertyEditors(View)) {
				// The popup menu can be hooked only on an existing control, so editors without one
				// are handled when ControlCreated fires.
				if(propertyEditor.Control == null) {
					propertyEditor.ControlCreated += Editor_ControlCreated;
				}
				else {
					InitializeSpreadsheetControl(propertyEditor.SpreadsheetControl);
				}
			}
		}
		protected virtual void CustomizeRibbonForm(SpreadsheetRibbonForm ribbonForm, SpreadsheetControl parentSpreadsheetControl) {
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(serviceController, "SpreadsheetTextServiceController");
			// The popup's control is the source and the parent control the destination, so
			// confirmed changes flow back to the editor that opened the popup.
			ribbonForm.FormClosing += (s, e) => AskConfirmation(e, ribbonForm.SpreadsheetControl, parentSpreadsheetControl);
			// Wraps the popup control's own command factory service and installs the wrapper on
			// the popup control, handing it the parent control and false.
			var commandFactoryService = new XafSpreadsheetCommandFactoryService(ribbonForm.SpreadsheetControl, ribbonForm.SpreadsheetControl.GetService<DevExpress.XtraSpreadsheet.Services.ISpreadsheetCommandFactoryService>(), parentSpreadsheetControl, false);
			ribbonForm.SpreadsheetControl.ReplaceService<DevExpress.XtraSpreadsheet.Services.ISpreadsheetCommandFactoryService>(commandFactoryService);
			// Runs before the parent's document is loaded, so the copy loaded below replaces
			// whatever document content the handlers left in the popup control.
			serviceController.SetupSpreadsheetControl(this, ribbonForm.SpreadsheetControl);
			using(System.IO.MemoryStream memoryStream = new System.IO.MemoryStream()) {
				parentSpreadsheetControl.SaveDocument(memoryStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
				// Rewinds the stream after saving; without this, LoadDocument would start reading
				// at the end of the written data.
				memoryStream.Position = 0;
				ribbonForm.SpreadsheetControl.LoadDocument(memoryStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
			}
			// The popup is read-only exactly when the parent is, so edits blocked in the parent
			// editor are also blocked in the popup.
			ribbonForm.SpreadsheetControl.ReadOnly = parentSpreadsheetControl.ReadOnly;
		}
		private void InitializeSpreadsheetControl(SpreadsheetControl parentSpreadsheetControl) {
			parentSpreadsheetControl.PopupMenuShowing += SpreadsheetControl_PopupMenuShowing;
		}
		private void Editor_ControlCreated(object sender, EventArgs e) {
			var spreadsheetControl = (SpreadsheetPropertyEditor)sender;
			InitializeSpreadsheetControl(spreadsheetControl.SpreadsheetControl);
		}
		private void SpreadsheetControl_PopupMenuShowing(object sender, DevExpress.XtraSpreadsheet.PopupMenuShowingEventArgs e) {
			CustomizePopupMenu((SpreadsheetControl)sender, e.Menu);
		}
		[Browsable(false)]
		[DXHelpExclude(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected void CustomizePopupMenu(SpreadsheetControl spreadsheetControl, SpreadsheetPopupMenu menu) {
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(menu, "menu");
			var showInPopupItem = new DXMenuItem();
			showInPopupItem.Click += (clickSender, clickEventArgs) => ShowInRibbonForm(spreadsheetControl);
			var imageInfo = DevExpress.ExpressApp.Utils.ImageLoader.Instance.GetImageInfo(showInPopupImageName);
			DevExpress.ExpressApp.Win.Utils.ImageOptionsHelper.AssignImage(showInPopupItem.ImageOptions, imageInfo, new System.Drawing.Size(16, 16), true);
			showInPopupItem.Caption = DevExpress.ExpressApp.Utils.CaptionHelper.GetLocalizedText("Captions", "SpreadsheetShowInPopup");
			menu.Items.Add(showInPopupItem);
		}
		private void ShowInRibbonForm(SpreadsheetControl parentSpreadsheetControl) {
			SpreadsheetRibbonForm ribbonForm = CreateRibbonForm();
			CustomizeRibbonForm(ribbonForm, parentSpreadsheetControl);
			// ShowDialog blocks until the form closes, including any prompt in AskConfirmation, so
			// the form is disposed only after changes have been copied back or dropped.
			ribbonForm.ShowDialog();
			ribbonForm.Dispose();
		}
		protected virtual SpreadsheetRibbonForm CreateRibbonForm() {
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(serviceController, "SpreadsheetTextServiceController");
			return serviceController.CreatePreviewForm();
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DXHelpExclude(true)]
		protected void AskConfirmation(FormClosingEventArgs closingEventArgs, SpreadsheetControl spreadsheetControlSource, SpreadsheetControl spreadsheetControlDestination) {
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(closingEventArgs, "closingEventArgs");
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(spreadsheetControlSource, "spreadsheetControlSource");
			DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(spreadsheetControlDestination, "spreadsheetControlDestination");
			// An unmodified popup closes without a prompt. For a modified one, Yes copies the
			// document back, Cancel keeps the form open, and any other answer closes it without
			// copying.
			if(spreadsheetControlSource.Modified) {
				ConfirmationResult result = base.Application.AskConfirmation(ConfirmationType.NeedSaveChanges);
				switch(result) {
					case ConfirmationResult.Yes:
						using(System.IO.MemoryStream memoryStream = new System.IO.MemoryStream()) {
							spreadsheetControlSource.SaveDocument(memoryStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
							memoryStream.Position = 0;
							spreadsheetControlDestination.LoadDocument(memoryStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
						}
						// BeginInvoke queues the assignment on the parent control's thread, so
						// Modified becomes true after this closing handler returns rather than
						// right after the load, and the parent is left marked as changed.
						spreadsheetControlDestination.BeginInvoke((Action)(() => spreadsheetControlDestination.Modified = true));
						break;
					case ConfirmationResult.Cancel:
						closingEventArgs.Cancel = true;
						break;
				}
			}
		}
	}
}
