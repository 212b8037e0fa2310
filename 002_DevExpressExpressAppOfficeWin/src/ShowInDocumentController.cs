/*
 * Shows a merged mail merge document in a modal RichTextRibbonForm loaded from the stream's bytes.
 * The form is set up through RichTextServiceController when one was found on activation, then
 * disposed after ShowRibbonFormDialog, an overridable display hook, returns.
 */
using DevExpress.Office.Services;
using DevExpress.ExpressApp.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Services;
using System;
using System.IO;
namespace DevExpress.ExpressApp.Office.Win {
	public class ShowInDocumentController : RichTextShowInDocumentControllerBase {
		private RichTextServiceController serviceController;
		protected override void ShowMergedDocument(MemoryStream stream) {
			RichTextRibbonForm ribbonForm = CreateRibbonForm();
			ribbonForm.RichEditControl.OpenXmlBytes = stream.ToArray();
			if(serviceController!=null) {
				serviceController.SetupRichEditControl(this, ribbonForm.RichEditControl);
			}
			ShowRibbonFormDialog(ribbonForm);
			ribbonForm.Dispose();
		}
		protected virtual void ShowRibbonFormDialog(RichTextRibbonForm ribbonForm) {
			ribbonForm.ShowDialog();
		}
		protected override void OnActivated() {
			base.OnActivated();
			serviceController = Frame.GetController<RichTextServiceController>();
		}
		protected override Type GetMailMergeDataType() {
			Type result = null;
			// Returns null when OfficeWindowsFormsModule is not registered with the application.
			OfficeWindowsFormsModule officeWindowsFormsModule = Application.Modules.FindModule<OfficeWindowsFormsModule>();
			if (officeWindowsFormsModule != null) {
				result = officeWindowsFormsModule.RichTextMailMergeDataType;
			}
			return result;
		}
		protected virtual RichTextRibbonForm CreateRibbonForm() {
			Guard.ArgumentNotNull(serviceController, "RichTextServiceController");
			return serviceController.CreatePreviewForm();
		}
	}
}
