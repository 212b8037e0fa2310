/*
 * A single-method contract that returns a ColorRepository for a dashboard id. Its collaborators,
 * from data source models and sessions to the palette, arrive as parameters on each call rather
 * than as members.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IColoringServer {
        ColorRepository GetGlobalColoringRepository(string dashboardId, IDataSourceModelsProvider dataSourceModelsProvider, IDataSessionProvider dataSessionProvider, IDashboardItemFactory dashboardItemFactory, IColorRepositoryFactory colorRepositoryFactory, DashboardPalette palette);
    }
}
