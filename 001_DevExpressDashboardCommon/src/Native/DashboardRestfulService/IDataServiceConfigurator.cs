/*
 * Bundles four read-only services, for a custom palette, item data calculation, export document
 * customization and dashboard customization, so one object can hand all four to a consumer.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataServiceConfigurator {
        ICustomPaletteProvider CustomPaletteProvider { get; }
        ICustomizeItemDataCalculationService CustomizeItemDataCalculationService { get; }
        IExportDocumentCustomizationService ExportDocumentCustomizationService { get; }
        IDashboardCustomizationService DashboardCustomizationService { get; }
    }
}
