/*
 * Holds a new password and its confirmation as a domain component and reports every assignment
 * through INotifyPropertyChanged. ClearValues resets both values through the property setters, so
 * bound editors are notified of the reset too.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
namespace DevExpress.ExpressApp.Security {
    [DomainComponent]
    public class ChangePasswordOnLogonParameters : INotifyPropertyChanged {
        private string newPassword;
        private string confirmPassword;
        /// <summary>
        /// The null check skips the call when no handler is attached. A notification is raised on
        /// every assignment, even when the value did not change.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void ClearValues() {
            ConfirmPassword = "";
            NewPassword = "";
        }
        [ModelDefault("IsPassword", "True")]
        public string NewPassword {
            get { return newPassword; }
            set {
                newPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }
        [ModelDefault("IsPassword", "True")]
        public string ConfirmPassword {
            get { return confirmPassword; }
            set {
                confirmPassword = value;
                RaisePropertyChanged("ConfirmPassword");
            }
        }
    }
}
