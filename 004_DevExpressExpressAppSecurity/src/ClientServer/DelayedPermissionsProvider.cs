/*
 * Exposes a settable permission dictionary as a plain property with no logic.
 */
using DevExpress.ExpressApp.Security.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public class DelayedPermissionsProvider {
        public IPermissionDictionary Permissions { get; set; }
    }
}
