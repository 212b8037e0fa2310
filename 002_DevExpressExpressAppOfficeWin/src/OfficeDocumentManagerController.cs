/*
 * Lives on the main window and keeps the main ribbon's selected page in step with documents that
 * hold office editors. When the window template exposes a DocumentManager, it hooks each view's
 * document activation and deactivation events. On deactivation, it records in hasOffice whether
 * the outgoing document's view has office property editors. On the next activation, if that flag
 * is set or the incoming view has such editors, the flag is cleared. The main ribbon then selects
 * the page that matches the active MDI child form's selected ribbon page.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Ribbon;
using System.Linq;
namespace DevExpress.ExpressApp.Office.Win {
	public class OfficeDocumentManagerController : WindowController {
		private bool hasOffice = false;
		public OfficeDocumentManagerController() {
			TargetWindowType = WindowType.Main;
		}
		protected override void OnActivated() {
			base.OnActivated();
			Window.TemplateChanged += Window_TemplateChanged;
		}
		private void Window_TemplateChanged(object sender, EventArgs e) {
			DocumentManager wfDocManager = (Window.Template as IDocumentsHostWindow)?.DocumentManager;
			if(wfDocManager != null) {
				// Detaching before attaching means repeated template changes never register the
				// handler twice on the same manager.
				wfDocManager.ViewChanged -= docManager_ViewChanged;
				wfDocManager.ViewChanged += docManager_ViewChanged;
			}
		}
		private void docManager_ViewChanged(object sender, ViewEventArgs args) {
			// The remove-then-add order keeps each view's document events hooked exactly once,
			// even if ViewChanged fires repeatedly for the same view.
			args.View.DocumentActivated -= View_DocumentActivated;
			args.View.DocumentDeactivated -= View_DocumentDeactivated;
			args.View.DocumentActivated += View_DocumentActivated;
			args.View.DocumentDeactivated += View_DocumentDeactivated;
		}
		private void View_DocumentDeactivated(object sender, DocumentEventArgs e) {
			IViewHolder viewHolder = e.Document.Control as IViewHolder;
			hasOffice = CheckOfficePropertyEditors(viewHolder);
		}
		private bool CheckOfficePropertyEditors(IViewHolder viewHolder) {
			bool result = false;
			DetailView detailView = (viewHolder?.View) as DetailView;
			// For a list view, the editors are checked on its EditView, the detail view shown
			// alongside the list.
			if(viewHolder?.View is ListView) {
				detailView = ((ListView)viewHolder?.View).EditView;
			}
			if(detailView != null) {
				result = detailView.GetItems<IOfficePropertyEditor>().Count > 0;
			}
			return result;
		}
		private void View_DocumentActivated(object sender, DocumentEventArgs e) {
			IViewHolder viewHolder = e.Document.Control as IViewHolder;
			RibbonControl ribbon = OfficeRibbonHelper.GetMainRibbon(Window);
			if(ribbon != null) {
				// The flag carries the previous document's state into this activation and is
				// cleared once used.
				if(hasOffice || CheckOfficePropertyEditors(viewHolder)) {
					hasOffice = false;
					// This can assign null when there is no active ribbon MDI child, it has no
					// selected page, or no page matches.
					OfficeRibbonHelper.GetMainRibbon(Window).SelectedPage = GetMDIChildrenSelectedPage();
				}
			}
		}
		private RibbonPage GetMDIChildrenSelectedPage() {
			RibbonPage result = null;
			RibbonForm mdiParent = OfficeRibbonHelper.GetMainRibbonForm(Window);
			if(mdiParent != null && mdiParent.ActiveMdiChild is RibbonForm) {
				RibbonForm ribbonForm = (RibbonForm)mdiParent.ActiveMdiChild;
				if(ribbonForm.Ribbon != null && ribbonForm.Ribbon.SelectedPage != null) {
					result = GetUpdatedPage(ribbonForm.Ribbon.SelectedPage);
				}
			}
			return result;
		}
		private RibbonPage GetUpdatedPage(RibbonPage selectedPage) {
			RibbonPage result = null;
			RibbonControl ribbon = OfficeRibbonHelper.GetMainRibbon(Window);
			if(ribbon != null) {
				// A page matches only on the same runtime type and the same Text, for example a
				// page of the same class captioned "Home". Top-level pages are searched first,
				// then each merged category in order.
				result = ribbon.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
				if(result == null) {
					foreach(RibbonPageCategory category in ribbon.MergedCategories) {
						RibbonPage page = category.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
						if(page != null) {
							result = page;
							break;
						}
					}
				}
			}
			return result;
		}
		protected override void OnDeactivated() {
			Window.TemplateChanged -= Window_TemplateChanged;
			base.OnDeactivated();
		}
	}
}
