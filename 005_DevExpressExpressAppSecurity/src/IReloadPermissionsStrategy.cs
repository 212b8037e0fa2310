/*
 * Reloads permissions for a user passed as an untyped object.
 */
namespace DevExpress.ExpressApp.Security {
    public interface IReloadPermissionsStrategy {
        void ReloadPermissions(object user);
    }
}
