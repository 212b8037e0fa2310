/*
 * A standalone ribbon window for previewing a spreadsheet document. It builds a full
 * SpreadsheetControl and generates a ribbon from it, then adds a status bar and a localized
 * caption. It removes the document-properties button and opens on the page that held it.
 */
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Templates;
using DevExpress.ExpressApp.Win.Utils;

using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraBars;
using DevExpress.XtraSpreadsheet.UI;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Office.Win {
    public class SpreadsheetRibbonForm : RibbonForm {
        public SpreadsheetControl SpreadsheetControl { get; set; }
        public RibbonControl RibbonControl { get; set; }
        public SpreadsheetRibbonForm() {
            // The control must exist first, because CreateRibbonCore builds the ribbon from
            // SpreadsheetControl.
            SpreadsheetControl = CreateSpreadsheetControlCore();
            RibbonControl = CreateRibbonCore();
            this.Ribbon = RibbonControl;
            this.Controls.Add(SpreadsheetControl);
            this.Controls.Add(Ribbon);
            this.Controls.Add(new RibbonStatusBar(Ribbon));
            this.Size = new Size(1000, 700);
            ImageOptionsHelper.SetFormIcon(this, "BO_Document", 32, 32, true);
            this.Text = CaptionHelper.GetLocalizedText("Captions", "SpreadsheetDocumentPreview");
        }
        private SpreadsheetControl CreateSpreadsheetControlCore() {
            var spreadsheetControl = new SpreadsheetControl();
            spreadsheetControl.Dock = DockStyle.Fill;
            return spreadsheetControl;
        }
        private RibbonControl CreateRibbonCore() {
            // Builds the ribbon with all toolbar types.
            var ribbon = SpreadsheetControl.CreateRibbon(SpreadsheetToolbarType.All);
            ribbon.ShowApplicationButton = DefaultBoolean.False;
            // Stops at the first page whose common group holds the document-properties link,
            // removes that link and selects the page; if none holds it, the ribbon is returned
            // unchanged.
            foreach(RibbonPage page in ribbon.Pages) {
                var group = page.Groups.FirstOrDefault(p => p is CommonRibbonPageGroup);
                if(group != null) {
                    var link = group.ItemLinks.FirstOrDefault(linkItem => linkItem.ItemName == "rbbtnFileDocumentProperties");
                    if(link != null) {
                        group.ItemLinks.Remove(link);
                        ribbon.SelectedPage = page;
                        break;
                    }
                }
            }
            return ribbon;
        }
    }
}
