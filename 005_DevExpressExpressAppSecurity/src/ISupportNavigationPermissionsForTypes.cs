/*
 * Reports whether navigation permissions for types are supported.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ISupportNavigationPermissionsForTypes {
        
        bool SupportNavigationPermissionsForTypes { get; }
    }
}
