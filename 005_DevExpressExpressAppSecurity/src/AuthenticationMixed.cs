/*
 * Lets one logon go through any of several named authentication providers. The caller picks a
 * provider with SetupAuthenticationProvider, and Authenticate then delegates the logon to it. When
 * no provider was picked, Authenticate sets up the first dictionary entry itself, passing the
 * current logon parameters object. The chosen provider is held only for one Authenticate call.
 * AuthenticationStandardProvider adapts AuthenticationStandard to this provider model, and
 * IdentityAuthenticationProvider matches a Windows-style identity by user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Utils.Reflection;

namespace DevExpress.ExpressApp.Security {
    [System.ComponentModel.ToolboxItem(false)]
    public class AuthenticationMixed : AuthenticationBase, IAuthenticationMixed, ISupportChangePasswordOption {
        /// <summary>
        /// Created from LogonParametersType, and null while no type has been assigned; the UI and
        /// logoff flags below depend on whether it exists.
        /// </summary>
        private object logonParameters;
        /// <summary>
        /// Provider chosen for the next Authenticate call; it is cleared after each call.
        /// </summary>
        private IAuthenticationProvider authenticationProvider;
        Type logonParametersType;
        [System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
        public Type LogonParametersType {
            get { return logonParametersType; }
            // Setting null keeps the previous parameters object; any other type replaces it with a
            // fresh instance.
            set {
                logonParametersType = value;
                if(value != null) {
                    logonParameters = TypeHelper.CreateInstance(logonParametersType);
                }
            }
        }
        public override object LogonParameters {
            get { return logonParameters; }
        }
        public override Type UserType { get; set; }
        public override bool AskLogonParametersViaUI {
            // Logon fields are shown only when a parameters object exists, that is, after
            // LogonParametersType was set.
            get { return logonParameters != null; }
        }
        public IDictionary<string, IAuthenticationProvider> AuthenticationProviders { get; } = new Dictionary<string, IAuthenticationProvider>();
        public AuthenticationMixed() { }
        public override bool IsLogoffEnabled {
            get { return logonParameters != null; }
        }
        public bool IsSupportChangePassword { get; set; }
        public override void ClearSecuredLogonParameters() {
            base.ClearSecuredLogonParameters();
            // Only parameter types that implement ISupportClearPassword have their password wiped;
            // other types are left untouched.
            ISupportClearPassword supportClearPassword = logonParameters as ISupportClearPassword;
            if(supportClearPassword != null) {
                supportClearPassword.ClearPassword();
            }
        }
        public override object Authenticate(IObjectSpace objectSpace) {
            if(authenticationProvider == null) {
                // With no explicit setup, the first dictionary entry is used, and the parameters
                // object is its single Setup argument; an empty dictionary makes First throw.
                SetupAuthenticationProvider(AuthenticationProviders.First().Key, logonParameters);
            }
            var result = authenticationProvider.Authenticate(objectSpace);
            // Reset so a later Authenticate without a new setup falls back to the first provider
            // again.
            authenticationProvider = null;
            return result;
        }
        public virtual void SetupAuthenticationProvider(string authenticationName, params object[] args) {
            // On a miss, TryGetValue leaves the field null before the exception is thrown.
            if(!AuthenticationProviders.TryGetValue(authenticationName, out authenticationProvider)) {
                throw new Exception($"Can not find '{authenticationName}' authentication provider");
            }
            authenticationProvider.Setup(args);
        }
        public override void Logoff() {
            if(LogonParametersType != null) {
                // Replaces the old parameters with a new instance, so values typed before logoff
                // are not carried over.
                logonParameters = TypeHelper.CreateInstance(logonParametersType);
            }
        }
        public override IList<Type> GetBusinessClasses() {
            // Holds zero, one or two types, depending on which of UserType and LogonParametersType
            // are set.
            List<Type> result = new List<Type>();
            if(UserType != null) {
                result.Add(UserType);
            }
            if(LogonParametersType != null) {
                result.Add(LogonParametersType);
            }
            return result;
        }
    }
    /// <summary>
    /// Adapts AuthenticationStandard to IAuthenticationProvider; Setup must run before
    /// Authenticate.
    /// </summary>
    public class AuthenticationStandardProvider : IAuthenticationProvider {
        private AuthenticationStandard authentication;
        Type userType;
        public AuthenticationStandardProvider(Type userType) {
            this.userType = userType;
        }
        public virtual object Authenticate(IObjectSpace objectSpace) {
            if(authentication == null) {
                throw new Exception(string.Format("Authentication is not initialized. Call the {0} method first.", "Setup"));
            }
            return authentication.Authenticate(objectSpace);
        }
        public virtual void Setup(params object[] args) {
            // Exactly one argument is required: the logon parameters object, which must cast to
            // AuthenticationStandardLogonParameters.
            if(args.Length != 1) {
                throw new NotSupportedException(string.Format("The {0} method requires only {1} parameters", "Setup", 1));
            }
            // Each Setup builds a new AuthenticationStandard, so parameters from an earlier Setup
            // are not reused.
            authentication = new AuthenticationStandard(userType, typeof(AuthenticationStandardLogonParameters));
            authentication.SetLogonParameters(args[0]);
        }
    }
}
