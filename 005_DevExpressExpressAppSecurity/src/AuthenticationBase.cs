/*
 * Declares the authentication contract that a security strategy drives, along with two concrete
 * parts of it. AuthenticationBase exposes the logon parameters, the user type and the Authenticate
 * step. AuthenticationStandardLogonParameters is the bindable name-and-password object that raises
 * change notifications. AuthenticationActiveDirectoryProvider finds the user record matching the
 * operating-system account, or optionally creates it. LoggingOnEventArgs carries either the logon
 * parameters or a user reference to handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Localization;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Finds the user for a logon. The security strategy calls Authenticate once per logon.
    /// </summary>
    public abstract class AuthenticationBase {
        public abstract object LogonParameters { get; }
        public abstract Type UserType { get; set; }
        public abstract bool AskLogonParametersViaUI { get; }
        public abstract bool IsLogoffEnabled { get; }
        public abstract object Authenticate(IObjectSpace objectSpace);
        public abstract IList<Type> GetBusinessClasses();
        /// <summary>
        /// By default no member of any type counts as a security member.
        /// </summary>
        public virtual bool IsSecurityMember(Type type, string memberName) {
            return false;
        }
        /// <summary>
        /// This hook and the two below do nothing unless a subclass overrides them.
        /// </summary>
        public virtual void SetLogonParameters(object logonParameters) { }
        public virtual void ClearSecuredLogonParameters() { }
        public virtual void Logoff() { }
    }
    public interface IAuthenticationStandard { }
    public interface IAuthenticationMixed {
        IDictionary<string, IAuthenticationProvider> AuthenticationProviders { get; }
    }
    public interface IAuthenticationProvider {
        object Authenticate(IObjectSpace objectSpace);
        void Setup(params object[] args);
    }
    public interface IIdentityAuthenticationProvider { }
    public interface ISupportClearPassword {
        void ClearPassword();
    }
    /// <summary>
    /// What the logon form asks: a user name and a password.
    /// </summary>
    [DomainComponent]
    public class AuthenticationStandardLogonParameters : ISupportClearPassword, INotifyPropertyChanged {
        private string userName;
        private string password;
        public AuthenticationStandardLogonParameters() { }
        public AuthenticationStandardLogonParameters(string userName, string password) {
            this.userName = userName;
            this.password = password;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public string UserName {
            get { return userName; }
            set {
                // PropertyChanged is raised on every assignment, even when the value is unchanged.
                userName = value;
                OnPropertyChanged("UserName");
            }
        }
        [PasswordPropertyText(true)]
        public string Password {
            get { return password; }
            set {
                password = value;
                OnPropertyChanged("Password");
            }
        }
        public void ClearPassword() {
            // Goes through the setter, so bound views are notified that the password was cleared.
            Password = null;
        }
        private void OnPropertyChanged(string propertyName) {
            // The null check means assigning values before anyone subscribes doesn't throw.
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// Logs on the operating-system account that runs the program: the user whose UserName is
    /// "DOMAIN\name". A missing user is created when createUserAutomatically is set.
    /// </summary>
    public class AuthenticationActiveDirectoryProvider : IAuthenticationProvider {
        private readonly Type userType;
        private readonly ICanInitializeNewUser canInitializeNewUser;
        private readonly bool createUserAutomatically;
        public AuthenticationActiveDirectoryProvider(Type userType, ICanInitializeNewUser canInitializeNewUser)
            : this(userType, canInitializeNewUser, false) {
        }
        public AuthenticationActiveDirectoryProvider(Type userType, ICanInitializeNewUser canInitializeNewUser, bool createUserAutomatically) {
            // Only the user type is required; a null initializer just disables automatic creation.
            Guard.ArgumentNotNull(userType, "userType");
            this.userType = userType;
            this.canInitializeNewUser = canInitializeNewUser;
            this.createUserAutomatically = createUserAutomatically;
        }
        /// <summary>
        /// Takes no settings, and any arguments are ignored.
        /// </summary>
        public void Setup(params object[] args) { }
        public object Authenticate(IObjectSpace objectSpace) {
            string userName = Environment.UserDomainName + "\\" + Environment.UserName;
            object user = objectSpace.FindObject(userType, new BinaryOperator("UserName", userName));
            // Creation needs both the flag and an initializer; otherwise a missing user falls
            // through to the exception below.
            if(user == null && createUserAutomatically && canInitializeNewUser != null) {
                user = objectSpace.CreateObject(userType);
                // The name is set through type metadata, so the user type only needs a member
                // called UserName, not a particular base class.
                XafTypesInfo.Instance.FindTypeInfo(userType).FindMember("UserName").SetValue(user, userName);
                canInitializeNewUser.InitializeNewUser(objectSpace, user);
                // Committed here, so the new user is stored before it is returned.
                objectSpace.CommitChanges();
            }
            if(user == null) {
                // The exception carries the name that was tried, together with a localized
                // message.
                throw new AuthenticationException(userName, ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(SecurityExceptionId.RetypeTheInformation));
            }
            return user;
        }
    }
    /// <summary>
    /// Raised before a logon with the parameters that will be used.
    /// </summary>
    public class LoggingOnEventArgs : EventArgs {
        public LoggingOnEventArgs(object logonParameters) {
            LogonParameters = logonParameters;
        }
        /// <summary>
        /// Each constructor fills its own set of properties, and the others stay null.
        /// </summary>
        public LoggingOnEventArgs(IObjectSpace objectSpace, Type userType, object userId) {
            ObjectSpace = objectSpace;
            UserType = userType;
            UserId = userId;
        }
        public object LogonParameters { get; private set; }
        public IObjectSpace ObjectSpace { get; private set; }
        public Type UserType { get; private set; }
        public object UserId { get; private set; }
    }
}
