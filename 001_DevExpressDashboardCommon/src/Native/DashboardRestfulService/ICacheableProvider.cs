/*
 * Declares a contract with two read-only getters, one for a data connection parameters provider
 * and one for a custom object data source fill service.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface ICacheableProvider {
        IServiceDataConnectionParametersProvider DataConnectionParametersProvider { get; }
        IObjectDataSourceCustomFillService CustomObjectDataSourceFillService { get; }
    }
}
