/*
 * Generates a ribbon for an existing rich edit control and reshapes it for document editing. Every
 * page category is hidden, the Home page is renamed and placed first with a history group, and the
 * File page is removed. CreateRibbon runs these steps in a fixed order because the undo and redo
 * commands are taken from the File page before that page is deleted.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Localization;
using DevExpress.XtraRichEdit.UI;
using DevExpress.XtraBars;
using DevExpress.ExpressApp.Office.Win;
namespace DevExpress.ExpressApp.Office.Win {
    internal class RichTextRibbonProvider {
        private RichEditControl richEditControl;
        private RibbonControl ribbonControl;
        #region RichTextRibbonProvider
        void RemoveFilePage() {
            RibbonPage filePage = ribbonControl.DefaultPageCategory.Pages.FirstOrDefault(p => p is FileRibbonPage);
            if(filePage != null) {
                ribbonControl.DefaultPageCategory.Pages.Remove(filePage);
            }
        }
        void AddEditingRibbonPage() {
            RibbonPage mainPage = ribbonControl.DefaultPageCategory.Pages.FirstOrDefault(p => p is HomeRibbonPage);
            if(mainPage != null) {
                mainPage.Text = GetLocalizedString(RichEditExtensionsStringId.DocumentEditing);
                RibbonPage filePage = ribbonControl.DefaultPageCategory.Pages.FirstOrDefault(p => p is FileRibbonPage);
                if(filePage != null) {
                    // The new history group receives links to the File page's own Undo and Redo
                    // items, so those commands survive the File page's removal.
                    RibbonPageGroup addedGroup = new RibbonPageGroup(GetLocalizedString(RichEditExtensionsStringId.HistoryGroup));
                    addedGroup.ShowCaptionButton = false;
                    RibbonPageGroup defaultPageGroup = filePage.Groups.FirstOrDefault(p => p is CommonRibbonPageGroup);
                    if(defaultPageGroup != null) {
                        AddItemFromGroup<UndoItem>(addedGroup, defaultPageGroup);
                        AddItemFromGroup<RedoItem>(addedGroup, defaultPageGroup);
                    }
                    // Inserted first, so the history commands lead the renamed page.
                    mainPage.Groups.Insert(0, addedGroup);
                }
                ribbonControl.DefaultPageCategory.Pages.Insert(0, mainPage);
            }
        }
        void HideCategories() {
            foreach(RibbonPageCategory category in ribbonControl.PageCategories) {
                category.Visible = false;
            }
        }
        static string GetLocalizedString(RichEditExtensionsStringId stringId) {
            return RichEditExtensionsLocalizer.GetString(stringId);
        }
        static void AddItemFromGroup<T>(RibbonPageGroup targetGroup, RibbonPageGroup sourceGroup) where T : BarItem {
            // Takes the first link whose item is of type T; when there is none, the target group
            // is left unchanged.
            BarItemLink sourceLink = sourceGroup.ItemLinks.FirstOrDefault(p => p.Item is T);
            if(sourceLink != null) {
                var item = sourceLink.Item;
                // Adds a new link to the same bar item rather than a copy, so both groups trigger
                // one command.
                targetGroup.ItemLinks.Add(item);
            }
        }
        #endregion
        public RichTextRibbonProvider(RichEditControl richEditControl) {
            this.richEditControl = richEditControl;
        }
        public RibbonControl CreateRibbon(RichEditToolbarType richEditToolbarType) {
            ribbonControl = SVGIconsRemover.Execute(() => richEditControl.CreateRibbon(richEditToolbarType));
            HideCategories();
            AddEditingRibbonPage();
            RemoveFilePage();
            return ribbonControl;
        }
    }
}
