/*
 * Extends the disposable IDataServer with a getter for an IDashboardFactory and with operations on
 * named data sources: a refresh that takes a schema dictionary, a reload that takes queries,
 * parameters and an IDataEventsProvider, and applying an external column list to an item.
 */
using System.Collections.Generic;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDashboardDataServer : IDataServer {
        IDashboardFactory GetDashboardFactory();
        void RefreshDataSource(string dataSourceName, Dictionary<string, List<string>> schema);
        void ReloadDataSource(string dataSourceName, string[] queries, List<DevExpress.Data.IParameter> parameters, IDataEventsProvider dataEventsProvider);
        /// <summary>
        /// untypedColumnNames is a non-generic IList, so the compiler checks no element type.
        /// </summary>
        void ApplyExternalSchema(string itemName, System.Collections.IList untypedColumnNames);
    }
}
