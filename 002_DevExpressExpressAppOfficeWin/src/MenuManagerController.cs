/*
 * Shows either standalone toolbars or a merged ribbon for the rich text property editors of a
 * detail view. GetMenuManagerType picks Ribbon or Bars from the editors' own settings. CreateBars
 * builds a top-docked strip of bars for one editor and keeps its layout as Base64 in the
 * application model. CreateRibbon builds the rich edit ribbon categories, merges them into the
 * main ribbon, and shares them and a single bar controller through RibbonObjectsContainer. Enter,
 * Leave and self-removing UpdateUI handlers then show the contextual category and pick a page
 * while a rich editor or the ribbon has focus, and hide it otherwise.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Commands.Ribbon;
using DevExpress.XtraBars.Ribbon;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Native;
using DevExpress.XtraRichEdit.UI;
using System.IO;

namespace DevExpress.ExpressApp.Office.Win {
    public class MenuManagerController : ObjectViewController, IMenuManagerController {
        RichEditBarController richEditBarController;
        IEnumerable<RichTextPropertyEditor> richEditors;
        RibbonControl richRibbonControl;
        string richTextContextTabName;
        RibbonPage defaultRichPage;
        RichTextServiceController serviceController;
        List<RibbonPageCategory> richRibbonCategories;
        Frame targetFrame;
        /// <summary>
        /// Falls back lazily to the controller's own Frame when SetFrame gave none. OnViewChanged
        /// sets it to null, so the next read picks Frame again.
        /// </summary>
        Frame TargetFrame {
            get {
                if(targetFrame == null) {
                    targetFrame = Frame;
                }
                return targetFrame;
            }
            set {
                targetFrame = value;
            }
        }
        public event EventHandler<CustomizeRichEditToolbarTypeEventArgs> CustomizeRichEditToolbarType;
        public bool KeepRibbonPageSelection { get; set; }
        /// <summary>
        /// Carries the built ribbon categories and bar controller between CreateRibbon calls.
        /// OnViewChanged replaces it with an empty instance, so the next view builds both again.
        /// </summary>
        public RichTextRibbonObjectsContainer RibbonObjectsContainer { get; set; } = new RichTextRibbonObjectsContainer();
        public Type PropertyEditorType { get; } = typeof(RichTextPropertyEditor);
        public MenuManagerController() {
            // This caption is the contextual category's text and the lookup key in both
            // PageCategories and MergedCategories. When localization yields null or empty,
            // "RichText" is used instead.
            richTextContextTabName = CaptionHelper.GetLocalizedText("Captions", "RichTextContextTabName");
            if(string.IsNullOrEmpty(richTextContextTabName)) {
                richTextContextTabName = "RichText";
            }
            TargetViewType = ViewType.DetailView;
        }
        public IEnumerable<PropertyEditor> GetPropertyEditors() {
            // Cached so that OnDeactivated can later detach the CurrentObjectChanged handler from
            // these editors.
            richEditors = RichTextPropertyEditorHelper.GetRichTextPropertyEditors(View);
            return richEditors;
        }
        public void CreateBars(PropertyEditor propertyEditor) {
            RichTextPropertyEditor richEditor = propertyEditor as RichTextPropertyEditor;
            if(richEditor != null) {
                CreateBars(richEditor);
            }
        }
        protected virtual void CreateBars(RichTextPropertyEditor richEditor) {
            // Mailings is always OR-ed into the type, so the mail merge bar always exists here.
            // HideMailMergeBar then hides it for objects that are not IRichTextMailMergeData.
            RichEditToolbarType richEditToolbarType = GetRichEditToolbarType() | RichEditToolbarType.Mailings;
            BarManager barManager = RichTextBarsCreator.CreateBarManager(richEditor.RichEditControl, richEditToolbarType);
            // Every bar is moved onto this one standalone dock control. It is docked to the top,
            // is transparent, and does not trigger validation when clicked.
            StandaloneBarDockControl dockControlTop = new StandaloneBarDockControl();
            barManager.DockControls.Add(dockControlTop);
            dockControlTop.AllowTransparency = true;
            dockControlTop.BackColor = System.Drawing.Color.Transparent;
            dockControlTop.CausesValidation = false;
            dockControlTop.Dock = DockStyle.Top;
            dockControlTop.AutoSize = true;
            foreach(Bar bar in barManager.Bars) {
                bar.OptionsBar.DrawBorder = false;
                bar.StandaloneBarDockControl = dockControlTop;
                bar.DockStyle = BarDockStyle.Standalone;
            }
            barManager.HideBarsWhenMerging = false;
            // Each customization is saved back to the model, and GetBarManagerLayout reads it for
            // bars created later.
            barManager.EndCustomization += BarManager_EndCustomization;
            barManager.Form = (Control)richEditor.Control;
            // The saved layout is applied only after all bars are docked. The mail merge bar is
            // hidden after the restore, so the restored layout does not undo the hide.
            Stream barManagerLayout = GetBarManagerLayout();
            if (barManagerLayout != null) {
                barManager.RestoreLayoutFromStream(barManagerLayout);
            }
            HideMailMergeBar(barManager);
        }
        /// <summary>
        /// Ribbon wins over Bars, except when the target frame's template is a PopupForm, where
        /// Ribbon is never returned. For example, editors [Ribbon, Bars] give Ribbon in a normal
        /// window and Bars in a popup. [Ribbon] alone in a popup gives None.
        /// </summary>
        public MenuManagerType GetMenuManagerType() {
            MenuManagerType result = MenuManagerType.None;
            IEnumerable<RichTextPropertyEditor> richTextEditors = RichTextPropertyEditorHelper.GetRichTextPropertyEditors(View);
            if(!(TargetFrame.Template is PopupForm)) {
                if(richTextEditors.Any(p => p.MenuManagerType == MenuManagerType.Ribbon)) {
                    return MenuManagerType.Ribbon;
                }
            }
            if(richTextEditors.Any(p => p.MenuManagerType == MenuManagerType.Bars)) {
                result = MenuManagerType.Bars;
            }
            return result;
        }
        void HideMailMergeBar(BarManager barManager) {
            // If the view or its type info is null, Type.IsAssignableFrom(null) returns false, so
            // the mail merge bar is hidden in that case too.
            if(!typeof(IRichTextMailMergeData).IsAssignableFrom(View?.ObjectTypeInfo?.Type)) {
                foreach(Bar bar in barManager.Bars) {
                    if(bar is MailMergeBar) {
                        bar.Visible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the options don't implement IModelBarManagerLayout or the stored
        /// string is empty. Otherwise it returns a memory stream over the Base64-decoded bytes.
        /// </summary>
        Stream GetBarManagerLayout() {
            IModelBarManagerLayout barManagerOptions = Application?.Model?.Application?.Options as IModelBarManagerLayout;
            Stream result = null;
            if (barManagerOptions != null) {
                string layout = barManagerOptions.BarManagerLayout;
                if (!string.IsNullOrEmpty(layout)) {
                    result = new MemoryStream(Convert.FromBase64String(layout));
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true only when this call created a bar controller and stored it in the
        /// container. The first call records the main ribbon and, unless the container already
        /// holds categories, builds and merges them. Later calls skip that setup. Every call still
        /// wires the editor's events and adds the stored ribbon to the editor's control.
        /// </summary>
        public bool CreateRibbon(PropertyEditor editor, RibbonControl mainRibbonControl) {
            bool result = false;
            RichTextPropertyEditor richEditor = editor as RichTextPropertyEditor;
            if(richEditor != null) {
                // An editor that already has a menu manager keeps it.
                if(richEditor.RichEditControl.MenuManager == null) {
                    richEditor.RichEditControl.MenuManager = mainRibbonControl;
                }
                if(richRibbonControl == null) {
                    richRibbonControl = mainRibbonControl;
                    richRibbonCategories = RibbonObjectsContainer.RichRibbonCategories;
                    if(richRibbonCategories == null) {
                        RibbonControl ribbonControl = CreateRibbonCore(richEditor.RichEditControl);
                        CreateContextualTabs(ribbonControl, mainRibbonControl);
                        RibbonObjectsContainer.RichRibbonCategories = richRibbonCategories;
                    }
                    richEditBarController = RibbonObjectsContainer.RichEditBarController;
                    if (richEditBarController == null) {
                        // The first editor's bar controller is reused for all editors.
                        // ChangeSelectedRichInRibbon points it at whichever editor gains focus.
                        richEditBarController = ((IBarControllerOwner)richEditor.RichEditControl).BarController;
                        richEditBarController.Control = richEditor.RichEditControl;
                        RibbonObjectsContainer.RichEditBarController = richEditBarController;
                        result = true;
                    }
                }
                richEditor.CurrentObjectChanged += RichTextPropertyEditor_CurrentObjectChanged;
                ((Control)richEditor.Control).Controls.Add(richRibbonControl);               
                richEditor.RichEditControl.Leave += RichEditControl_Leave;
                richEditor.RichEditControl.Enter += RichEditControl_Enter;             
                // A one-shot handler, removed on its first UpdateUI, that hides the rich pages if
                // no rich editor is active once the editor first updates.
                richEditor.RichEditControl.UpdateUI += RichEditControl_UpdateUI_Leave;
            }
            return result;
        }
        /// <summary>
        /// Skipped when the main ribbon already has a category with the tab name. In that case
        /// richRibbonCategories stays null, and hiding then affects only the merged category.
        /// </summary>
        void CreateContextualTabs(RibbonControl ribbonControl, RibbonControl mainRibbon) {
            if(ribbonControl != null) {
                if(mainRibbon.PageCategories.GetCategoryByText(richTextContextTabName) == null) {
                    RibbonPageCategory richTextCategory = new RibbonPageCategory();
                    richTextCategory.Text = richTextContextTabName;
                    richTextCategory.Visible = false;
                    // Moves every page of the generated ribbon's default category into a new
                    // hidden contextual category. It iterates a copied array, so the loop does not
                    // depend on the live collection it is moving pages out of.
                    foreach(RibbonPage page in ribbonControl.DefaultPageCategory.Pages.ToArray()) {
                        richTextCategory.Pages.Add(page);
                    }
                    // Keeps only the generic rich edit command categories, then casts them back to
                    // RibbonPageCategory for the list.
                    richRibbonCategories = ribbonControl.PageCategories.OfType<ControlCommandBasedRibbonPageCategory<RichEditControl, RichEditCommandId>>().OfType<RibbonPageCategory>().ToList();
                    // The contextual category goes first and the command categories are appended
                    // at the end. It is then added to the list, so the hide loops cover it too.
                    mainRibbon.PageCategories.Insert(0, richTextCategory);
                    foreach(RibbonPageCategory category in richRibbonCategories) {
                        mainRibbon.PageCategories.Insert(mainRibbon.PageCategories.Count, category);
                    }
                    richRibbonCategories.Add(richTextCategory);
                }
            }
        }
        void ShowRichTextPagesInRibbon() {
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                SetVisibleToRichTextCategory(mainRibbon, true);
            }
        }
        /// <summary>
        /// Re-resolves the page remembered on Leave by matching type and text, first in the main
        /// ribbon's pages and then in its merged categories. If that page is missing or invisible,
        /// it falls back to the Mailings page for IRichTextMailMergeData objects and to the Home
        /// page otherwise. The selected page can end up null when none matches.
        /// </summary>
        void SelectRibbonPage() {
            if(KeepRibbonPageSelection) {
                return;
            }
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                if(defaultRichPage != null) {
                    defaultRichPage = GetUpdatedPage(defaultRichPage);
                }
                if((defaultRichPage == null) || !defaultRichPage.Visible) {
                    defaultRichPage = GetRichEditDefaultPage(mainRibbon);
                }
                mainRibbon.SelectedPage = defaultRichPage;
            }
        }
        /// <summary>
        /// Toggles the merged copy of the contextual category, not the source one. A null ribbon is
        /// tolerated.
        /// </summary>
        void SetVisibleToRichTextCategory(RibbonControl mainRibbon, bool visibility) {
            RibbonPageCategory mergedCategory = mainRibbon?.MergedCategories.GetCategoryByText(richTextContextTabName);
            if(mergedCategory != null) {
                mergedCategory.Visible = visibility;
            }
        }
        RibbonPage GetUpdatedPage(RibbonPage selectedPage) {
            RibbonPage result = null;
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                result = mainRibbon.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
                if(result == null) {
                    foreach (RibbonPageCategory category in mainRibbon.MergedCategories) {
                        var selectedPageFromCategory = category.Pages.FirstOrDefault(p => p.GetType() == selectedPage.GetType() && p.Text == selectedPage.Text);
                        if(selectedPageFromCategory != null) {
                            result = selectedPageFromCategory;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        RibbonPage GetRichEditDefaultPage(RibbonControl mainRibbon) {
            RibbonPage result = null;
            RibbonPageCategory mergedCategory = mainRibbon.MergedCategories.GetCategoryByText(richTextContextTabName);
            if(mergedCategory != null) {
                if(View != null && View.ObjectTypeInfo != null && typeof(IRichTextMailMergeData).IsAssignableFrom(View.ObjectTypeInfo.Type)) {
                    result = mergedCategory.Pages.FirstOrDefault(p => p is MailingsRibbonPage);
                }
                else {
                    result = mergedCategory.Pages.FirstOrDefault(p => p is HomeRibbonPage);
                }
            }
            return result;
        }
        [DXHelpExclude(true), EditorBrowsable(EditorBrowsableState.Never)]
        protected virtual void HideRichTextPagesFromRibbon() {
            SetVisibleToRichTextCategory(OfficeRibbonHelper.GetMainRibbon(TargetFrame), false);
            if (richRibbonControl != null && richRibbonCategories != null) {
                foreach (RibbonPageCategory category in richRibbonCategories) {
                    category.Visible = false;
                }
            }
        }
        /// <summary>
        /// True when the focused control of the main ribbon form is the ribbon or lies inside it,
        /// so clicking ribbon commands still counts as editing. Otherwise it follows ActiveControl
        /// down to a rich editor.
        /// </summary>
        bool RichEditorIsActive() {
            bool result = false;
            var mainRibbonForm = OfficeRibbonHelper.GetMainRibbonForm(TargetFrame);
            if(mainRibbonForm != null) {
                Form activeForm = mainRibbonForm.FindForm();
                if(activeForm != null && activeForm.ActiveControl != null) {
                    if (mainRibbonForm.Ribbon != null && ControlFromRibbon(mainRibbonForm.Ribbon, activeForm.ActiveControl)) {
                        result = true;
                    }
                    else {
                        result = RichEditorIsActive(activeForm.ActiveControl);
                    }
                }
            }
             return result;
        }
        bool RichEditorIsActive(Control control) {
            // The recursion descends through nested ContainerControl.ActiveControl and stops at
            // null or at a control that is not a container.
            bool result = control is RichEditControl || control is RichEditorContainer;
            if(!result && control != null && control is ContainerControl) {
                result = RichEditorIsActive(((ContainerControl)control).ActiveControl);
            }
            return result;           
        }
        /// <summary>
        /// A depth-first search of the control tree under mainControl for activeControl.
        /// </summary>
        bool ControlFromRibbon(Control mainControl, Control activeControl) {
            if(activeControl == mainControl) {
                return true;
            }
            foreach(Control control in mainControl.Controls) {
                if (control == activeControl) {
                    return true;
                }
                if (control.Controls.Count > 0 && ControlFromRibbon(control, activeControl)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when the main form's active control is not a Form, or is the form that holds this
        /// editor. The deferred Leave handler uses it so that focus in a different child form does
        /// not hide the pages. It is false without a main ribbon form or without a control.
        /// </summary>
        bool ControlFromActiveForm(RichEditControl richEditControl) {
            RibbonForm mainRibbonForm = OfficeRibbonHelper.GetMainRibbonForm(TargetFrame);
            if(mainRibbonForm != null && richEditControl != null) {
                var sourceForm = ((ContainerControl)richEditControl.Parent)?.ParentForm;
                var targetForm = mainRibbonForm.FindForm()?.ActiveControl as Form;
                return targetForm == null || targetForm == sourceForm;
            }
            return false;
        }
        void ChangeSelectedRichInRibbon(RichEditControl richEditControl) {
            if(richEditBarController != null) {
                // Retargets the shared bar controller, so ribbon commands act on the editor that
                // just gained focus.
                richEditBarController.RichEditControl = richEditControl;
            }
        }
        protected virtual void UnMergeRibbon() {
            OfficeRibbonHelper.GetDetailViewRibbon(TargetFrame)?.UnMergeRibbon();
        }
        /// <summary>
        /// Builds a separate ribbon that serves only as a source of pages and categories for
        /// CreateContextualTabs to move into the main ribbon.
        /// </summary>
        protected virtual RibbonControl CreateRibbonCore(RichEditControl richEditControl) {
            RichEditToolbarType richEditToolbarType = GetRichEditToolbarType();
            RichTextRibbonProvider ribbonProvider = new RichTextRibbonProvider(richEditControl);
            return ribbonProvider.CreateRibbon(richEditToolbarType);
        }
        /// <summary>
        /// Starts from the editor's default type. Handlers of CustomizeRichEditToolbarType may
        /// replace e.RichEditToolbarType, and the value left after the last handler is used.
        /// </summary>
        RichEditToolbarType GetRichEditToolbarType() {
            RichEditToolbarType result = RichTextPropertyEditor.DefaultRichEditToolbarType;
            if (CustomizeRichEditToolbarType != null) {
                CustomizeRichEditToolbarTypeEventArgs e = new CustomizeRichEditToolbarTypeEventArgs();
                e.RichEditToolbarType = RichTextPropertyEditor.DefaultRichEditToolbarType;
                CustomizeRichEditToolbarType(this, e);
                result = e.RichEditToolbarType;
            }
            return result;
        }
        void BarManager_EndCustomization(object sender, EventArgs e) {
            BarManager barManager = sender as BarManager;
            var stream = new System.IO.MemoryStream();
            barManager.SaveLayoutToStream(stream);
            IModelBarManagerLayout barManagerOptions = Application.Model.Application.Options as IModelBarManagerLayout;
            if(barManagerOptions != null) {
                barManagerOptions.BarManagerLayout = System.Convert.ToBase64String(stream.ToArray());
            }
        }    
        /// <summary>
        /// Each change of the current object adds a one-shot UpdateUI handler that shows or hides
        /// the rich pages for the new object.
        /// </summary>
        void RichTextPropertyEditor_CurrentObjectChanged(object sender, EventArgs e) {
            RichTextPropertyEditor currentEditor = sender as RichTextPropertyEditor;
            if (currentEditor != null) {
                currentEditor.RichEditControl.UpdateUI += RichEditControl_UpdateUI;
            }
        }
        void RichEditControl_Enter(object sender, EventArgs e) {
            RichEditControl richEditControl = (RichEditControl)sender;
            SVGIconsRemover.Execute<object>(() => {
                ChangeSelectedRichInRibbon(richEditControl);
                return null;
            });
            // The one-shot UpdateUI_Enter selects a page after the control updates. The ribbon is
            // also shown right away when a rich editor is already active.
            richEditControl.UpdateUI += RichEditControl_UpdateUI_Enter;
            if(RichEditorIsActive()) {
                ShowRichTextRibbon();
            }
        }
        void ShowRichTextRibbon() {
            RibbonControl mainRibbon = OfficeRibbonHelper.GetMainRibbon(TargetFrame);
            if(mainRibbon != null) {
                SetVisibleToRichTextCategory(mainRibbon, true);
                if(richRibbonControl != null) {
                    RibbonPageCategory category = richRibbonControl.PageCategories.GetCategoryByText(richTextContextTabName);
                    if (category != null) {
                        category.Visible = true;
                    }
                    // Selects the first page of the total page category unless
                    // KeepRibbonPageSelection is set.
                    if (richRibbonControl.TotalPageCategory != null && richRibbonControl.TotalPageCategory.Pages.Count > 0 && !KeepRibbonPageSelection) {
                        richRibbonControl.SelectedPage = richRibbonControl.TotalPageCategory.Pages[0];
                    }
                }
            }
        }
        void RichEditControl_Leave(object sender, EventArgs e) {
            RichEditControl richEditControl = (RichEditControl)sender;
            // Remembers the selected page so that SelectRibbonPage can restore it later.
            defaultRichPage = OfficeRibbonHelper.GetMainRibbon(TargetFrame)?.SelectedPage;
            EventHandler onIdle = null;
            // Hiding waits for the next Application.Idle, when focus has settled. The handler
            // detaches itself first so it runs only once, and it hides only if focus stayed in
            // this form and no rich editor or ribbon is active.
            onIdle = (s, ee) => {
                System.Windows.Forms.Application.Idle -= onIdle;
                if(ControlFromActiveForm(richEditControl)) {
                    if (!RichEditorIsActive()) {
                        HideRichTextPagesFromRibbon();
                    }
                }
            };
            System.Windows.Forms.Application.Idle += onIdle;
        }
        void RichEditControl_UpdateUI(object sender, EventArgs e) {
            RichEditControl richEditControl = (RichEditControl)sender;
            // Detaches itself so it runs once per subscription. It then shows and selects pages,
            // or hides them, depending on the current focus.
            richEditControl.UpdateUI -= RichEditControl_UpdateUI;
            if(RichEditorIsActive()) {
                ShowRichTextPagesInRibbon();
                SelectRibbonPage();
            }
            else {
                HideRichTextPagesFromRibbon();
            }
        }
        void RichEditControl_UpdateUI_Leave(object sender, EventArgs e) {
            RichEditControl richEditControl = (RichEditControl)sender;
            // A one-shot handler that only hides; it never shows pages.
            richEditControl.UpdateUI -= RichEditControl_UpdateUI_Leave;
            if(!RichEditorIsActive()) {
                HideRichTextPagesFromRibbon();
            }
        }
        void RichEditControl_UpdateUI_Enter(object sender, EventArgs e) {
            RichEditControl richEditControl = (RichEditControl)sender;
            // A one-shot handler that only shows and selects pages; it never hides them.
            richEditControl.UpdateUI -= RichEditControl_UpdateUI_Enter;
            if(RichEditorIsActive()) {
                ShowRichTextPagesInRibbon();
                SelectRibbonPage();
            }
        }
        protected override void OnDeactivated() {
            richRibbonControl = null;
            richEditBarController = null;    
            // Detaches the CurrentObjectChanged handler from the editors cached by
            // GetPropertyEditors, then drops all cached state.
            if(richEditors != null) {
                foreach(RichTextPropertyEditor editor in richEditors) {
                    editor.CurrentObjectChanged -= RichTextPropertyEditor_CurrentObjectChanged;
                }
            }
            richEditors = null;
            defaultRichPage = null;
            serviceController = null;
            base.OnDeactivated();
        }
        protected override void OnActivated() {
            base.OnActivated();
            // Looked up on the target frame at activation. Until then serviceController is null,
            // and SetupOfficeControl does nothing.
            serviceController = TargetFrame.GetController<RichTextServiceController>();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnViewChanged() {
            base.OnViewChanged();
            // Resetting both makes the next view look up its frame again and build fresh ribbon
            // categories and a fresh bar controller.
            TargetFrame = null;
            RibbonObjectsContainer = new RichTextRibbonObjectsContainer();
        }
        public void SetupOfficeControl(PropertyEditor editor) {
            RichTextPropertyEditor richTextEditor = editor as RichTextPropertyEditor;
            if (richTextEditor != null && richTextEditor.RichEditControl != null) {
                serviceController?.SetupRichEditControl(richTextEditor, richTextEditor?.RichEditControl);
            }
        }
        /// <summary>
        /// Lets the caller redirect every main-ribbon lookup to another frame.
        /// </summary>
        void IMenuManagerController.SetFrame(Frame frame) {
            TargetFrame = frame;
        }        
    }
}
