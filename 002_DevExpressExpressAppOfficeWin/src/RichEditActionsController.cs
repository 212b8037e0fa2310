/*
 * Adds Open and Save As actions to object views and enables them only while the user is inside an
 * office editor control. Both actions start hidden. Once the view's controls exist and the view
 * holds office property editors, the actions become visible but disabled. Each editor control, now
 * or when it is created later, gets Enter and Leave handlers and has its save action disabled
 * through OfficeActionsService. Entering a control enables the actions and records that control as
 * the target of both Execute handlers, leaving it disables them, and deactivation hides them
 * again.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Office.Win {
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public abstract class RichEditActionsController : ObjectViewController {
		/// <summary>
		/// One key shared by the Active and Enabled lists of both actions, so this controller
		/// always toggles the same entry on each.
		/// </summary>
		private const string actionOfficeFlag = "ContainsOffice";
		private OfficeActionsService officeActionsService = new OfficeActionsService();
		/// <summary>
		/// The control last entered; Leave does not clear it, so it keeps pointing at that control
		/// after focus moves away.
		/// </summary>
		private IOfficeControlContainer officeControlContainer;
		private IEnumerable<IOfficePropertyEditor> officePropertyEditors = new List<IOfficePropertyEditor>();
		public SimpleAction SaveAsAction { get; private set; }
		public SimpleAction OpenAction { get; private set; }
		public RichEditActionsController() {
			InitSaveAsAction();
			InitOpenAction();
		}
		protected override void OnViewControlsCreated() {
			base.OnViewControlsCreated();
			officePropertyEditors = OfficePropertyEditorHelper.GetOfficePropertyEditors(View);
			// With no office editors in the view the actions stay hidden; otherwise they are shown
			// but stay disabled until an editor control is entered.
			if(officePropertyEditors.Count() > 0) {
				SaveAsAction.Active[actionOfficeFlag] = true;
				OpenAction.Active[actionOfficeFlag] = true;
				SaveAsAction.Enabled[actionOfficeFlag] = false;
				OpenAction.Enabled[actionOfficeFlag] = false;
			}
			foreach(IOfficePropertyEditor propertyEditor in officePropertyEditors) {
				var viewItem = (ViewItem)propertyEditor;
				if(viewItem.Control != null) {
					// Controls that already exist are set up now; the rest are set up by
					// ViewItem_ControlCreated once their control is created.
					InitControl((Control)viewItem.Control);
				}
				else {
					viewItem.ControlCreated += ViewItem_ControlCreated;
				}
			}
		}
		private void ViewItem_ControlCreated(object sender, EventArgs e) {
			InitControl((Control)((ViewItem)sender).Control);
		}
		private void InitControl(Control control) {
			control.Enter += Control_Enter;
			control.Leave += Control_Leave;
			officeActionsService.DisableSaveAction(control as IOfficeControlContainer);
		}
		private void Control_Enter(object sender, EventArgs e) {
			EnableActions((IOfficeControlContainer)sender);
		}
		private void EnableActions(IOfficeControlContainer officeControlContainer) {
			this.officeControlContainer = officeControlContainer;
			PropertyEditor propertyEditor = GetPropertyEditor(officeControlContainer);
			// Open replaces the document and writes it back to the bound property, so it is
			// allowed only when the control belongs to one of this view's office editors and that
			// editor allows editing; Save As only reads the document and is always enabled here.
			OpenAction.Enabled[actionOfficeFlag] = (propertyEditor != null && propertyEditor.AllowEdit);
			SaveAsAction.Enabled[actionOfficeFlag] = true;
		}
		private void Control_Leave(object sender, EventArgs e) {
			DisableActions();
		}
		private void DisableActions() {
			SaveAsAction.Enabled[actionOfficeFlag] = false;
			OpenAction.Enabled[actionOfficeFlag] = false;
		}
		protected override void OnDeactivated() {
			base.OnDeactivated();
			DeactivateActions();
		}
		private void DeactivateActions() {
			SaveAsAction.Active[actionOfficeFlag] = false;
			OpenAction.Active[actionOfficeFlag] = false;
		}
		protected void InitOpenAction() {
			OpenAction = new SimpleAction();
			OpenAction.Caption = XtraRichEditLocalizer.GetString(XtraRichEditStringId.Caption_FileOpen);
			OpenAction.Category = "ObjectsCreation";
			OpenAction.Id = "Office_Open";
			OpenAction.ImageName = "Action_Open";
			OpenAction.QuickAccess = false;
			OpenAction.Execute += OpenAction_Execute;
			OpenAction.Active[actionOfficeFlag] = false;
			Actions.Add(OpenAction);
		}
		private void OpenAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
			officeActionsService.Open(officeControlContainer);
			// Loading changes only the control's document; WriteValue then pushes the new content
			// into the editor's bound value, and nothing is written when the container matches no
			// editor.
			GetPropertyEditor(officeControlContainer)?.WriteValue();
		}
		private PropertyEditor GetPropertyEditor(IOfficeControlContainer officeControlContainer) {
			// Matches by reference: the editor whose Control is this exact container object.
			return officePropertyEditors.FirstOrDefault(p => p.Control == officeControlContainer) as PropertyEditor;
		}
		protected void InitSaveAsAction() {
			SaveAsAction = new SimpleAction();
			SaveAsAction.Caption = XtraRichEditLocalizer.GetString(XtraRichEditStringId.Caption_FileSaveAs);
			SaveAsAction.Category = "Save";
			SaveAsAction.Id = "Office_SaveAs";
			SaveAsAction.ImageName = "Action_Save_To";
			SaveAsAction.QuickAccess = false;
			SaveAsAction.Execute += SaveAsAction_Execute;
			SaveAsAction.Active[actionOfficeFlag] = false;
			Actions.Add(SaveAsAction);
		}
		private void SaveAsAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
			officeActionsService.SaveAs(officeControlContainer);
		}
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			SaveAsAction.Execute -= SaveAsAction_Execute;
			OpenAction.Execute -= OpenAction_Execute;
			// Detaches from the same editors found in OnViewControlsCreated, whether or not their
			// controls were ever created.
			foreach(IOfficePropertyEditor propertyEditor in officePropertyEditors) {
				var viewItem = (ViewItem)propertyEditor;
				viewItem.ControlCreated -= ViewItem_ControlCreated;
				var control = viewItem.Control as Control;
				if(control != null) {
					control.Enter -= Control_Enter;
					control.Leave -= Control_Leave;
				}
			}
		}
	}
}
