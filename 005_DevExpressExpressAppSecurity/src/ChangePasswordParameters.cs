/*
 * Holds the values for a password change: the old password plus the fields inherited from the
 * logon-time change parameters.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Validation;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Event arguments that carry the parameters; setting Handled to true lets a handler mark the
    /// change as done.
    /// </summary>
    public class CustomChangePasswordEventArgs : HandledEventArgs {
        public CustomChangePasswordEventArgs(ChangePasswordParameters changePasswordParameters) : base() {
            ChangePasswordParameters = changePasswordParameters;
        }
        public ChangePasswordParameters ChangePasswordParameters { get; private set; }
    }
    [DomainComponent]
    public class ChangePasswordParameters : ChangePasswordOnLogonParameters {
        string oldPassword;
        [ModelDefault("IsPassword", "True")]
        public string OldPassword {
            get { return oldPassword; }
            set {
                oldPassword = value;
                RaisePropertyChanged("OldPassword");
            }
        }
        /// <summary>
        /// Resets the inherited values first, then sets OldPassword to an empty string through the
        /// property, which raises its change notification.
        /// </summary>
        public override void ClearValues() {
            base.ClearValues();
            OldPassword = "";
        }
    }
}
