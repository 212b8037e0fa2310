/*
 * A plain holder that lets MenuManagerController share one set of ribbon categories and one bar
 * controller across editors.
 */
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.UI;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Office.Win {
    public class RichTextRibbonObjectsContainer {
        public List<RibbonPageCategory> RichRibbonCategories { get; set; }
        public RichEditBarController RichEditBarController { get; set; }
    }
}
