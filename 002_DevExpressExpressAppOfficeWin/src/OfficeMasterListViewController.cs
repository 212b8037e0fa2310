/*
 * In a master list view with an edit frame, points the edit frame's OfficeMenuManagerController at
 * the list view's own frame. Menus built for the embedded detail view then target the list's
 * frame.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraRichEdit;
namespace DevExpress.ExpressApp.Office.Win {
	public class OfficeMasterListViewController : ViewController<ListView> {
		public OfficeMasterListViewController() {
			TargetViewType = ViewType.ListView;
		}
		protected override void OnActivated() {
			base.OnActivated();
			if(View != null && View.EditFrame != null) {
				SetFrameToDetailView();
				View.EditFrame.ViewChanged += EditFrame_ViewChanged;
			}
		}
		protected override void OnDeactivated() {
			if(View != null && View.EditFrame != null) {
				View.EditFrame.ViewChanged -= EditFrame_ViewChanged;
			}
			base.OnDeactivated();
		}
		private void SetFrameToDetailView() {
			var controller = View.EditFrame.GetController<OfficeMenuManagerController>();
			controller.TargetFrame = Frame;
		}
		private void EditFrame_ViewChanged(object sender, ViewChangedEventArgs e) {
			// This must be redone on every view change because
			// OfficeMenuManagerController.OnViewChanged resets its TargetFrame to null.
			SetFrameToDetailView();
		}
	}
}
