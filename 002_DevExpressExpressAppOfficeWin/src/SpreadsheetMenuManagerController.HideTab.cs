/*
 * Hides every ribbon page of type T in the default page category; pages in other categories keep
 * their visibility.
 */
using System.Linq;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.ExpressApp.Office.Win {
    public partial class SpreadsheetMenuManagerController {
        private static void HideTab<T>(RibbonControl ribbonControl) where T : RibbonPage {
            foreach(RibbonPage page in ribbonControl.DefaultPageCategory.Pages.OfType<T>()) {
                page.Visible = false;
            }
        }
    }
}
