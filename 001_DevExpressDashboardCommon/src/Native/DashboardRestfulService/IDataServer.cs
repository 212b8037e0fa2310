/*
 * A disposable contract with two operations: marking data sources for reload by a predicate over
 * their keys, and acquiring one data source by key.
 */
using System;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataServer : IDisposable {
        /// <summary>
        /// Returns the keys that matched paired with a long, which has the same type as the
        /// timeMarker that AcquireDataSource takes.
        /// </summary>
        Tuple<DataSourceKey[], long> MarkDataSourcesForReload(Func<DataSourceKey, bool> predicate);
        AcquireDataSourceResult AcquireDataSource(DataSourceKey key, long timeMarker, 
            IFillDataSourceEventsProvider eventProvider, IDataSourceLifeCycleConfigurator lifeCycleConfigurator);
    }
}
