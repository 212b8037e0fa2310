/*
 * Edits rich text document properties in WinForms detail views and, through an in-place repository
 * item, in grid cells. The member type fixes, at construction, both the document format and the
 * value storage that moves data between the property and the control. The control sits in a
 * container that is returned as the editor's control. Edits are committed when the container
 * validates or content is dropped, and change events notify the editor only while content is
 * modified and editable. The menu manager kind is worked out lazily from model settings and the
 * form style.
 */
using System;
using System.Windows.Forms;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Export.Html;
using DevExpress.XtraEditors.Repository;
using System.ComponentModel;
using DevExpress.XtraPrinting;
using System.Text;
using DevExpress.XtraBars.Ribbon;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.ExpressApp.Office;
using DevExpress.XtraEditors;
namespace DevExpress.ExpressApp.Office.Win {
    public class RichTextPropertyEditor : PropertyEditor, IRichTextPropertyEditor, IOfficePropertyEditor, ISupportMenuManager, IInplaceEditSupport, IPrintableViewItem {
        public static RichEditToolbarType DefaultRichEditToolbarType = RichEditToolbarType.File | RichEditToolbarType.Home | RichEditToolbarType.Insert | RichEditToolbarType.Table | RichEditToolbarType.FloatingObject;
        private MenuManagerType? menuManagerType;
        /// <summary>
        /// Set once by InitDocumentFormat and reused for the in-place grid editor, so both show the
        /// same format.
        /// </summary>
        private DocumentFormat documentFormat;
        public RichEditControl RichEditControl { get; set; }
        public RichTextPropertyEditor(Type objectType, IModelMemberViewItem model)
            : base(objectType, model) {
            // Runs in the constructor, so an unsupported member type fails when the editor is
            // created, before any control exists.
            InitDocumentFormat();
            this.AllowPrint = false;
        }
        public MenuManagerType MenuManagerType
        {
            get {
                // Computed on first read and kept; a value assigned through the setter skips the
                // computation.
                if(!menuManagerType.HasValue) {
                    menuManagerType = InitializeMenuManagerType();
                }
                return menuManagerType.Value;
            }
            set { menuManagerType = value; }
        }
        public IRichTextValueStorage ValueStorage { get; set; }

        public bool AllowPrint { get; set; }
        private MenuManagerType InitializeMenuManagerType() {
            switch(GetMenuManagerType()) {
                case DefaultMenuManagerType.Default:
                    // Example: the model setting Default with a Ribbon form style yields Ribbon;
                    // with any other style it yields Bars.
                    if(((IModelOptionsWin)Model.Application.Options).FormStyle == RibbonFormStyle.Ribbon) {
                        return MenuManagerType.Ribbon;
                    }
                    return MenuManagerType.Bars;
                case DefaultMenuManagerType.Bars:
                    return MenuManagerType.Bars;
                case DefaultMenuManagerType.None:
                    return MenuManagerType.None;
                default:
                    throw new InvalidOperationException();
            }
        }
        void InitDocumentFormat() {
            if(MemberInfo.MemberType == typeof(string)) {
                IModelRichTextFormatSettings formatSettings = Model.ModelMember as IModelRichTextFormatSettings;
                // A string member whose model lacks format settings is stored as RTF. Example:
                // format settings of Html select the HTML format and the HTML value storage.
                switch(formatSettings?.DocumentStorageFormat ?? DocumentStorageFormat.Rtf) {
                    case DocumentStorageFormat.Rtf:
                        documentFormat = DocumentFormat.Rtf;
                        ValueStorage = new RichTextRtfValueStorage();
                        break;
                    case DocumentStorageFormat.Html:
                        documentFormat = DocumentFormat.Html;
                        ValueStorage = new RichTextHtmlValueStorage();
                        break;
                    default:
                        throw new NotSupportedException();
                }
            } else if(MemberInfo.MemberType == typeof(byte[])) {
                // Binary members always hold OpenXml content, whatever the model says.
                documentFormat = DocumentFormat.OpenXml;
                ValueStorage = new RichTextOpenXmlValueStorage();
            } else {
                throw new NotSupportedException();
            }
        }
        DefaultMenuManagerType GetMenuManagerType() {
            DefaultMenuManagerType result = DefaultMenuManagerType.Default;
            // A model without these settings falls back to Default.
            IModelWinOfficeMenuManagerSettings settings = Model as IModelWinOfficeMenuManagerSettings;
            if(settings != null) {
                result = settings.MenuManagerType;
            }
            return result;
        }
        void CreateRichEditControl() {
            RichEditControl = CreateRichEditControlCore();
        }
        protected virtual RichEditControl CreateRichEditControlCore() {
            RichEditControl result = new RichEditControl();
            result.Location = new System.Drawing.Point(0, 641);
            result.OpenXmlBytesChanged += RichEditControl_OpenXmlBytesChanged;
            result.ModifiedChanged += RichEditControl_ModifiedChanged;
            result.BeforeExport += RichEditControl_BeforeExport;
            result.DragDrop += new System.Windows.Forms.DragEventHandler(RichEditControl_DragDrop);
            result.Dock = DockStyle.Fill;
            result.ActiveViewType = RichEditViewType.Simple;
            result.ReadOnly = !AllowEdit;
            // New annotations are attributed to the current security user name.
            result.Options.Annotations.Author = SecuritySystem.CurrentUserName;
            result.Options.Export.Html.EmbedImages = true;
            result.Options.Export.Html.CssPropertiesExportType = CssPropertiesExportType.Inline;
            // CreateControlCore docks and returns the container assigned here, so an override must
            // call this base method or CreateControlCore finds no container.
            richEditorContainer = new RichEditorContainer(result);
            richEditorContainer.Validating += RichEditControl_Validating;
            SVGIconsRemover.AttachRemover(result);
            return result;
        }

