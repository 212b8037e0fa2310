/*
 * A contract for making a ColorRepository from nothing but a dashboard id string.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IColorRepositoryFactory {
        ColorRepository CreateColorRepository(string dashboardId);
    }
}
