/*
 * Internal contract for handlers of the open, save-as and save-disabling actions; CanHandle tells
 * whether a handler applies to a given container.
 */
using DevExpress.XtraRichEdit;
using DevExpress.ExpressApp.Win.SystemModule;
namespace DevExpress.ExpressApp.Office.Win
{
    internal interface IOfficeActionsAdapter {
        bool CanHandle(IOfficeControlContainer officeControlContainer);
        void SaveAs(IOfficeControlContainer officeControlContainer);
        void Open(IOfficeControlContainer officeControlContainer);
        void DisableSaveAction(IOfficeControlContainer officeControlContainer);
        }
}
