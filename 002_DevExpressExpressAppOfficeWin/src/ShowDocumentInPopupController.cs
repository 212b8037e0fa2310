/*
 * Adds a "Show in popup" item to the context menu of each rich text editor in a detail view.
 * Clicking it opens a modal RichTextRibbonForm, obtained from RichTextServiceController, that
 * copies the parent control's content, read-only state, command factory and mail merge setup. When
 * that form closes with changes, the user is asked whether to save. Yes copies the content back to
 * the parent, Cancel keeps the form open, and any other answer discards the changes. The service
 * controller is fetched on activation and must exist before a form is created or customized.
 */
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Office.Services;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Menu;
using DevExpress.XtraRichEdit.Menu;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Services;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.ExpressApp.Win.Utils;
namespace DevExpress.ExpressApp.Office.Win {
	public class ShowDocumentInPopupController : ViewController<DetailView> {
		private RichTextServiceController serviceController;
		private const string showInPopupImageName = "Context_Menu_Show_In_Popup";
		protected override void OnActivated() {
			base.OnActivated();
			serviceController = Frame.GetController<RichTextServiceController>();
		}
		protected override void OnViewControlsCreated() {
			base.OnViewControlsCreated();
			foreach(RichTextPropertyEditor editor in RichTextPropertyEditorHelper.GetRichTextPropertyEditors(View)) {
				// Editors whose control is not yet created are hooked when ControlCreated fires;
				// the rest are hooked immediately.
				if(editor.Control == null) {
					editor.ControlCreated += Editor_ControlCreated;
				}
				else {
					InitializeRichEditControl(editor.RichEditControl);
				}
			}
		}
		protected virtual void CustomizeRibbonForm(RichTextRibbonForm ribbonForm, RichEditControl parentRichEditControl) {
			Guard.ArgumentNotNull(serviceController, "RichTextServiceController");
			// The popup's control is the source and the parent's control is the destination for
			// saving on close.
			ribbonForm.FormClosing += (s, e) => AskConfirmation(e, ribbonForm.RichEditControl, parentRichEditControl);
			// The new command factory wraps the popup control's current factory service and is
			// given the parent control.
			XafRichEditCommandFactoryService commandFactoryService = new XafRichEditCommandFactoryService(ribbonForm.RichEditControl, ribbonForm.RichEditControl.GetService<IRichEditCommandFactoryService>(), parentRichEditControl, false);
			// Mail merge is set up only when the parent has mail merge options, a view exists, and
			// the current object is IRichTextMailMergeData with a DataType. The parent's data
			// source is shared, and it must be an IList for the provider cast to succeed.
			if(parentRichEditControl.Options != null && parentRichEditControl.Options.MailMerge != null && View != null) {
				IRichTextMailMergeData mailMergeData = View.CurrentObject as IRichTextMailMergeData;
				if(mailMergeData != null && mailMergeData.DataType != null) {
					ribbonForm.RichEditControl.Options.MailMerge.DataSource = parentRichEditControl.Options.MailMerge.DataSource;
					ITypeInfo typeInfo = Application.TypesInfo.FindTypeInfo(mailMergeData.DataType);
					commandFactoryService.TargetTypeInfo = typeInfo;
					IUriStreamService uriStreamService = ribbonForm.RichEditControl.GetService<IUriStreamService>();
					ImageStreamProvider provider = new ImageStreamProvider(ribbonForm.RichEditControl.Options.MailMerge, (System.Collections.IList)parentRichEditControl.Options.MailMerge.DataSource, typeInfo);
					uriStreamService.RegisterProvider(provider);
				}
			}
			// The factory is replaced before SetupRichEditControl runs and before the content is
			// loaded.
			ribbonForm.RichEditControl.ReplaceService<IRichEditCommandFactoryService>(commandFactoryService);
			serviceController.SetupRichEditControl(this, ribbonForm.RichEditControl);
			// Content travels as OpenXML bytes, and the read-only state is copied so a read-only
			// field stays read-only in the popup.
			ribbonForm.RichEditControl.OpenXmlBytes = parentRichEditControl.OpenXmlBytes;
			ribbonForm.RichEditControl.ReadOnly = parentRichEditControl.ReadOnly;
		}
		private void InitializeRichEditControl(RichEditControl parentRichEditControl) {
			parentRichEditControl.PopupMenuShowing += RichEditControl_PopupMenuShowing;
		}
		private void Editor_ControlCreated(object sender, EventArgs e) {
			RichTextPropertyEditor editor = (RichTextPropertyEditor)sender;
			InitializeRichEditControl(editor.RichEditControl);
		}
		private void RichEditControl_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e) {
			CustomizePopupMenu((RichEditControl)sender, e.Menu);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DXHelpExclude(true)]
		[Browsable(false)]
		protected void CustomizePopupMenu(RichEditControl richEditControl, RichEditPopupMenu menu) {
			Guard.ArgumentNotNull(menu, "menu");
			// A new item is added on every menu showing; its click handler captures the control
			// the menu was opened on.
			DXMenuItem showInPopupItem = new DXMenuItem();
			showInPopupItem.Click += (clickSender, clickEventArgs) => ShowInRibbonForm(richEditControl);
			ImageInfo buttonImageInfo = ImageLoader.Instance.GetImageInfo(showInPopupImageName);
			showInPopupItem.ImageOptions.AssignImage(buttonImageInfo, new System.Drawing.Size(16, 16), true);
			showInPopupItem.Caption = CaptionHelper.GetLocalizedText("Captions", "ShowInPopup");
			menu.Items.Add(showInPopupItem);
		}
		private void ShowInRibbonForm(RichEditControl parentRichEditControl) {
			RichTextRibbonForm ribbonForm = CreateRibbonForm();
			CustomizeRibbonForm(ribbonForm, parentRichEditControl);
			// ShowDialog blocks until the form closes, after which the form is disposed.
			ribbonForm.ShowDialog();
			ribbonForm.Dispose();
		}
		protected virtual RichTextRibbonForm CreateRibbonForm() {
			Guard.ArgumentNotNull(serviceController, "RichTextServiceController");
			return serviceController.CreatePreviewForm();
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DXHelpExclude(true)]
		[Browsable(false)]
		protected void AskConfirmation(FormClosingEventArgs closingEventArgs, RichEditControl richEditControlSource, RichEditControl richEditControlDestination) {
			Guard.ArgumentNotNull(closingEventArgs, "closingEventArgs");
			Guard.ArgumentNotNull(richEditControlSource, "richEditControlSource");
			Guard.ArgumentNotNull(richEditControlDestination, "richEditControlDestination");
			// An unmodified popup closes without a prompt.
			if(richEditControlSource.Modified) {
				switch(Application.AskConfirmation(ConfirmationType.NeedSaveChanges)) {
					case ConfirmationResult.Yes: {
							richEditControlDestination.OpenXmlBytes = richEditControlSource.OpenXmlBytes;
							// The Modified flag is queued through BeginInvoke, so it is set on the
							// control's thread after the content load, marking the parent as
							// changed.
							richEditControlDestination.BeginInvoke(new Action(() => richEditControlDestination.Modified = true));
							break;
						}
					case ConfirmationResult.Cancel: {
							closingEventArgs.Cancel = true;
							break;
						}
				}
			}
		}
	}
}
