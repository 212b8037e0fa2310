/*
 * Three void export hooks, each keyed by dashboard id and each taking its own args type: custom
 * export, customizing the export document, and a notification before the document is exported.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IExportDocumentCustomizationService {
        void OnCustomExport(string dashboardId, CustomExportEventArgs args);
        void OnCustomizeExportDocument(string dashboardId, CustomizeExportDocumentEventArgs args);
        void OnBeforeExportDocument(string dashboardId, BeforeExportDocumentEventArgs args);
    }
}
