/*
 * Edits a spreadsheet-valued business property with a SpreadsheetControl, hosted in a
 * SpreadsheetContainer that is returned as the editor's control. Values pass through an
 * ISpreadsheetValueStorage built for the current document format. Edits are written back when the
 * container validates or on a drag-drop. A flag and a cache make the write reuse the workbook just
 * read from the control, and let ReadValueCore skip reloading when the property still holds that
 * same object. The menu manager type is resolved lazily from the model and the application form
 * style.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraEditors;
using DevExpress.XtraSpreadsheet;
using DevExpress.Spreadsheet;
namespace DevExpress.ExpressApp.Office.Win {
    public class SpreadsheetPropertyEditor : PropertyEditor, IOfficePropertyEditor, ISupportMenuManager, IPrintableViewItem {
        public static SpreadsheetToolbarType DefaultSpreadsheetToolbarType = (SpreadsheetToolbarType)8135;
        /// <summary>
        /// Null until first read or set; the getter fills it once.
        /// </summary>
        private Nullable<MenuManagerType> menuManagerType;
        private DevExpress.Spreadsheet.DocumentFormat documentFormat = DevExpress.Spreadsheet.DocumentFormat.Xlsx;
        /// <summary>
        /// Last value read from the control; ReadValueCore compares it by reference with
        /// PropertyValue.
        /// </summary>
        private object controlValueCache;
        /// <summary>
        /// True only while WriteValueWithCaching runs, so GetControlValueCore returns the cache
        /// instead of reading the control again.
        /// </summary>
        private bool useControlValueCache;
        public SpreadsheetControl SpreadsheetControl { get; private set; }
        public SpreadsheetContainer SpreadsheetContainer { get; private set; }
        public MenuManagerType MenuManagerType {
            get {
                if (!menuManagerType.HasValue) {
                    menuManagerType = InitializeMenuManagerType();
                }
                return menuManagerType.Value;
            }
            set { menuManagerType = value; }
        }
        public DevExpress.Spreadsheet.DocumentFormat DocumentFormat {
            get {
                return documentFormat;
            }
            set {
                // A new storage is built only on an actual change, so a custom ValueStorage
                // survives setting the same format but is replaced on a different one.
                if (documentFormat != value) {
                    documentFormat = value;
                    ValueStorage = new SpreadsheetValueStorage(documentFormat);
                }
            }
        }
        public ISpreadsheetValueStorage ValueStorage { get; set; }
        public bool AllowPrint { get; set; }
        public SpreadsheetPropertyEditor(Type objectType, IModelMemberViewItem model)
            : base(objectType, model) {
            // The storage starts with the Xlsx default of documentFormat.
            ValueStorage = new SpreadsheetValueStorage(documentFormat);
            AllowPrint = false;
        }
        protected override object CreateControlCore() {
            return CreateSpreadsheetControlCore();
        }
        protected override void OnAllowEditChanged() {
            base.OnAllowEditChanged();
            // Before the control exists there is nothing to sync; CreateSpreadsheetControlCore
            // applies AllowEdit itself.
            if (SpreadsheetControl != null) {
                SpreadsheetControl.ReadOnly = !AllowEdit;
            }
        }
        /// <summary>
        /// Returns the container, not the SpreadsheetControl, so base.Control and
        /// IOfficePropertyEditor.Control both refer to the container.
        /// </summary>
        protected virtual object CreateSpreadsheetControlCore() {
            SpreadsheetControl = new SpreadsheetControl();
            SpreadsheetControl.ReadOnly = !AllowEdit;
            SpreadsheetControl.Location = new Point(0, 0);
            SpreadsheetControl.Dock = DockStyle.Fill;
            SpreadsheetControl.ModifiedChanged += SpreadsheetControl_ModifiedChanged;
            SpreadsheetContainer = new SpreadsheetContainer(SpreadsheetControl);
            SpreadsheetContainer.Validating += SpreadsheetControl_Validating;
            SpreadsheetControl.DragDrop += SpreadsheetControl_DragDrop;
            // The formula bar is on unless the model implements
            // IModelSpreadsheetPropertyEditorSettings with EnableFormulaBar false.
            if (FormulaBarIsEnabled()) {
                var splitter = new SplitterControl();
                splitter.Dock = DockStyle.Top;
                splitter.Location = new Point(0, 24);
                splitter.MinSize = 20;
                splitter.Size = new Size(splitter.Size.Width, 5);
                var formulaBar = new SpreadsheetFormulaBar();
                formulaBar.Dock = DockStyle.Top;
                formulaBar.SpreadsheetControl = SpreadsheetControl;
                // The order in which the two Top-docked controls are added decides how they stack.
                SpreadsheetContainer.Controls.Add(splitter);
                SpreadsheetContainer.Controls.Add(formulaBar);
            }
            return SpreadsheetContainer;
        }
        private void SpreadsheetControl_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            WriteValueWithCaching();
        }
        private void SpreadsheetControl_Validating(object sender, CancelEventArgs e) {
            // Commits any open cell edit first, so its change is in the workbook and in Modified
            // before the check.
            SpreadsheetControl.CloseCellEditor(CellEditorEnterValueMode.Default);
            if (SpreadsheetControl.Modified && AllowEdit) {
                WriteValueWithCaching();
                // Clearing Modified raises ModifiedChanged, but that handler ignores the false
                // state.
                SpreadsheetControl.Modified = false;
            }
        }
        private void WriteValueWithCaching() {
            try {
                useControlValueCache = true;
                controlValueCache = ValueStorage.GetValue(SpreadsheetControl);
                base.WriteValue();
            } finally {
                useControlValueCache = false;
            }
        }
        private void SpreadsheetControl_ModifiedChanged(object sender, EventArgs e) {
            // Reports only the switch to modified in an editable editor, not the reset to
            // unmodified.
            if (SpreadsheetControl.Modified && AllowEdit) {
                OnControlValueChanged();
            }
        }
        protected override void OnControlCreated() {
            base.OnControlCreated();
            ReadValue();
        }
        protected override object GetControlValueCore() {
            // When the control has not been created, the previous cache, possibly null, is
            // returned.
            if (!useControlValueCache && SpreadsheetControl != null) {
                controlValueCache = ValueStorage.GetValue(SpreadsheetControl);
            }
            return controlValueCache;
        }
        protected override void ReadValueCore() {
            // With no current object the editor is made read-only through the NullCheck item.
            AllowEdit.SetItemValue("NullCheck", CurrentObject != null);
            // Reference test: if the property holds the very object last cached from the control,
            // the control keeps its current state instead of being reloaded.
            if ((PropertyValue != null) && (PropertyValue != controlValueCache)) {
                ValueStorage.SetValue(SpreadsheetControl, PropertyValue);
            }
            else if (PropertyValue == null) {
                // A null property gives the user an empty new workbook.
                SpreadsheetControl.CreateNewDocument();
            }
        }
        private MenuManagerType InitializeMenuManagerType() {
            switch (GetMenuManagerType()) {
                case DefaultMenuManagerType.Default:
                    // Assumes the application options node implements IModelOptionsWin.
                    if (((IModelOptionsWin)Model.Application.Options).FormStyle == XtraBars.Ribbon.RibbonFormStyle.Ribbon) {
                        return DevExpress.ExpressApp.Office.Win.MenuManagerType.Ribbon;
                    } else {
                        return DevExpress.ExpressApp.Office.Win.MenuManagerType.Bars;
                    }
                case DefaultMenuManagerType.Bars:
                    return DevExpress.ExpressApp.Office.Win.MenuManagerType.Bars;
                case DefaultMenuManagerType.None:
                    return DevExpress.ExpressApp.Office.Win.MenuManagerType.None;
                // Reached only for a value outside the three declared members.
                default:
                    throw new InvalidOperationException();
            }
        }
        public override void BreakLinksToControl(bool unwireEventsOnly) {
            base.BreakLinksToControl(unwireEventsOnly);
            // The container's Validating handler is detached under this test on the control, since
            // both are created together.
            if (SpreadsheetControl != null) {
                SpreadsheetContainer.Validating -= SpreadsheetControl_Validating;
                SpreadsheetControl.ModifiedChanged -= SpreadsheetControl_ModifiedChanged;
            }
        }
        private bool FormulaBarIsEnabled() {
            bool result = true;
            IModelSpreadsheetPropertyEditorSettings propertyEditorModel = Model as IModelSpreadsheetPropertyEditorSettings;
            if (propertyEditorModel != null) {
                result = propertyEditorModel.EnableFormulaBar;
            }
            return result;
        }
        private DefaultMenuManagerType GetMenuManagerType() {
            DefaultMenuManagerType result = DefaultMenuManagerType.Default;
            IModelWinOfficeMenuManagerSettings winOfficeMenuManagerSettings = Model as IModelWinOfficeMenuManagerSettings;
            if (winOfficeMenuManagerSettings != null) {
                result = winOfficeMenuManagerSettings.MenuManagerType;
            }
            return result;
        }
        /// <summary>
        /// Exposes the SpreadsheetContainer produced by CreateControlCore.
        /// </summary>
        object IOfficePropertyEditor.Control {
            get { return base.Control; }
        }
    }
}
