/*
 * Chooses between not caching permissions and caching them on first access.
 */
namespace DevExpress.ExpressApp.Security {
    public enum PermissionsReloadMode { NoCache, CacheOnFirstAccess }
}
