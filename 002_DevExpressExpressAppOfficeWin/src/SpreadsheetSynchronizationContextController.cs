/*
 * Makes a nested spreadsheet menu controller share its master's ribbon objects container, so the
 * spreadsheet ribbon objects are built once for both.
 */
namespace DevExpress.ExpressApp.Office.Win {
    public class SpreadsheetSynchronizationContextController : SynchronizationContextControllerBase<SpreadsheetMenuManagerController> {
        protected override void SynchronizeControllers(SpreadsheetMenuManagerController masterController, SpreadsheetMenuManagerController nestedController) {
            nestedController.RibbonObjectsContainer = masterController.RibbonObjectsContainer;
        }
    }
}
