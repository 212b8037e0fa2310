/*
 * Wraps another permission request and takes its hash object from it. The constructor rejects a
 * null request, and GetHashObject returns whatever the wrapped request returns, so the wrapper and
 * the request it wraps hash the same.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Security
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DXHelpExclude(true)]
    public class NoCacheablePermissionRequest : IPermissionRequest {
        /// <summary>
        /// Set only in the constructor, so it is never null after construction. The name is
        /// lower-case even though the property is public.
        /// </summary>
        public IPermissionRequest permissionRequest { get; private set; }
        public NoCacheablePermissionRequest(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            this.permissionRequest = permissionRequest;
        }
        public object GetHashObject() {
            return permissionRequest.GetHashObject();
        }
    }
}
