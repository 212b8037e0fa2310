/*
 * Moves a spreadsheet property value into and out of a SpreadsheetControl;
 * SpreadsheetPropertyEditor routes every read and write through it.
 */
using DevExpress.XtraSpreadsheet;
using DevExpress.Spreadsheet;

using DocumentFormat = DevExpress.Spreadsheet.DocumentFormat;

namespace DevExpress.ExpressApp.Office.Win {
    public interface ISpreadsheetValueStorage {
        void SetValue(SpreadsheetControl control, object propertyValue);
        object GetValue(SpreadsheetControl control);
        }    
    }
