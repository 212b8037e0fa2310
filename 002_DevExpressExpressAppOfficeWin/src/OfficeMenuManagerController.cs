/*
 * Builds office menus for detail views. It asks every IMenuManagerController in the frame for its
 * property editors and creates a ribbon or bars menu for each one, deferring this until an
 * editor's control exists. Ribbon content goes into RibbonControl, which is either assigned from
 * outside (for example by OfficeSynchronizationContextController) or a lazily created internal
 * ribbon that this controller disposes. New ribbons are merged into the target frame's detail view
 * ribbon and the main window ribbon. TargetFrame falls back to the controller's own Frame, and
 * both it and the ribbon are reset when the view changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.XtraBars.Ribbon;
namespace DevExpress.ExpressApp.Office.Win {
	public class OfficeMenuManagerController : ObjectViewController {
		private Frame targetFrame;
		private RibbonControl ribbonControl;
		private RibbonControl internalRibbonControl;
		[DXHelpExclude(true), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public Frame TargetFrame {
			get {
				// Assigning null restores the default, so the next read returns the own Frame
				// again.
				if(targetFrame == null) {
					targetFrame = Frame;
				}
				return targetFrame;
			}
			set { targetFrame = value; }
		}
		internal void FreeInternalRibbonControl() {
			// Only the internally created ribbon is disposed here; an assigned ribbon is just
			// released by the callers.
			if(internalRibbonControl != null) {
				internalRibbonControl.Dispose();
				internalRibbonControl = null;
			}
		}
		internal RibbonControl InternalRibbonControl {
			get {
				if(internalRibbonControl == null) {
					internalRibbonControl = new RibbonControl();
				}
				return internalRibbonControl;
			}
		}
		internal RibbonControl RibbonControl {
			get {
				// Falls back to the lazily created internal ribbon when none has been assigned.
				if(ribbonControl == null) {
					return InternalRibbonControl;
				}
				return ribbonControl;
			}
			set {
				ribbonControl = value;
			}
		}
		public OfficeMenuManagerController() {
			TargetViewType = ViewType.DetailView;
		}
		protected override void OnViewControlsCreated() {
			// Menus are built only when the target frame has a template to host them.
			if(TargetFrame.Template != null) {
				CreateMenuManager(RibbonControl);
			}
		}
		protected override void OnViewChanged() {
			base.OnViewChanged();
			TargetFrame = null;
			RibbonControl = null;
			FreeInternalRibbonControl();
		}
		protected virtual void MergeRibbons(RibbonControl ribbonControl) {
			RibbonControl parentWindowRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
			if(parentWindowRibbon != null) {
				RibbonControl frameRibbon = OfficeRibbonHelper.GetDetailViewRibbon(TargetFrame);
				// If the main ribbon already has a merged ribbon, it is unmerged and the chain is
				// rebuilt: the new ribbon goes into the frame ribbon, then that into the main
				// ribbon. When both are the same control, the new ribbon is merged directly. The
				// previously selected page is restored afterward.
				if(parentWindowRibbon.MergedRibbon != null) {
					RibbonPage currentRibbonPage = parentWindowRibbon.SelectedPage;
					parentWindowRibbon.UnMergeRibbon();
					RibbonControl from = ribbonControl;
					if(parentWindowRibbon != frameRibbon) {
						frameRibbon.UnMergeRibbon();
						frameRibbon.MergeRibbon(ribbonControl);
						from = frameRibbon;
					}
					parentWindowRibbon.MergeRibbon(from);
					parentWindowRibbon.SelectedPage = currentRibbonPage;
				}
				else {
					// With nothing merged yet, the new ribbon only merges into the frame's detail
					// view ribbon.
					frameRibbon.MergeRibbon(ribbonControl);
				}
			}
		}
		protected virtual void CreateMenuManager(RibbonControl ribbonControl) {
			// Controllers are taken from the controller's own Frame, while the menus they build
			// are bound to TargetFrame.
			var controllers = Frame.GetControllers(typeof(IMenuManagerController));
			foreach(IMenuManagerController controller in controllers) {
				IEnumerable<PropertyEditor> editors = controller.GetPropertyEditors();
				foreach(PropertyEditor editor in editors) {
					// Editors without a control yet are handled later, once their ControlCreated
					// event fires.
					if(editor.Control == null) {
						ProcessControlCreated(controller, editor, ribbonControl);
					}
					else {
						CreateMenuManager(controller, editor, ribbonControl);
					}
				}
			}
		}
		private void ProcessControlCreated(IMenuManagerController menuManagerController, PropertyEditor editor, RibbonControl ribbonControl) {
			EventHandler<EventArgs> controlCreatedHandler = null;
			// The handler removes itself before running, so each deferred editor is processed
			// exactly once.
			controlCreatedHandler = (s, e) => {
				editor.ControlCreated -= controlCreatedHandler;
				CreateMenuManager(menuManagerController, editor, ribbonControl);
			};
			editor.ControlCreated += controlCreatedHandler;
		}
		private void CreateMenuManager(IMenuManagerController controller, PropertyEditor editor, RibbonControl ribbonControl) {
			controller.SetFrame(TargetFrame);
			ISupportMenuManager iSupportMenuManager = editor as ISupportMenuManager;
			// The menu kind comes from the controller, not the editor. Editors that lack
			// ISupportMenuManager or report None get no menu but are still set up. Ribbons are
			// merged only when CreateRibbon returns true.
			if(iSupportMenuManager != null && iSupportMenuManager.MenuManagerType != MenuManagerType.None) {
				switch(controller.GetMenuManagerType()) {
					case MenuManagerType.Ribbon:
						if(!controller.CreateRibbon(editor, ribbonControl)) {
							break;
						}
						MergeRibbons(ribbonControl);
						break;
					case MenuManagerType.Bars:
						controller.CreateBars(editor);
						break;
				}
			}
			controller.SetupOfficeControl(editor);
		}
		protected override void OnViewControlsDestroying() {
			base.OnViewControlsDestroying();
			// The internal ribbon is disposed, while an assigned ribbon is only dereferenced.
			FreeInternalRibbonControl();
			ribbonControl = null;
		}
	}
}
