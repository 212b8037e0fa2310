/*
 * Logs the user off when the security strategy reports that the current user's account was
 * deleted. It first shows an error message naming that account.
 */
using System.Security.Principal;
using DevExpress.ExpressApp.Security;

namespace DevExpress.ExpressApp.Security {
    public class CheckCurrentUserIsDeletedController : WindowController {
        public CheckCurrentUserIsDeletedController() : base() {
            // Attached only to main windows, so there is one subscription per main window.
            TargetWindowType = WindowType.Main;
        }
        protected override void OnActivated() {
            base.OnActivated();
            SecurityStrategy security = Application.Security as SecurityStrategy;
            // Other security types have no CurrentUserDeleted event, so the controller does
            // nothing with them.
            if(security != null) {
                security.CurrentUserDeleted += Security_CurrentUserHasBeenDeleted;
            }
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            SecurityStrategy security = Application.Security as SecurityStrategy;
            if(security != null) {
                security.CurrentUserDeleted -= Security_CurrentUserHasBeenDeleted;
            }
        }
        private void Security_CurrentUserHasBeenDeleted(object sender, CurrentUserDeletedEventArgs e) {
            Application.ShowViewStrategy.ShowMessage(string.Format("The '{0}' user account is deleted. Please, log in using another account.", e.UserName), InformationType.Error, 3000);
            // The message is shown before logoff, so the user sees why the session ended.
            Application.LogOff();
        }
    }
}
