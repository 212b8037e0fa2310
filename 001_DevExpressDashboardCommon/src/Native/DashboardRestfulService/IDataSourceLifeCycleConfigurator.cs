/*
 * Returns a refresh timeout for a dashboard, data source and query, and receives the default
 * timeout as an argument.
 */
using System;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSourceLifeCycleConfigurator {
      TimeSpan GetRefreshTimeout(string dashboardId, string dataSourceId, string queryName, TimeSpan defaultRefreshTimeout);
    }
}
