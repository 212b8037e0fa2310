/*
 * Evaluates a server permission request to allow, deny, or a result saying no permissions applied.
 */
using System.ComponentModel;

namespace DevExpress.ExpressApp.Security {
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IPermissionPolicyRequestProcessor {
        SecurityPermissionStateResult IsGrantedResult(ServerPermissionRequest permissionRequest);
    }
}
