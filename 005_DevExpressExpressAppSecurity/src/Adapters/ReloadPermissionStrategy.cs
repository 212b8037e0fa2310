/*
 * Enumerates permission reload strategies; the None member is hidden from editor browsing.
 */
using System.ComponentModel;


namespace DevExpress.ExpressApp.Security.Adapters {
    public enum ReloadPermissionStrategy {
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DXHelpExclude(true)]
        None,
        NoCache,
        CacheOnFirstAccess
    }
}
