/*
 * Receives an IDashboardCustomizationService through a setter method rather than through a
 * constructor or a property.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDashboardCustomizationProvider {
        void SetDashboardCustomizationService(IDashboardCustomizationService dataSourceCustomizationService);
    }
}
