/*
 * Gives each nested OfficeMenuManagerController the master's RibbonControl, so nested editors
 * build their ribbon items into the same ribbon.
 */
namespace DevExpress.ExpressApp.Office.Win {
	public class OfficeSynchronizationContextController : SynchronizationContextControllerBase<OfficeMenuManagerController> {
		protected override void SynchronizeControllers(OfficeMenuManagerController masterController, OfficeMenuManagerController nestedController) {
			nestedController.RibbonControl = masterController.RibbonControl;
		}
	}
}
