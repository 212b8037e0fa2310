/*
 * Hosts a SpreadsheetControl inside a user control and exposes it both as the office control and
 * as the printable object, so hosting and printing code reach the same spreadsheet.
 */
using System.ComponentModel;
using DevExpress.XtraPrinting;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Office.Win {
    [ToolboxItem(false), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	public class SpreadsheetContainer : DevExpress.XtraEditors.XtraUserControl, IOfficeControlContainer, IBasePrintableProvider {
		public SpreadsheetControl SpreadsheetControl { get; private set; }
		public object Control { get { return SpreadsheetControl; } }
		public SpreadsheetContainer(SpreadsheetControl control) {
			this.Controls.Add(control);
            SpreadsheetControl = control;
        }
        /// <summary>
        /// Returning false stops the container from scaling the hosted spreadsheet when the
        /// container itself is scaled.
        /// </summary>
        protected override bool ScaleChildren { get { return false; } } 
        public object GetIPrintableImplementer() { return SpreadsheetControl; }
    }
}
