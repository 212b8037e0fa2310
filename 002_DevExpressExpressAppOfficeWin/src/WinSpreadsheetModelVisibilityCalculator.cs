/*
 * Shows a spreadsheet model property only for nodes whose property editor type is
 * SpreadsheetPropertyEditor, and then only if the base calculator also allows it.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Office.Win {
    public class WinSpreadsheetModelVisibilityCalculator : SpreadsheetModelVisibilityCalculator {
        public override bool IsVisible(IModelNode node, string propertyName) {
            return ModelPropertyEditorCalculator.GetPropertyEditorType(node) == typeof(SpreadsheetPropertyEditor) && base.IsVisible(node, propertyName);
        }
    }
}
