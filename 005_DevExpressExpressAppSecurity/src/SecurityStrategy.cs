using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Localization;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.Security;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Logs a user on through its Authentication, builds the permissions of the user's roles and
    /// answers permission requests through SelectDataSecurity. Until a user is logged on (the
    /// database update runs then) every request is granted, unless the strategy needs logon
    /// parameters: then no secured type is. A middle-tier server gets the logon parameters of
    /// each client through SetLogonParameters.
    /// </summary>
    public abstract class SecurityStrategy : SecurityBase, IDataServerSecurity, ISupportNavigationPermissionsForTypes, ISupportOptimizedPermissionRequestProcessor {
        private AuthenticationBase authentication;
        private Type userType;
        private IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole;
        private ISelectDataSecurity selectDataSecurity;
        protected SecurityStrategy(Type userType, AuthenticationBase authentication) {
            AdapterFacade = new AdapterFacade(IsGrantedAdapter.GetAllAdapterProviders());
            SupportNavigationPermissionsForTypes = true;
            UseOptimizedPermissionRequestProcessor = true;
            AssociationPermissionsMode = AssociationPermissionsMode.Auto;
            RolesMergingMode = RolesMergingMode.GrantedInAnyRole;
            Authentication = authentication;
            UserType = userType;
        }
        [Obsolete("Set the verbosity of the framework trace instead.")]
        public static TraceLevel TraceLevel {
            get { return Tracing.Tracer.VerbositySwitch.Level; }
            set { Tracing.Tracer.VerbositySwitch.Level = value; }
        }
        /// <summary>
        /// Persistent business classes are under security; other types are always granted.
        /// </summary>
        public static bool IsSecuredType(Type type) {
            if(type == null || type.IsInterface) {
                return false;
            }
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
            return typeInfo != null && typeInfo.IsPersistent;
        }
        /// <summary>
        /// The persistent types known to the types info, and the business classes of the security
        /// system itself (its users, roles and permission records).
        /// </summary>
        public static IEnumerable<Type> GetSecuredTypes() {
            IEnumerable<Type> types = XafTypesInfo.Instance.PersistentTypes.Select(p => p.Type);
            if(SecuritySystem.Instance != null) {
                types = types.Concat(SecuritySystem.Instance.GetBusinessClasses());
            }
            return types.Where(IsSecuredType).Distinct().ToList();
        }
        public AuthenticationBase Authentication {
            get { return authentication; }
            set {
                authentication = value;
                if(authentication != null && userType != null) {
                    authentication.UserType = userType;
                }
            }
        }
        public Type UserType {
            get { return userType; }
            set {
                userType = value;
                if(authentication != null) {
                    authentication.UserType = value;
                }
            }
        }
        public AssociationPermissionsMode AssociationPermissionsMode { get; set; }
        public bool UseOptimizedPermissionRequestProcessor { get; set; }
        public bool SupportNavigationPermissionsForTypes { get; set; }
        public RolesMergingMode RolesMergingMode { get; set; }
        public AdapterFacade AdapterFacade { get; private set; }
        public object User { get; private set; }
        public object UserId { get; private set; }
        public string UserName { get; private set; }
        public IObjectSpace LogonObjectSpace { get; private set; }
        public bool IsAuthenticated {
            get { return User != null; }
        }
        public object LogonParameters {
            get { return authentication != null ? authentication.LogonParameters : null; }
        }
        public bool NeedLogonParameters {
            get { return authentication != null && authentication.AskLogonParametersViaUI; }
        }
        public bool IsLogoffEnabled {
            get { return authentication != null && authentication.IsLogoffEnabled; }
        }
        public event EventHandler<CurrentUserDeletedEventArgs> CurrentUserDeleted;
        public void SetLogonParameters(object logonParameters) {
            Guard.ArgumentNotNull(authentication, "Authentication");
            authentication.SetLogonParameters(logonParameters);
        }
        /// <summary>
        /// No user, or an inactive one, is refused like a wrong password.
        /// </summary>
        public virtual void Logon(IObjectSpace objectSpace) {
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Guard.ArgumentNotNull(authentication, "Authentication");
            object user = authentication.Authenticate(objectSpace);
            if(user == null) {
                throw new AuthenticationException(null, ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(SecurityExceptionId.RetypeTheInformation));
            }
            var securityUser = user as ISecurityUser;
            if(securityUser != null && !securityUser.IsActive) {
                throw new AuthenticationException(securityUser.UserName, string.Format("The '{0}' user is not active.", securityUser.UserName));
            }
            LogonObjectSpace = objectSpace;
            User = user;
            UserId = objectSpace.GetKeyValue(user);
            UserName = securityUser != null ? securityUser.UserName : (user is IAuthenticationStandardUser ? ((IAuthenticationStandardUser)user).UserName : null);
            ReloadPermissions();
        }
        /// <summary>
        /// Reads the permissions of the logged-on user's roles again (the user's record first, through
        /// the ReloadPermissionsStrategy when there is one).
        /// </summary>
        public virtual void ReloadPermissions() {
            if(User != null) {
                if(ReloadPermissionsStrategy != null) {
                    ReloadPermissionsStrategy.ReloadPermissions(User);
                }
                permissionsGroupedByRole = PermissionsExtractor.GetPermissionsGroupedByRole(User);
                selectDataSecurity = CreateSelectDataSecurity(permissionsGroupedByRole, LogonObjectSpace);
            }
        }
        /// <summary>
        /// Tells whether the object is the logged-on user's record (in any object space).
        /// </summary>
        public bool IsCurrentUser(IObjectSpace objectSpace, object obj) {
            return User != null && obj != null && obj.GetType() == User.GetType() && Equals(objectSpace.GetKeyValue(obj), UserId);
        }
        internal void OnCurrentUserDeleted() {
            if(CurrentUserDeleted != null) {
                CurrentUserDeleted(this, new CurrentUserDeletedEventArgs(UserName));
            }
        }
        public virtual void Logoff() {
            if(authentication != null) {
                authentication.Logoff();
            }
            User = null;
            UserId = null;
            UserName = null;
            LogonObjectSpace = null;
            permissionsGroupedByRole = null;
            selectDataSecurity = null;
        }
        public void ClearSecuredLogonParameters() {
            if(authentication != null) {
                authentication.ClearSecuredLogonParameters();
            }
        }
        /// <summary>
        /// The user type, the logon parameters type and every persistent type reached from the
        /// user type through associations (roles and their permission records).
        /// </summary>
        public virtual IList<Type> GetBusinessClasses() {
            var result = new List<Type>();
            if(authentication != null) {
                result.AddRange(authentication.GetBusinessClasses());
            }
            AddAssociatedTypes(UserType, result);
            return result;
        }
        protected static void AddAssociatedTypes(Type type, List<Type> result) {
            if(type == null) {
                return;
            }
            if(!result.Contains(type)) {
                result.Add(type);
            }
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
            foreach(IMemberInfo member in typeInfo.Members.Where(p => p.IsAssociation)) {
                Type associatedType = member.IsList ? member.ListElementType : member.MemberType;
                if(associatedType != null && !result.Contains(associatedType)) {
                    AddAssociatedTypes(associatedType, result);
                }
            }
        }
        /// <summary>
        /// A request on an object space that a registered adapter provider handles is answered by
        /// that space's adapter (and its cache) when the adapter handles it.
        /// </summary>
        public bool IsGranted(IPermissionRequest permissionRequest) {
            if(selectDataSecurity == null) {
                return CreateSelectDataSecurity().IsGranted(permissionRequest);
            }
            bool handled;
            bool result = AdapterFacade.IsGranted(this, permissionRequest, out handled);
            return handled ? result : selectDataSecurity.IsGranted(permissionRequest);
        }
        public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            return permissionRequests.Select(p => IsGranted(p)).ToList();
        }
        public bool IsGranted(IPermissionRequest permissionRequest, IPermissionPolicyUser user) {
            Guard.ArgumentNotNull(user, "user");
            return CreateSelectDataSecurity(PermissionsExtractor.GetPermissionsGroupedByRole(user), LogonObjectSpace).IsGranted(permissionRequest);
        }
        public bool IsGranted(IPermissionRequest permissionRequest, IPermissionPolicyRole role) {
            Guard.ArgumentNotNull(role, "role");
            return CreateSelectDataSecurity(PermissionsExtractor.GetPermissionsGroupedByRole(role), LogonObjectSpace).IsGranted(permissionRequest);
        }
        /// <summary>
        /// The logged-on user's security for another object space (read criteria included); with
        /// no user logged on, security that grants everything, or, when the strategy needs logon
        /// parameters, no secured type.
        /// </summary>
        public ISelectDataSecurity CreateSelectDataSecurity() {
            return CreateSelectDataSecurity(LogonObjectSpace);
        }
        public ISelectDataSecurity CreateSelectDataSecurity(IObjectSpace objectSpace) {
            if(permissionsGroupedByRole == null) {
                return NeedLogonParameters ? (ISelectDataSecurity)new AnonymousSelectDataSecurity() : new EmptySelectDataSecurity();
            }
            return CreateSelectDataSecurity(permissionsGroupedByRole, objectSpace ?? LogonObjectSpace);
        }
        private ISelectDataSecurity CreateSelectDataSecurity(IEnumerable<IEnumerable<IOperationPermission>> permissions, IObjectSpace objectSpace) {
            var securitySystemInfo = new SecuritySystemInfo() {
                UserType = UserType,
                AssociationPermissionsMode = AssociationPermissionsMode,
                UseOptimizedPermissionRequestProcessor = UseOptimizedPermissionRequestProcessor,
                SupportNavigationPermissionsForTypes = SupportNavigationPermissionsForTypes,
                RolesMergingMode = RolesMergingMode,
                PermissionsGroupedByRole = permissions,
                LogonObjectSpace = objectSpace,
                AdapterFacade = AdapterFacade
            };
            LoggerHelper.CheckModeAndRegistryLogger();
            return new SelectDataSecurityProvider(securitySystemInfo).CreateSelectDataSecurity(objectSpace);
        }
    }
    /// <summary>
    /// A security system whose permissions can be read again from the database in a way that the
    /// data layer sets.
    /// </summary>
    public abstract class SecurityBase {
        public IReloadPermissionsStrategy ReloadPermissionsStrategy { get; set; }
    }
    /// <summary>
    /// Security with users and roles (the permission-policy classes, for instance).
    /// </summary>
    public class SecurityStrategyComplex : SecurityStrategy, ISecurityComplex, IRoleTypeProvider {
        public SecurityStrategyComplex(Type userType, Type roleType, AuthenticationBase authentication)
            : base(userType, authentication) {
            RoleType = roleType;
        }
        public Type RoleType { get; set; }
        public override IList<Type> GetBusinessClasses() {
            var result = new List<Type>(base.GetBusinessClasses());
            AddAssociatedTypes(RoleType, result);
            return result;
        }
    }
}
