/*
 * Groups a custom parameters provider and a data session consumer, and IDataEventsProvider
 * inherits both.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSourceKeyEventsProvider {
        IServiceCustomParametersProvider CustomParametersProvider { get; }
        IDataSessionConsumer DataSessionConsumer { get; }
    }
}
