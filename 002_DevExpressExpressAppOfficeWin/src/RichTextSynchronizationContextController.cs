/*
 * Gives each nested MenuManagerController the master's RibbonObjectsContainer, so master and
 * nested controllers share one set of ribbon objects.
 */
namespace DevExpress.ExpressApp.Office.Win {
	public class RichTextSynchronizationContextController : SynchronizationContextControllerBase<MenuManagerController> {
		protected override void SynchronizeControllers(MenuManagerController masterController, MenuManagerController nestedController) {
			nestedController.RibbonObjectsContainer = masterController.RibbonObjectsContainer;
		}
	}
}
