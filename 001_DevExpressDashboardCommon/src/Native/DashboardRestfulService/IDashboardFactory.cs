/*
 * Merges the data source, dashboard item and color repository factory contracts into one. It adds
 * creating a title per dashboard id, reading parameters without any id, and cloning a layout group
 * from a sequence of items.
 */
using System.Collections.Generic;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDashboardFactory : IDataSourceFactory, IDashboardItemFactory, IColorRepositoryFactory {
        DashboardTitle CreateTitle(string dashboardId);
        DashboardParameterCollection GetParameters();
        DashboardLayoutGroup CloneLayout(IEnumerable<DashboardItem> dashboardItems);
    }
}
