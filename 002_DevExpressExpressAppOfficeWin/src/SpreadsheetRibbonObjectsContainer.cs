/*
 * Holds the spreadsheet ribbon categories and bar controller that CreateRibbon builds once, so
 * controllers sharing the container reuse them.
 */
using System.Collections.Generic;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraSpreadsheet.UI;

namespace DevExpress.ExpressApp.Office.Win {
    public class SpreadsheetRibbonObjectsContainer {
        public List<RibbonPageCategory> SpreadsheetRibbonCategories {
            get; set;
        }
        public SpreadsheetBarController SpreadsheetBarController {
            get; set;
        }
    }
}
