/*
 * Finds the ribbon form and ribbon that belong to a frame's detail view, and the outer ribbon form
 * that hosts it when there is one.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.Services;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Office.Win {
	public static class OfficeRibbonHelper {
		public static RibbonControl GetMainRibbon(Frame frame) {
			return GetMainRibbonForm(frame)?.Ribbon;
		}
		public static RibbonForm GetMainRibbonForm(Frame frame) {
			var detailViewRibbonForm = GetDetailViewRibbonForm(frame);
			// If the detail view's form sits inside a parent RibbonForm, that parent is the main
			// form; otherwise the detail view's own form is, and a null form gives null.
			return detailViewRibbonForm?.ParentForm as RibbonForm ?? detailViewRibbonForm;
		}
		public static RibbonControl GetDetailViewRibbon(Frame frame) {
			return GetDetailViewRibbonForm(frame)?.Ribbon;
		}
		static RibbonForm GetDetailViewRibbonForm(Frame frame) {
			RibbonForm result = null;
			// A nested frame's template is a control inside a form, so its ribbon form is the
			// containing form; any other frame's template must itself be a RibbonForm, and a null
			// frame takes the else branch and returns null.
			if(frame is NestedFrame) {
				var container = frame?.Template as ContainerControl;
				result = container?.ParentForm as RibbonForm;
			}
			else {
				result = frame?.Template as RibbonForm;
			}
			return result;
		}
	}
}
