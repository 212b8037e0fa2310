/*
 * Tries to get a cached grant result for an object's member.
 */
namespace DevExpress.ExpressApp.Security.Adapters {
    public interface IMemberPermissionProvider {
        bool TryGetIsGrantedCache(object targetObject, string memberName, out bool resultIsGranted);
    }
}
