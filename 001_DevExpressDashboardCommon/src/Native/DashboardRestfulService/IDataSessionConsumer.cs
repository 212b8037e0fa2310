/*
 * One parameterless method that returns a data session id as a string.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSessionConsumer {
        string GetDataSessionId();
    }
}
