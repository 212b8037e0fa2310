/*
 * Stores a spreadsheet as its saved document content in one format chosen at construction, Xlsx by
 * default, and uses that same format for both saving and loading.
 */
using DevExpress.Spreadsheet;
using DevExpress.XtraEditors;
using DevExpress.XtraSpreadsheet;

namespace DevExpress.ExpressApp.Office.Win {
    public class SpreadsheetValueStorage : ISpreadsheetValueStorage {
        private DocumentFormat documentFormat;
        public SpreadsheetValueStorage() : this(DocumentFormat.Xlsx) { }
        public SpreadsheetValueStorage(DocumentFormat documentFormat) {
            this.documentFormat = documentFormat;
        }
        public object GetValue(SpreadsheetControl control) {
            return control.SaveDocument(documentFormat);
        }

        public void SetValue(SpreadsheetControl control, object propertyValue) {
            byte[] documentContent = propertyValue as byte[];
            // A null or non-byte-array value is ignored, so the control keeps whatever document it
            // already shows.
            if(documentContent != null) {
                control.LoadDocument(documentContent, documentFormat);
            }
        }
    }
}
