/*
 * Builds and manages the toolbar UI for spreadsheet property editors in detail views, either as
 * standalone bars or as pages merged into the frame's main ribbon. GetMenuManagerType chooses
 * Ribbon, Bars or None from the editors' settings. CreateBars docks the bars and restores a base64
 * layout kept in the application model, and writes it back after the user customizes them. The
 * first CreateRibbon call in an activation builds a spreadsheet ribbon and moves its pages into a
 * hidden category of the main ribbon. It caches those categories and the bar controller in
 * RibbonObjectsContainer, which nested controllers can share. Enter, Leave and UpdateUI handlers
 * then show or hide that category as focus moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Templates;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Commands.Ribbon;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Localization;
using DevExpress.XtraSpreadsheet.UI;

namespace DevExpress.ExpressApp.Office.Win {
    public partial class SpreadsheetMenuManagerController : DevExpress.ExpressApp.ObjectViewController, IMenuManagerController {
        /// <summary>
        /// Bar controller that drives the ribbon commands, retargeted to whichever spreadsheet
        /// control last received focus.
        /// </summary>
        private SpreadsheetBarController spreadsheetBarController;
        /// <summary>
        /// Cached by GetPropertyEditors so OnDeactivated can unsubscribe CurrentObjectChanged from
        /// the same editors.
        /// </summary>
        private IEnumerable<SpreadsheetPropertyEditor> spreadsheetEditors;
        /// <summary>
        /// Holds the main ribbon passed to the first CreateRibbon call; while it is non-null, later
        /// calls skip the build step and only wire up their editor.
        /// </summary>
        private RibbonControl spreadsheetRibbonControl;
        /// <summary>
        /// Category caption used to look the spreadsheet category up by text in both PageCategories
        /// and MergedCategories.
        /// </summary>
        private string spreadsheetContextTabName;
        /// <summary>
        /// Page that was selected in the main ribbon when a spreadsheet last lost focus;
        /// SelectRibbonPage tries to reselect it.
        /// </summary>
        private RibbonPage defaultSpreadsheetPage;
        private SpreadsheetServiceController serviceController;
        /// <summary>
        /// Every category that HideSpreadsheetPagesFromRibbon hides: the contextual command
        /// categories plus the created spreadsheet category.
        /// </summary>
        private List<RibbonPageCategory> spreadsheetRibbonCategories;
        private Frame targetFrame;
        /// <summary>
        /// Falls back to the controller's Frame while no frame was assigned; OnViewChanged sets it
        /// to null so the fallback is read again.
        /// </summary>
        private Frame TargetFrame {
            get {
                if(targetFrame == null) {
                    targetFrame = Frame;
                }
                return targetFrame;
            }
            set { targetFrame = value; }
        }
        /// <summary>
        /// When true, focus changes show the spreadsheet pages but leave the user's selected ribbon
        /// page alone.
        /// </summary>
        public bool KeepRibbonPageSelection {
            get; set;
        }
        /// <summary>
        /// Raised by GetSpreadsheetToolbarType each time bars or a ribbon are built.
        /// </summary>
        public event EventHandler<CustomizeSpreadsheetToolbarTypeEventArgs> CustomizeSpreadsheetToolbarType;
        /// <summary>
        /// Replaced by a new empty container on each view change;
        /// SpreadsheetSynchronizationContextController gives a nested controller its master's
        /// container.
        /// </summary>
        public SpreadsheetRibbonObjectsContainer RibbonObjectsContainer {
            get; set;
        } = new SpreadsheetRibbonObjectsContainer();
        public Type PropertyEditorType {
            get;
        } = typeof(SpreadsheetPropertyEditor);
        public SpreadsheetMenuManagerController() {
            // Uses the localized caption, or "Spreadsheet" when no localized text is found.
            spreadsheetContextTabName = CaptionHelper.GetLocalizedText("Captions", "SpreadsheetContextTabName");
            if(string.IsNullOrEmpty(spreadsheetContextTabName)) {
                spreadsheetContextTabName = "Spreadsheet";
            }
            TargetViewType = ViewType.DetailView;
        }
        /// <summary>
        /// Stores the editors as well as returning them, so their event subscriptions can be
        /// removed on deactivation.
        /// </summary>
        public IEnumerable<PropertyEditor> GetPropertyEditors() {
            spreadsheetEditors = SpreadsheetPropertyEditorHelper.GetSpreadsheetPropertyEditors(View);
            return spreadsheetEditors;
        }
        /// <summary>
        /// Editors that are not SpreadsheetPropertyEditor get no bars.
        /// </summary>
        public void CreateBars(PropertyEditor propertyEditor) {
            if(propertyEditor is SpreadsheetPropertyEditor spreadsheetPropertyEditor) {
                CreateBars(spreadsheetPropertyEditor);
            }
        }
        /// <summary>
        /// Builds a bar manager for the editor's control, moves each bar into one borderless
        /// standalone dock control at the top, and then applies any layout saved in the model over
        /// those defaults.
        /// </summary>
        protected virtual void CreateBars(SpreadsheetPropertyEditor spreadsheetEditor) {
            var toolbarType = GetSpreadsheetToolbarType();
            var barManager = SpreadsheetBarsCreator.CreateBarManager(spreadsheetEditor.SpreadsheetControl, toolbarType);
            var standaloneBarDockControl = new StandaloneBarDockControl();
            barManager.DockControls.Add(standaloneBarDockControl);
            standaloneBarDockControl.AllowTransparency = true;
            standaloneBarDockControl.BackColor = Color.Transparent;
            standaloneBarDockControl.CausesValidation = false;
            standaloneBarDockControl.Dock = DockStyle.Top;
            standaloneBarDockControl.AutoSize = true;
            foreach(Bar bar in barManager.Bars) {
                bar.OptionsBar.DrawBorder = false;
                bar.StandaloneBarDockControl = standaloneBarDockControl;
                bar.DockStyle = BarDockStyle.Top;
            }
            // Saving on EndCustomization means the next CreateBars call restores the customized
            // layout.
            barManager.EndCustomization += BarManager_EndCustomization;
            barManager.Form = spreadsheetEditor.SpreadsheetContainer;
            Stream stream = GetBarManagerLayout();
            if(stream != null) {
                barManager.RestoreLayoutFromStream(stream);
            }
        }
        /// <summary>
        /// Returns null when the model is missing, its options do not implement
        /// ISpreadsheetModelBarManagerLayout, or the stored string is null or empty; malformed
        /// base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        private Stream GetBarManagerLayout() {
            var iModelSpreadsheetBarManagerLayout = Application?.Model?.Application?.Options as ISpreadsheetModelBarManagerLayout;
            Stream resultStream = null;
            if(iModelSpreadsheetBarManagerLayout != null) {
                string layoutBase64String = iModelSpreadsheetBarManagerLayout.SpreadsheetBarManagerLayout;
                if(!string.IsNullOrEmpty(layoutBase64String)) {
                    resultStream = new MemoryStream(Convert.FromBase64String(layoutBase64String));
                }
            }
            return resultStream;
        }
        /// <summary>
        /// Returns true only when this call took the bar controller from the editor's control
        /// because the container had none, which happens for the first editor after a fresh
        /// container. Every spreadsheet editor gets the ribbon added to its control and the focus
        /// and UpdateUI handlers attached.
        /// </summary>
        public bool CreateRibbon(PropertyEditor editor, RibbonControl mainRibbonControl) {
            bool newPageCategory = false;
            if(editor is SpreadsheetPropertyEditor propertyEditor) {
                // An already assigned menu manager is kept.
                if(propertyEditor.SpreadsheetControl.MenuManager == null) {
                    propertyEditor.SpreadsheetControl.MenuManager = mainRibbonControl;
                }
                if(spreadsheetRibbonControl == null) {
                    spreadsheetRibbonControl = mainRibbonControl;
                    // A container filled by a master controller or an earlier activation skips
                    // building, so the spreadsheet pages are not added to the main ribbon twice.
                    spreadsheetRibbonCategories = RibbonObjectsContainer.SpreadsheetRibbonCategories;
                    if(spreadsheetRibbonCategories == null) {
                        // The ribbon built here only supplies pages and categories, which
                        // CreateContextualTabs moves into the main ribbon.
                        var ribbonControl = CreateRibbonCore(propertyEditor.SpreadsheetControl);
                        CreateContextualTabs(ribbonControl, mainRibbonControl);
                        RibbonObjectsContainer.SpreadsheetRibbonCategories = spreadsheetRibbonCategories;
                    }
                    spreadsheetBarController = RibbonObjectsContainer.SpreadsheetBarController;
                    // Storing the controller in the container lets a controller that shares the
                    // container reuse it instead of taking another one.
                    if(spreadsheetBarController == null) {
                        spreadsheetBarController = propertyEditor.SpreadsheetContainer.SpreadsheetControl.BarController;
                        spreadsheetBarController.Control = propertyEditor.SpreadsheetControl;
                        RibbonObjectsContainer.SpreadsheetBarController = spreadsheetBarController;
                        newPageCategory = true;
                    }
                }
                propertyEditor.CurrentObjectChanged += SpreadsheetPropertyEditor_CurrentObjectChanged;
                ((Control)propertyEditor.Control).Controls.Add(spreadsheetRibbonControl);
                propertyEditor.SpreadsheetControl.Leave += SpreadsheetControl_Leave;
                propertyEditor.SpreadsheetControl.Enter += SpreadsheetControl_Enter;
                // This handler removes itself on its first call, so it only decides whether the
                // category starts hidden.
                propertyEditor.SpreadsheetControl.UpdateUI += SpreadsheetControl_UpdateUI_Leave;
            }
            return newPageCategory;
        }
        /// <summary>
        /// Does nothing when the main ribbon already has a category with the spreadsheet caption,
        /// and then the category list stays null. Otherwise it creates that category hidden, moves
        /// all default pages into it and puts it first. It appends the contextual command
        /// categories after the existing ones. For example, with two contextual categories the main
        /// ribbon gains the new one at index 0 and those two at the end, and the list holds three
        /// entries.
        /// </summary>
        private void CreateContextualTabs(RibbonControl ribbonControl, RibbonControl mainRibbon) {
            if(ribbonControl != null) {
                if(mainRibbon.PageCategories.GetCategoryByText(spreadsheetContextTabName) == null) {
                    var category = new RibbonPageCategory();
                    category.Text = spreadsheetContextTabName;
                    category.Visible = false;
                    // ToArray takes a copy of the page list before the pages are added to the new
                    // category.
                    foreach(RibbonPage page in ribbonControl.DefaultPageCategory.Pages.ToArray()) {
                        category.Pages.Add(page);
                    }
                    spreadsheetRibbonCategories = ribbonControl.PageCategories.OfType<ControlCommandBasedRibbonPageCategory<SpreadsheetControl, SpreadsheetCommandId>>().OfType<RibbonPageCategory>().ToList();
                    mainRibbon.PageCategories.Insert(0, category);
                    foreach(var spreadsheetRibbonCategory in spreadsheetRibbonCategories) {
                        mainRibbon.PageCategories.Insert(mainRibbon.PageCategories.Count, spreadsheetRibbonCategory);
                    }
                    // The created category is added last so hiding covers it together with the
                    // contextual ones.
                    spreadsheetRibbonCategories.Add(category);
                }
            }
        }
        private void ShowSpreadsheetPagesInRibbon() {
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                SetVisibleToSpreadsheetCategory(mainRibbon, visibility: true);
            }
        }
        /// <summary>
        /// Reselects the remembered page after matching it again by type and caption, because the
        /// stored object may not be the page now present in the main ribbon. If no match is found
        /// or the page is hidden, it uses the first visible page of the spreadsheet category. When
        /// neither exists the selected page is set to null.
        /// </summary>
        private void SelectRibbonPage() {
            if(KeepRibbonPageSelection) {
                return;
            }
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                if(defaultSpreadsheetPage != null) {
                    defaultSpreadsheetPage = GetUpdatedPage(defaultSpreadsheetPage);
                }
                if(defaultSpreadsheetPage == null || !defaultSpreadsheetPage.Visible) {
                    defaultSpreadsheetPage = GetSpreadsheetDefaultPage(mainRibbon);
                }
                mainRibbon.SelectedPage = defaultSpreadsheetPage;
            }
        }
        private void SetVisibleToSpreadsheetCategory(RibbonControl mainRibbon, bool visibility) {
            // Looks in MergedCategories, where the spreadsheet category is found on the main
            // ribbon; a null ribbon or a missing category changes nothing.
            var spreadsheetCategoryPage = mainRibbon?.MergedCategories.GetCategoryByText(spreadsheetContextTabName);
            if(spreadsheetCategoryPage != null) {
                spreadsheetCategoryPage.Visible = visibility;
            }
        }
        /// <summary>
        /// Searches the main ribbon's pages first and then each merged category, matching runtime
        /// type and caption; returns null when nothing matches or no main ribbon is found.
        /// </summary>
        private RibbonPage GetUpdatedPage(RibbonPage selectedPage) {
            RibbonPage page = null;
            var mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                page = mainRibbon.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
                if(page == null) {
                    foreach(RibbonPageCategory category in mainRibbon.MergedCategories) {
                        var spreadsheetPage = category.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
                        if(spreadsheetPage != null) {
                            page = spreadsheetPage;
                            break;
                        }
                    }
                }
            }
            return page;
        }
        /// <summary>
        /// Returns the first visible page of the merged spreadsheet category, or null.
        /// </summary>
        private RibbonPage GetSpreadsheetDefaultPage(RibbonControl mainRibbon) {
            RibbonPage result =  null;
            var category = mainRibbon.MergedCategories.GetCategoryByText(spreadsheetContextTabName);
            if(category != null) {
                result = category.Pages.FirstOrDefault(p => p.Visible);
            }
            return result;
        }
        [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true)]
        protected virtual void HideSpreadsheetPagesFromRibbon() {
            SetVisibleToSpreadsheetCategory(OfficeRibbonHelper.GetMainRibbon(TargetFrame), visibility: false);
            if(spreadsheetRibbonCategories != null) {
                foreach(var category in spreadsheetRibbonCategories) {
                    category.Visible = false;
                }
            }
        }
        /// <summary>
        /// Counts as active when the focused control of the main ribbon's form is the ribbon or
        /// lies inside it, so clicking a ribbon command keeps the pages. It also counts when the
        /// chain of nested active controls reaches a spreadsheet control or container. Returns
        /// false when there is no ribbon form, host form or active control.
        /// </summary>
        private bool SpreadsheetIsActive() {
            bool isActive = false;
            var ribbonForm = OfficeRibbonHelper.GetMainRibbonForm(TargetFrame);
            if(ribbonForm != null) {
                var form = ribbonForm.FindForm();
                if(form != null && form.ActiveControl != null) {
                    if(ribbonForm.Ribbon != null && ControlFromRibbon(ribbonForm.Ribbon, form.ActiveControl)) {
                        isActive = true;
                    }
                    else {
                        isActive = SpreadsheetIsActive(form.ActiveControl);
                    }
                }
            }
            return isActive;
        }
        /// <summary>
        /// Follows ActiveControl down through nested ContainerControls; the descent stops at null
        /// or at a control that is not a container.
        /// </summary>
        private bool SpreadsheetIsActive(Control control) {
            bool isActive = control is SpreadsheetControl || control is SpreadsheetContainer;
            if((!isActive) && (control != null) && (control is ContainerControl)) {
                isActive = SpreadsheetIsActive(((ContainerControl)control).ActiveControl);
            }
            return isActive;
        }
        /// <summary>
        /// Depth-first search of the control tree under mainControl for activeControl.
        /// </summary>
        private bool ControlFromRibbon(Control mainControl, Control activeControl) {
            if(activeControl == mainControl) {
                return true;
            }
            else {
                foreach(Control childControl in mainControl.Controls) {
                    if(childControl == activeControl) {
                        return true;
                    }
                    if(childControl.Controls.Count > 0 && ControlFromRibbon(childControl, activeControl)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when the host form has no active child Form, or when the active child Form
        /// is the one holding the spreadsheet's parent; false without a ribbon form or control.
        /// </summary>
        private bool ControlFromActiveForm(SpreadsheetControl spreadsheetControl) {
            var ribbonForm = OfficeRibbonHelper.GetMainRibbonForm(TargetFrame);
            if(ribbonForm != null && spreadsheetControl != null) {
                var parent = ((ContainerControl)spreadsheetControl.Parent)?.ParentForm;
                var activeForm = ribbonForm.FindForm()?.ActiveControl as Form;
                return activeForm == null || activeForm == parent;
            }
            return false;
        }
        /// <summary>
        /// The shared bar controller makes ribbon commands act on the given control.
        /// </summary>
        private void ChangeSelectedSpreadsheetInRibbon(SpreadsheetControl spreadsheetControl) {
            if(spreadsheetBarController != null) {
                spreadsheetBarController.SpreadsheetControl = spreadsheetControl;
            }
        }
        /// <summary>
        /// Unmerges the detail view ribbon that OfficeRibbonHelper finds for the target frame;
        /// nothing happens when none is found.
        /// </summary>
        protected virtual void UnMergeRibbon() {
            var ribbon = OfficeRibbonHelper.GetDetailViewRibbon(TargetFrame);
            ribbon?.UnMergeRibbon();
        }
        /// <summary>
        /// Builds a ribbon of the chosen toolbar type, adds undo and redo to the Home page, and
        /// then hides the File tab those items were taken from.
        /// </summary>
        protected virtual RibbonControl CreateRibbonCore(SpreadsheetControl spreadsheetControl) {
            var toolbarType = GetSpreadsheetToolbarType();
            var ribbonControl = spreadsheetControl.CreateRibbon(toolbarType);
            CreateEditingRibbonPage(ribbonControl);
            HideTab<FileRibbonPage>(ribbonControl);
            return ribbonControl;
        }
        /// <summary>
        /// When a Home page exists, it is renamed and inserted at index 0 of the default category's
        /// pages. An Editing group holding undo and redo, taken from the File page's common group,
        /// is inserted as Home's first group only when a File page exists.
        /// </summary>
        private void CreateEditingRibbonPage(RibbonControl ribbonControl) {
            var homeRibbonPage = ribbonControl.DefaultPageCategory.Pages.FirstOrDefault(p => p is HomeRibbonPage);
            if(homeRibbonPage != null) {
                homeRibbonPage.Text = GetLocalizedString(XtraSpreadsheetStringId.ContextTabNameSpreadsheetDefault);
                var fileRibbonPage = ribbonControl.DefaultPageCategory.Pages.FirstOrDefault(p => p is FileRibbonPage);
                if(fileRibbonPage != null) {
                    RibbonPageGroup editingPageGroup = new RibbonPageGroup(GetLocalizedString(XtraSpreadsheetStringId.PageGroupNameEditing));
                    editingPageGroup.ShowCaptionButton = false;
                    var commonPageGroup = fileRibbonPage.Groups.FirstOrDefault(p => p is CommonRibbonPageGroup);
                    if(commonPageGroup != null) {
                        AddItemFromGroup(editingPageGroup, commonPageGroup, SpreadsheetCommandId.FileUndo);
                        AddItemFromGroup(editingPageGroup, commonPageGroup, SpreadsheetCommandId.FileRedo);
                    }
                    homeRibbonPage.Groups.Insert(0, editingPageGroup);
                }
                ribbonControl.DefaultPageCategory.Pages.Insert(0, homeRibbonPage);
            }
        }
        /// <summary>
        /// Matches the button whose CommandName equals the enum's name and links the same BarItem
        /// into the target group; adds nothing when no button matches.
        /// </summary>
        private static void AddItemFromGroup(RibbonPageGroup targetGroup, RibbonPageGroup sourceGroup, SpreadsheetCommandId commandId) {
            var sourceItemLink = sourceGroup.ItemLinks.FirstOrDefault(link => link.Item is SpreadsheetCommandBarButtonItem commandItem && commandItem.CommandName == commandId.ToString());
            if(sourceItemLink != null) {
                BarItem barItem = sourceItemLink.Item;
                targetGroup.ItemLinks.Add(barItem);
            }
        }
        private static string GetLocalizedString(XtraSpreadsheetStringId stringId) {
            return XtraSpreadsheetLocalizer.GetString(stringId);
        }

        /// <summary>
        /// Ribbon wins only outside popup forms; otherwise Bars is chosen if any editor asks for
        /// bars. For example, a popup whose only editor wants Ribbon yields None, while editors
        /// wanting Ribbon and Bars in a popup yield Bars.
        /// </summary>
        public MenuManagerType GetMenuManagerType() {
            MenuManagerType resultMenuManagerType = MenuManagerType.None;
            var spreadsheetPropertyEditors = SpreadsheetPropertyEditorHelper.GetSpreadsheetPropertyEditors(View);
            if(!(TargetFrame.Template is PopupForm) && spreadsheetPropertyEditors.Any(p => p.MenuManagerType == MenuManagerType.Ribbon)) {
                resultMenuManagerType = MenuManagerType.Ribbon;
            }
            else if(spreadsheetPropertyEditors.Any(p => p.MenuManagerType == MenuManagerType.Bars)) {
                resultMenuManagerType = MenuManagerType.Bars;
            }
            return resultMenuManagerType;
        }

        /// <summary>
        /// Without subscribers the default type is used; with several subscribers they share one
        /// args object, so the last value written wins.
        /// </summary>
        private SpreadsheetToolbarType GetSpreadsheetToolbarType() {
            var toolbarType = SpreadsheetPropertyEditor.DefaultSpreadsheetToolbarType;
            if(CustomizeSpreadsheetToolbarType != null) {
                CustomizeSpreadsheetToolbarTypeEventArgs args = new CustomizeSpreadsheetToolbarTypeEventArgs();
                args.SpreadsheetToolbarType = SpreadsheetPropertyEditor.DefaultSpreadsheetToolbarType;
                CustomizeSpreadsheetToolbarType?.Invoke(this, args);
                toolbarType = args.SpreadsheetToolbarType;
            }
            return toolbarType;
        }
        /// <summary>
        /// Stores the whole bar layout in the application model as a base64 string, replacing any
        /// earlier one.
        /// </summary>
        private void BarManager_EndCustomization(object sender, EventArgs e) {
            BarManager barManager = sender as BarManager;
            MemoryStream stream = new MemoryStream();
            barManager.SaveLayoutToStream(stream);
            var iModelSpreadsheetBarManagerLayout = Application.Model.Application.Options as ISpreadsheetModelBarManagerLayout;
            if(iModelSpreadsheetBarManagerLayout != null) {
                iModelSpreadsheetBarManagerLayout.SpreadsheetBarManagerLayout = Convert.ToBase64String(stream.ToArray());
            }
        }
        /// <summary>
        /// Each object change adds a one-shot UpdateUI handler, so the spreadsheet pages are shown
        /// or hidden again after the new object is displayed.
        /// </summary>
        private void SpreadsheetPropertyEditor_CurrentObjectChanged(object sender, EventArgs e) {
            var spreadsheetPropertyEditor = sender as SpreadsheetPropertyEditor;
            if(spreadsheetPropertyEditor != null) {
                spreadsheetPropertyEditor.SpreadsheetControl.UpdateUI += SpreadsheetControl_UpdateUI;
            }
        }
        /// <summary>
        /// The bar controller is retargeted on every Enter, but pages are shown and selected only
        /// when the focus check passes.
        /// </summary>
        private void SpreadsheetControl_Enter(object sender, EventArgs e) {
            var spreadsheetControl = (SpreadsheetControl)sender;
            ChangeSelectedSpreadsheetInRibbon(spreadsheetControl);
            if(SpreadsheetIsActive()) {
                ShowSpreadsheetTextRibbon();
                ShowSpreadsheetPagesInRibbon();
                SelectRibbonPage();
            }
        }
        /// <summary>
        /// Shows the merged category and the one found in spreadsheetRibbonControl's own
        /// PageCategories. Unless KeepRibbonPageSelection is set, it selects the first page of the
        /// total category.
        /// </summary>
        private void ShowSpreadsheetTextRibbon() {
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                SetVisibleToSpreadsheetCategory(mainRibbon, visibility: true);
                if(spreadsheetRibbonControl != null) {
                    RibbonPageCategory category = spreadsheetRibbonControl.PageCategories.GetCategoryByText(spreadsheetContextTabName);
                    if(category != null) {
                        category.Visible = true;
                    }
                    if(spreadsheetRibbonControl.TotalPageCategory != null
                        && spreadsheetRibbonControl.TotalPageCategory.Pages.Count > 0
                        && !KeepRibbonPageSelection
                    ) {
                        spreadsheetRibbonControl.SelectedPage = spreadsheetRibbonControl.TotalPageCategory.Pages[0];
                    }
                }
            }
        }
        /// <summary>
        /// Remembers the current ribbon page, then defers the hide decision to the next Idle event
        /// so the check sees where focus moved. The handler unsubscribes itself and runs once.
        /// Pages are hidden only when the spreadsheet's form is the active one and focus is on
        /// neither a spreadsheet nor the ribbon.
        /// </summary>
        private void SpreadsheetControl_Leave(object sender, EventArgs e) {
            var spreadsheetControl = (SpreadsheetControl)sender;
            defaultSpreadsheetPage = OfficeRibbonHelper.GetMainRibbon(TargetFrame)?.SelectedPage;
            EventHandler eventHandler = null;
            eventHandler = (s, ee) => {
                System.Windows.Forms.Application.Idle -= eventHandler;
                if(ControlFromActiveForm(spreadsheetControl) && !SpreadsheetIsActive()) {
                    HideSpreadsheetPagesFromRibbon();
                }
            };
            System.Windows.Forms.Application.Idle += eventHandler;
        }
        /// <summary>
        /// Runs once per subscription: it shows and selects the spreadsheet pages if a spreadsheet
        /// has focus, otherwise it hides them.
        /// </summary>
        private void SpreadsheetControl_UpdateUI(object sender, EventArgs e) {
            var spreadsheetControl = (SpreadsheetControl)sender;
            spreadsheetControl.UpdateUI -= SpreadsheetControl_UpdateUI;
            if(SpreadsheetIsActive()) {
                ShowSpreadsheetPagesInRibbon();
                SelectRibbonPage();
                return;
            }
            HideSpreadsheetPagesFromRibbon();
        }
        /// <summary>
        /// Runs once after CreateRibbon, hiding the pages if no spreadsheet has focus at the first
        /// UI update.
        /// </summary>
        private void SpreadsheetControl_UpdateUI_Leave(object sender, EventArgs e) {
            var spreadsheetControl = (SpreadsheetControl)sender;
            spreadsheetControl.UpdateUI -= SpreadsheetControl_UpdateUI_Leave;
            if(!SpreadsheetIsActive()) {
                HideSpreadsheetPagesFromRibbon();
            }
        }
        /// <summary>
        /// Resets the frame fallback and gives the controller an empty container, so ribbon objects
        /// cached for the previous view are not reused.
        /// </summary>
        protected override void OnViewChanged() {
            base.OnViewChanged();
            TargetFrame = null;
            RibbonObjectsContainer = new SpreadsheetRibbonObjectsContainer();
        }
        /// <summary>
        /// Clears per-activation state so the next CreateRibbon builds again. It detaches
        /// CurrentObjectChanged only from editors cached by GetPropertyEditors.
        /// </summary>
        protected override void OnDeactivated() {
            spreadsheetRibbonControl = null;
            spreadsheetBarController = null;
            if(spreadsheetEditors != null) {
                foreach(var spreadsheetEditor in spreadsheetEditors) {
                    spreadsheetEditor.CurrentObjectChanged -= SpreadsheetPropertyEditor_CurrentObjectChanged;
                }
            }
            spreadsheetEditors = null;
            defaultSpreadsheetPage = null;
            serviceController = null;
            base.OnDeactivated();
        }
        /// <summary>
        /// SetupOfficeControl relies on this lookup; before activation the service controller is
        /// null and setup is skipped.
        /// </summary>
        protected override void OnActivated() {
            base.OnActivated();
            serviceController = TargetFrame.GetController<SpreadsheetServiceController>();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }

        /// <summary>
        /// Hands the editor's existing spreadsheet control to the service controller; other editors
        /// and a null control are ignored.
        /// </summary>
        public void SetupOfficeControl(PropertyEditor editor) {
            if(editor is SpreadsheetPropertyEditor spreadsheetPropertyEditor) {
                if(spreadsheetPropertyEditor.SpreadsheetControl != null) {
                    serviceController?.SetupSpreadsheetControl(spreadsheetPropertyEditor, spreadsheetPropertyEditor.SpreadsheetControl);
                }
            }
        }
        /// <summary>
        /// Overrides the Frame fallback until the next view change resets it.
        /// </summary>
        void IMenuManagerController.SetFrame(Frame frame) {
            targetFrame = frame;
        }
    }
}
