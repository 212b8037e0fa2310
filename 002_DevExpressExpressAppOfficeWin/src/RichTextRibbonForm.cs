/*
 * Builds a standalone ribbon window that previews a rich text document in print layout, with a
 * full ribbon, status bar, document icon and localized caption. The constructor creates the editor
 * before the ribbon because the ribbon is generated from that editor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.UI;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Utils;
namespace DevExpress.ExpressApp.Office.Win {
    public class RichTextRibbonForm : RibbonForm {
        public RichTextRibbonForm() {
            RichEditControl = CreateRichEditControlCore();
            RibbonControl = CreateRibbonCore();
            Ribbon = RibbonControl;
            Controls.Add(RichEditControl);
            Controls.Add(RibbonControl);
            Controls.Add(new RibbonStatusBar(Ribbon));
            SVGIconsRemover.AttachRemover(RichEditControl);
            Size = new System.Drawing.Size(1000, 700);
            ImageOptionsHelper.SetFormIcon(this, "BO_Document", 32, 32, true);
            Text = CaptionHelper.GetLocalizedText("Captions", "DocumentPreview");
        }
        public RichEditControl RichEditControl { get; set; }
        public RibbonControl RibbonControl { get; set; }
        private RichEditControl CreateRichEditControlCore() {
            RichEditControl result = new RichEditControl();
            result.Dock = DockStyle.Fill;
            result.ActiveViewType = RichEditViewType.PrintLayout;
            return result;
        }
        private RibbonControl CreateRibbonCore() {
            // The ribbon is built with every toolbar under the SVG icon remover; its File page is
            // then trimmed and selected.
            RibbonControl result = SVGIconsRemover.Execute(() => RichEditControl.CreateRibbon(RichEditToolbarType.All));
            result.ShowApplicationButton = DevExpress.Utils.DefaultBoolean.True;
            RibbonPage filePage = result.Pages.FirstOrDefault(p => p is FileRibbonPage);
            if(filePage != null) {
                RibbonPageGroup defaultPageGroup = filePage.Groups.FirstOrDefault(p => p is CommonRibbonPageGroup);
                if(defaultPageGroup != null) {
                    // Only the File New command is taken out of the common group; the group keeps
                    // its other commands.
                    DevExpress.XtraBars.BarItemLink sourceLink = defaultPageGroup.ItemLinks.FirstOrDefault(p => p.Item is FileNewItem);
                    defaultPageGroup.ItemLinks.Remove(sourceLink);
                }
            }
            // When no File page exists, SelectedPage is set to null.
            result.SelectedPage = filePage;
            return result;
        }
    }
}
