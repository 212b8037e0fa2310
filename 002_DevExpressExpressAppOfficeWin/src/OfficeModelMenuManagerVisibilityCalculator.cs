/*
 * Model visibility rule: a property is shown only when the node's property editor type implements
 * ISupportMenuManager; the property name is ignored, and a null editor type yields false.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Office.Win {
	public class OfficeModelMenuManagerVisibilityCalculator : VisibilityCalculatorBase, IModelIsVisible {
		public virtual bool IsVisible(IModelNode node, string propertyName) {
			return typeof(ISupportMenuManager).IsAssignableFrom(ModelPropertyEditorCalculator.GetPropertyEditorType(node));
		}
	}
}
