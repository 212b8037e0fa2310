/*
 * Shows a model property only when the node's property editor type is exactly
 * RichTextPropertyEditor and the base calculator also shows it.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Office.Win {
	public class WinRichTextPropertyEditorCalculator : RichTextPropertyEditorCalculator {
		public override bool IsVisible(IModelNode node, string propertyName) {
			return ModelPropertyEditorCalculator.GetPropertyEditorType(node) == typeof(RichTextPropertyEditor) && base.IsVisible(node, propertyName);
		}
	}
}
