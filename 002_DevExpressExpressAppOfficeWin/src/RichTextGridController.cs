/*
 * Hooks the grid behind a list view so that each time an in-place rich-text editor is shown, its
 * inner RichEditControl has SVG icons removed and is set up by the frame's
 * RichTextServiceController. The service controller is looked up on activation. The ShownEditor
 * handler is attached after view controls are created and detached when they are destroyed or the
 * controller deactivates.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;

namespace DevExpress.ExpressApp.Office.Win {
    public class RichTextGridController : ViewController<ListView> {

        private SVGIconsRemover svgIconsRemover = new SVGIconsRemover();
        private GridView gridView;
        RichTextServiceController serviceController;
        private void GridView_ShownEditor(object sender, EventArgs e) {
            ColumnView currGridView = sender as ColumnView;
            if(currGridView != null) {
                RichTextEdit richTextEdit = currGridView.ActiveEditor as RichTextEdit;
                if(richTextEdit != null) {
                    // The cast expects the editor's first child control to be the RichEditControl.
                    // Setup repeats on every display of the editor.
                    RichEditControl richEditControl = (RichEditControl)richTextEdit.Controls[0];
                    CustomizeRichEditControl(richEditControl); 
                }
            }
        }
        private void SubscribeGridEvent() {
            // Only a GridListEditor with a created GridView is hooked; other list editors get no
            // rich-text customization.
            GridListEditor gridListEditor = View.Editor as GridListEditor;
            if(gridListEditor != null && gridListEditor.GridView != null) {
                gridView = gridListEditor.GridView;
                gridView.ShownEditor += new EventHandler(GridView_ShownEditor);
            }
        }
        private void UnsubscribeGridEvent() {
            // Called from both OnViewControlsDestroying and OnDeactivated; gridView stays set
            // afterward.
            if(gridView != null) {
                gridView.ShownEditor -= new EventHandler(GridView_ShownEditor);
            }
        }
        protected virtual void CustomizeRichEditControl(RichEditControl richEditControl) {
            // Rejects a null controller, which is the case when the frame has no
            // RichTextServiceController.
            Guard.ArgumentNotNull(serviceController, "RichTextServiceController");
            svgIconsRemover.Attach(richEditControl);
            serviceController.SetupRichEditControl(this, richEditControl);
        }
        protected override void OnActivated() {
            base.OnActivated();
                serviceController = Frame.GetController<RichTextServiceController>();
        }
        protected override void OnViewControlsDestroying() {
            UnsubscribeGridEvent();
            base.OnViewControlsDestroying();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            SubscribeGridEvent();
        }
        protected override void OnDeactivated() {
            UnsubscribeGridEvent();
            base.OnDeactivated();
        }
    }
}
