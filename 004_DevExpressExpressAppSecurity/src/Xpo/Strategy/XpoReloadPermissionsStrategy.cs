/*
 * Reloads a user object through its own XPO session so its permission data is read again; objects
 * without a session provider are ignored.
 */
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo.Helpers;
namespace DevExpress.ExpressApp.Security.Xpo.Strategy {
    public class XpoReloadPermissionsStrategy : IReloadPermissionsStrategy {
        #region IReloadPermissionsStrategy members
        public void ReloadPermissions(object user) {
            if(user is ISessionProvider) {
                ((ISessionProvider)user).Session.Reload(user);
            }
        }
        #endregion
    }
}
