/*
 * A single void method that receives a dashboard id and CustomPaletteEventArgs, so any palette it
 * supplies can come back only through the args object or side effects.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface ICustomPaletteProvider {
        void RequestCustomPalette(string dashboardId, CustomPaletteEventArgs eventArgs);
    }
}
