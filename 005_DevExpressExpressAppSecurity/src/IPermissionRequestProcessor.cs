/*
 * Answers one permission request with a plain granted or denied.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IPermissionRequestProcessor {
        bool IsGranted(IPermissionRequest permissionRequest);
    }
}
