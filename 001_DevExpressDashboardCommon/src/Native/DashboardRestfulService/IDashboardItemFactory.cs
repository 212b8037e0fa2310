/*
 * Builds dashboard items, either one by dashboard id and item id or all items for a dashboard, and
 * lists columns for a query.
 */
using System.Collections.Generic;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDashboardItemFactory {
        DashboardItem CreateDashboardItem(string dashboardId, string dashboardItemId);
        IEnumerable<DashboardItem> CreateDashboardItems(string dashboardId);
        /// <summary>
        /// Identifies the query by dashboard id, data source id and query name, and also takes the
        /// parameters to use with it.
        /// </summary>
        IEnumerable<string> CollectColumns(string dashboardId, string dataSourceId, string queryName, IEnumerable<DevExpress.Data.IParameter> parameters);
    }
}
