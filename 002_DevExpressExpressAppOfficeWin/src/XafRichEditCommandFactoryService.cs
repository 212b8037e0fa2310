/*
 * Wraps another rich edit command factory and substitutes its own commands for mail merge field
 * insertion, saving, opening and encryption, passing every other id to the wrapped service. The
 * excludeSave flag, chosen at construction, decides whether FileSave becomes an
 * EmptySaveDocumentCommand or a CustomSaveDocumentCommand tied to the parent control. It also
 * decides whether FileOpen is overridden at all.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Services;

namespace DevExpress.ExpressApp.Office.Win {
    public class XafRichEditCommandFactoryService : IRichEditCommandFactoryService {
        private RichEditControl control;
        private RichEditControl parentRichEditControl;
        private IRichEditCommandFactoryService service;
        public ITypeInfo TargetTypeInfo { get; set; }
        bool excludeSave;
        /// <summary>
        /// The short form has no parent control and sets excludeSave to true, so FileSave maps to
        /// EmptySaveDocumentCommand and FileOpen goes to the wrapped service.
        /// </summary>
        public XafRichEditCommandFactoryService(RichEditControl control, IRichEditCommandFactoryService service) : this(control, service, null, true) { }
        public XafRichEditCommandFactoryService(RichEditControl control, IRichEditCommandFactoryService service, RichEditControl parentRichEditControl, bool excludeSave) {
            Guard.ArgumentNotNull(control, "control");
            Guard.ArgumentNotNull(service, "service");
            this.control = control;
            this.service = service;
            this.parentRichEditControl = parentRichEditControl;
            this.excludeSave = excludeSave;
        }
        public virtual RichEditCommand CreateCommand(RichEditCommandId id) {
            RichEditCommand result;
            // Mail merge field insertion is replaced only when TargetTypeInfo is set; otherwise
            // that id falls through to the wrapped service.
            if(id == RichEditCommandId.InsertMailMergeField && TargetTypeInfo != null) {
                result = new MailMergeInsertFieldCommand(control, TargetTypeInfo);
            }
            else if(excludeSave && id == RichEditCommandId.FileSave) {
                return new EmptySaveDocumentCommand(control);
            }
            else if(!excludeSave && id == RichEditCommandId.FileSave) {
                return new CustomSaveDocumentCommand(control, parentRichEditControl);
            }
            else if(!excludeSave && id == RichEditCommandId.FileOpen) {
                return new CustomLoadDocumentCommand(control);
            }
            else if(id == RichEditCommandId.EncryptDocument) {
                return new CustomEncryptRichDocumentCommand(control);
            }
            else {
                result = service.CreateCommand(id);
            }
            return result;
        }
    }
}
