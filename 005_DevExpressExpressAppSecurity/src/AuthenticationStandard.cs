/*
 * Authenticates by user name and password: it looks up a user object whose UserName equals the
 * typed name and asks that object to compare the password. One logon parameters object, created
 * from LogonParametersType, holds the typed values between Authenticate,
 * ClearSecuredLogonParameters and Logoff. Logoff swaps it for a fresh instance. The UserType
 * setter and the parameter factory check the configured types before they are used. Generic
 * subclasses fix both types at compile time, and an event-args class carries a replaceable default
 * parameters object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security;
using DevExpress.Persistent.Base.Security;
using DevExpress.ExpressApp.Design;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Utils.Reflection;
using DevExpress.ExpressApp.Localization;
using DevExpress.Data.Filtering;
using System.Linq;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Security {
    [DXToolboxItem(true)]
    [ToolboxTabName("DX.19.2: XAF Security")]
    [ToolboxBitmap(typeof(AuthenticationStandard), "Resources.Toolbox_Authentication_Standard.ico")]
    public class AuthenticationStandard : AuthenticationBase, IAuthenticationStandard, ISupportChangePasswordOption {
        private static object lockObject = new object();
        private AuthenticationStandardLogonParameters logonParameters;
        protected Type userType;
        protected Type logonParametersType;
        public AuthenticationStandard() {
            // A lock shared by all instances serializes the creation of the default parameters
            // object in this constructor.
            lock(lockObject) {
                LogonParametersType = typeof(AuthenticationStandardLogonParameters);
            }
        }
        /// <summary>
        /// Both setters run here, so an unsupported user type throws ArgumentException during
        /// construction.
        /// </summary>
        public AuthenticationStandard(Type userType, Type logonParametersType) {
            UserType = userType;
            LogonParametersType = logonParametersType;
        }
        public override void SetLogonParameters(object logonParameters) {
            Guard.ArgumentNotNull(logonParameters, "logonParameters");
            // The cast throws InvalidCastException for any object that is not an
            // AuthenticationStandardLogonParameters.
            this.logonParameters = (AuthenticationStandardLogonParameters)logonParameters;
        }
        public override object Authenticate(IObjectSpace objectSpace) {
            Guard.ArgumentNotNull(logonParameters, "logonParameters");
            // A null or empty name is rejected before any database lookup.
            if (string.IsNullOrEmpty(logonParameters.UserName)) {
                throw new UserFriendlySecurityException(SecurityExceptionId.UserNameIsEmpty);
            }
            // Finds the user whose UserName property equals the typed name, for example the
            // criterion UserName = 'Sam'.
            IAuthenticationStandardUser user = (IAuthenticationStandardUser)objectSpace.FindObject(UserType, new BinaryOperator("UserName", logonParameters.UserName));
            // A missing user and a wrong password raise the same exception, so the caller cannot
            // tell the two apart.
            if ((user == null) || !user.ComparePassword(logonParameters.Password)) {
                throw new AuthenticationException(logonParameters.UserName, ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(SecurityExceptionId.RetypeTheInformation));
            }
            return user;
        }
        public override void ClearSecuredLogonParameters() {
            logonParameters.ClearPassword();
            base.ClearSecuredLogonParameters();
        }
        public override bool IsSecurityMember(Type type, string memberName) {
            // True only when the type implements IAuthenticationStandardUser and that interface
            // itself declares a member with the given name.
            return typeof(IAuthenticationStandardUser).IsAssignableFrom(type) && typeof(IAuthenticationStandardUser).GetMember(memberName).Length > 0;
        }
        public override void Logoff() {
            base.Logoff();
            // Gives the next logon a new, empty parameters object of the configured type.
            logonParameters = CreateLogonParametersObject(LogonParametersType);
        }
        [Browsable(false)]
        public override object LogonParameters {
            get { return logonParameters; }
        }
        public override bool AskLogonParametersViaUI {
            get { return true; }
        }
        public override bool IsLogoffEnabled {
            get { return true; }
        }
        public override IList<Type> GetBusinessClasses() {
            List<Type> result = new List<Type>();
            if (UserType != null) {
                result.Add(UserType);
            }
            if (LogonParametersType != null) {
                result.Add(LogonParametersType);
            }
            return result;
        }
        public bool IsSupportChangePassword {
            get { return true; }
        }
        [Category("Behavior")]
        public override Type UserType {
            get { return userType; }
            set {
                userType = value;
                // Null is accepted, but any other type must implement IAuthenticationStandardUser.
                if ((userType != null) && !typeof(IAuthenticationStandardUser).IsAssignableFrom(userType))
                    throw new ArgumentException(string.Format("AuthenticationStandard does not support the {0} user type.\nA class that implements the IAuthenticationStandardUser interface should be set for the UserType property.", userType));
            }
        }
        [TypeConverter(typeof(BusinessClassTypeConverter<AuthenticationStandardLogonParameters>))]
        [RefreshProperties(RefreshProperties.All)]
        [Category("Behavior")]
        public Type LogonParametersType {
            get { return logonParametersType; }
            set {
                logonParametersType = value;
                if (value != null) {
                    logonParameters = CreateLogonParametersObject(logonParametersType);
                }
            }
        }
        private AuthenticationStandardLogonParameters CreateLogonParametersObject(Type logonParametersType) {
            // Checks the type against AuthenticationStandardLogonParameters so that the cast below
            // holds.
            Guard.TypeArgumentIs(typeof(AuthenticationStandardLogonParameters), logonParametersType, "logonParametersType");
            return (AuthenticationStandardLogonParameters)TypeHelper.CreateInstance(logonParametersType);
        }
    }
    /// <summary>
    /// Carries a default logon parameters object that event handlers may read or replace through
    /// the setter.
    /// </summary>
    public class InitializeDefaultLogonParametersEventArgs : EventArgs {
        public AuthenticationStandardLogonParameters DefaultLogonParameters {
            get;
            set;
        }
        public InitializeDefaultLogonParametersEventArgs(AuthenticationStandardLogonParameters defaultLogonParameters) : base() {
            this.DefaultLogonParameters = defaultLogonParameters;
        }
    }
    /// <summary>
    /// Fixes both types through generic arguments; the checks in the setters still run at
    /// construction.
    /// </summary>
    public class AuthenticationStandard<UserType, LogonParametersType> : AuthenticationStandard {
        public AuthenticationStandard() : base(typeof(UserType), typeof(LogonParametersType)) { }
    }
    /// <summary>
    /// The constraint enforces at compile time the user-type rule that the UserType setter checks
    /// at run time.
    /// </summary>
    public class AuthenticationStandard<UserType> : AuthenticationStandard<UserType, AuthenticationStandardLogonParameters> where UserType : IAuthenticationStandardUser {
    }
}
