/*
 * A permission check's outcome: allow, deny, or no matching permissions.
 */
namespace DevExpress.ExpressApp.Security {
    public enum SecurityPermissionStateResult { Allow, Deny, NotContainPermissions }
}
