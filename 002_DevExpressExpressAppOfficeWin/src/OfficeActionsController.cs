/*
 * Exposes RichEditActionsController in this namespace without adding behavior; its constructor
 * only calls the base constructor.
 */
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraBars;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraRichEdit;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;

namespace DevExpress.ExpressApp.Office.Win {
    public class OfficeActionsController : RichEditActionsController {
        public OfficeActionsController() : base() { }
    }
}