        private void RichEditControl_DragDrop(object sender, DragEventArgs e)
        {
            // Dropped content is committed to the property immediately instead of waiting for the
            // container to validate.
            WriteValue();
        }

        protected override void OnValueStoring(object newValue) {
        }

        protected override void OnAllowEditChanged() {
            base.OnAllowEditChanged();
            if(RichEditControl != null) {
                // Keeps an already created control in step with edit permission; before creation,
                // CreateRichEditControlCore reads AllowEdit itself.
                RichEditControl.ReadOnly = !AllowEdit;
            }
        }

        void RichEditControl_BeforeExport(object sender, BeforeExportEventArgs e) {
            // Only HTML export is adjusted, receiving the control's embedded-image and inline CSS
            // settings; other formats pass through unchanged.
            HtmlDocumentExporterOptions options = e.Options as HtmlDocumentExporterOptions;
            if(options != null) {
                options.CssPropertiesExportType = RichEditControl.Options.Export.Html.CssPropertiesExportType;
                options.EmbedImages = RichEditControl.Options.Export.Html.EmbedImages;
            }
        }

        RichEditorContainer richEditorContainer;
        void RichEditControl_Validating(object sender, System.EventArgs e) {
            // Writes only edited content in an editable state, then clears Modified so that a
            // later validation without new edits does not write again.
            if(RichEditControl.Modified && AllowEdit) {
                WriteValue();
                RichEditControl.Modified = false;
            }
        }
        void RichEditControl_OpenXmlBytesChanged(object sender, System.EventArgs e) {
            // Both change events use the same test, so no value change is reported while the
            // editor is read-only or the content is unmodified.
            if(RichEditControl.Modified && AllowEdit) {
                OnControlValueChanged();
            }
        }
        void RichEditControl_ModifiedChanged(object sender, System.EventArgs e) {
            if(RichEditControl.Modified && AllowEdit) {
                OnControlValueChanged();
            }
        }
        protected override object CreateControlCore() {
            CreateRichEditControl();
            richEditorContainer.Dock = DockStyle.Fill;
            return richEditorContainer;
        }

        protected override void ReadValueCore() {
            // Editing is turned off through the NullCheck key while there is no current object,
            // and turned on again once one is bound.
            AllowEdit.SetItemValue("NullCheck", CurrentObject != null);
            ValueStorage.SetValue(RichEditControl, PropertyValue);
            RichEditControl.VerticalScrollValue = 0;
        }
        protected override object GetControlValueCore() {
            object result = null;
            // Before the control exists there is no value to report, so null is returned.
            if(RichEditControl != null) {
                result = ValueStorage.GetValue(RichEditControl);
            }
            return result;
        }
        protected override void OnControlCreated() {
            base.OnControlCreated();
            ReadValue();
        }

        public override void BreakLinksToControl(bool unwireEventsOnly) {
            // Unhooks the handlers attached in CreateRichEditControlCore; both objects are checked
            // for null because the editor may never have created them.
            base.BreakLinksToControl(unwireEventsOnly);
            if(RichEditControl != null) {
                RichEditControl.OpenXmlBytesChanged -= RichEditControl_OpenXmlBytesChanged;
                RichEditControl.ModifiedChanged -= RichEditControl_ModifiedChanged;
                RichEditControl.BeforeExport -= RichEditControl_BeforeExport;
            }
            if(richEditorContainer != null)
                richEditorContainer.Validating -= RichEditControl_Validating;
        }
        RepositoryItem IInplaceEditSupport.CreateRepositoryItem() {
            RepositoryItemRichTextEdit repositoryItemRichTextEdit = new RepositoryItemRichTextEdit();
            // Grid cells get their own repository item, with UTF-8 encoding, the column's custom
            // height when the model provides one, and the document format chosen at construction.
            repositoryItemRichTextEdit.Encoding = Encoding.UTF8;
            IModelRichTextColumn settings = Model as IModelRichTextColumn;
            if(settings != null) {
                repositoryItemRichTextEdit.CustomHeight = settings.CustomHeight;
            }
            repositoryItemRichTextEdit.DocumentFormat = documentFormat;
            return repositoryItemRichTextEdit;
        }
        /// <summary>
        /// Exposes the container returned by CreateControlCore, not the rich edit control itself.
        /// </summary>
        object IOfficePropertyEditor.Control => Control;
    }

    [ToolboxItem(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class RichEditorContainer : XtraUserControl, IOfficeControlContainer, IBasePrintableProvider {
        public RichEditControl RichEditControl { get; private set; }
        public object Control { get { return RichEditControl; } }
        public RichEditorContainer(RichEditControl control) {
            Controls.Add(control);
            RichEditControl = control;
        }
        public object GetIPrintableImplementer() {
            return RichEditControl;
        }
    }
}
