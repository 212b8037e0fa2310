/*
 * A disposable contract that acquires a dashboard data source wrapped in an IHolder, given a
 * fill-events provider.
 */
using System;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSourceBroker : IDisposable {
        IHolder<IDashboardDataSource> Acquire(IFillDataSourceEventsProvider fillEvents);
    }
}
