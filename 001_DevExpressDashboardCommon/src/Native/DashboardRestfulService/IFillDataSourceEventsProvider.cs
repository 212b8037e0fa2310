/*
 * Exposes fill-related services. The first two getters match ICacheableProvider's in name and
 * type, but neither interface derives from the other.
 */
using DevExpress.DataAccess.Sql;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IFillDataSourceEventsProvider  {
        IServiceDataConnectionParametersProvider DataConnectionParametersProvider { get; }
        IObjectDataSourceCustomFillService CustomObjectDataSourceFillService { get; }
        IDBSchemaProviderEx DbSchemaProviderEx { get; }
    }
}
