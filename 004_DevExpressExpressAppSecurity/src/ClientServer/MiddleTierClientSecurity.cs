/*
 * Client-side security for a middle-tier setup: it answers permission checks by asking a remote
 * server security object and caching the answers, unless the server says to re-check on every
 * call. Logon asks the server to log on and keeps the object space. When caching is on, it fetches
 * the role-grouped permissions and builds a local SelectDataSecurity for requests that have no
 * target object. A single IsGranted call can evaluate locally, read the cache, or send a batch of
 * related requests to the server that fills the cache for later calls. Logoff clears the cache and
 * the cached user data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.Utils;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.ClientServer;
namespace DevExpress.ExpressApp.Security.ClientServer {
    /// <summary>
    /// Server-side settings sent to the client in one serializable object. The key strings in the
    /// serialization constructor and in GetObjectData must match one by one, or deserialization
    /// fails on a missing entry.
    /// </summary>
    [Serializable]
    public class SecurityStrategyServerInfo : ISerializable {
        /// <summary>
        /// Serialized as a plain object, so its runtime type must itself be serializable for the
        /// round trip to work.
        /// </summary>
        public object LogonParameters { get; set; }
        public bool NeedLogonParameters { get; set; }
        public Boolean IsLogoffEnabled { get; set; }
        public bool SupportNavigationPermissionsForTypes { get; set; }
        public ObjectAccessModifier EnableAutoAssociationPermissionsModifier { get; set; }
        public AssociationPermissionsMode AssociationPermissionsMode { get; set; }
        public bool UseOptimizedPermissionRequestProcessor { get; set; }
        public Type UserType { get; set; }
        public Type RoleType { get; set; }
        /// <summary>
        /// When true, the client turns off its permission cache and caching of local select-data
        /// security, so every check goes to the server (see CanUseCache).
        /// </summary>
        public bool PerCall { get; set; }
        public SecurityStrategyServerInfo() { }
        public SecurityStrategyServerInfo(SerializationInfo info, StreamingContext context) {
            LogonParameters = info.GetValue("LogonParameters", typeof(object));
            NeedLogonParameters = info.GetBoolean("NeedLogonParameters");
            IsLogoffEnabled = info.GetBoolean("IsLogoffEnabled");
            UseOptimizedPermissionRequestProcessor = info.GetBoolean("UseOptimizedPermissionRequestProcessor");
            SupportNavigationPermissionsForTypes = info.GetBoolean("SupportNavigationPermissionsForTypes");
            EnableAutoAssociationPermissionsModifier = (ObjectAccessModifier)info.GetValue("EnableAutoAssociationPermissionsModifier", typeof(ObjectAccessModifier));
            AssociationPermissionsMode = (AssociationPermissionsMode)info.GetValue("AssociationPermissionsMode", typeof(AssociationPermissionsMode));
            // Types travel as assembly-qualified names. A null or empty name becomes a null type,
            // and Type.GetType also gives null when the name cannot be resolved on this side.
            string userTypeName = info.GetString("UserTypeName");
            UserType = String.IsNullOrEmpty(userTypeName) ? null : Type.GetType(userTypeName);
            string roleTypeName = info.GetString("RoleTypeName");
            RoleType = String.IsNullOrEmpty(roleTypeName) ? null : Type.GetType(roleTypeName);
            PerCall = info.GetBoolean("PerCall");
        }
        [SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("LogonParameters", LogonParameters);
            info.AddValue("NeedLogonParameters", NeedLogonParameters);
            info.AddValue("IsLogoffEnabled", IsLogoffEnabled);
            info.AddValue("UseOptimizedPermissionRequestProcessor", UseOptimizedPermissionRequestProcessor);
            info.AddValue("SupportNavigationPermissionsForTypes", SupportNavigationPermissionsForTypes);
            info.AddValue("EnableAutoAssociationPermissionsModifier", EnableAutoAssociationPermissionsModifier);
            info.AddValue("AssociationPermissionsMode", AssociationPermissionsMode);
            // A null type is written as a null string, which the constructor turns back into a
            // null type.
            info.AddValue("UserTypeName", UserType == null ? null : UserType.AssemblyQualifiedName);
            info.AddValue("RoleTypeName", RoleType == null ? null : RoleType.AssemblyQualifiedName);
            info.AddValue("PerCall", PerCall);
        }
    }
    public class MiddleTierClientSecurity : IMiddleTierClientSecurity, IRequestSecurityStrategy, IRequestSecurity, ISecurityStrategyBase, ISupportLogonEvent, IRoleTypeProvider, ISupportChangePasswordOption, ISupportSecurityPermissions, ISupportNavigationPermissionsForTypes, ISupportSecurityTypeManager {
        /// <summary>
        /// Remote counterpart that every non-local check, the user data and the server info are
        /// fetched from.
        /// </summary>
        private IMiddleTierServerSecurity serverSecurity;
        private SecurityStrategyServerInfo securityStrategyServerInfo;
        /// <summary>
        /// Lazily filled caches of the current user's data. Logoff resets them to null so the next
        /// read fetches them again.
        /// </summary>
        private object user;
        private string userName;
        private object userId;
        private IObjectSpace logonObjectSpace;
        private IAdapterFacade adapterFacade;
        /// <summary>
        /// Filled only at Logon and only when caching is allowed. It feeds the local
        /// SelectDataSecurity built in Logon.
        /// </summary>
        private IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole;
        private ISelectDataSecurity selectDataSecurity;
        /// <summary>
        /// Created on first use from all registered adapter providers, then reused for the lifetime
        /// of this instance.
        /// </summary>
        private IAdapterFacade AdapterFacade {
            get {
                if (adapterFacade == null) {
                    adapterFacade = new AdapterFacade(IsGrantedAdapter.GetAllAdapterProviders());
                }
                return adapterFacade;
            }
        }
        public event EventHandler<CustomizeRequestProcessorsEventArgs> CustomizeRequestProcessors;
        public MiddleTierClientSecurity(IMiddleTierServerSecurity serverSecurity) {
            Guard.ArgumentNotNull(serverSecurity, "serverSecurity");
            // Tracing is off unless the caller changes TraceLevel after construction.
            TraceLevel = TraceLevel.Off;
            this.serverSecurity = serverSecurity;
        }
        [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true)]
        public bool IsAuthenticated {
            get { return false; }
        }
        bool ISupportChangePasswordOption.IsSupportChangePassword {
            get { return GetIsSupportChangePassword(); }
        }
        public IObjectSpace LogonObjectSpace {
            get { return logonObjectSpace; }
        }
        /// <summary>
        /// Loaded on first read after logon by looking up UserType and UserId in the logon object
        /// space. Reading UserId here may trigger a server call. Returns null before logon and
        /// after logoff.
        /// </summary>
        public virtual object User {
            get {
                if(isAnonymous) {
                    return null;
                }
                if(logonObjectSpace != null && user == null && UserId != null) {
                    user = logonObjectSpace.GetObjectByKey(UserType, UserId);
                }
                return user;
            }
        }
        /// <summary>
        /// Asked from the server once per logon and then kept. Returns null while anonymous.
        /// </summary>
        public virtual string UserName {
            get {
                if(isAnonymous) {
                    return null;
                }
                if(userName == null) {
                    userName = serverSecurity.GetUserName();
                }
                return userName;
            }
        }
        /// <summary>
        /// Fetched from the server on first read after logon. It serves as the key when User loads
        /// the user object.
        /// </summary>
        public virtual object UserId {
            get {
                if(isAnonymous) {
                    return null;
                }
                if(userId == null) {
                    userId = serverSecurity.GetUserId();
                }
                return userId;
            }
        }
        public virtual object LogonParameters {
            get { return SecurityStrategyServerInfo.LogonParameters; }
        }
        public virtual bool NeedLogonParameters {
            get { return SecurityStrategyServerInfo.NeedLogonParameters; }
        }
        /// <summary>
        /// Fetched once from the server and never cleared, so it survives Logoff. Most settings
        /// properties below read through this, so their first use costs a server call.
        /// </summary>
        public virtual SecurityStrategyServerInfo SecurityStrategyServerInfo {
            get {
                if(securityStrategyServerInfo == null) {
                    securityStrategyServerInfo = serverSecurity.GetSecurityStrategyInfo();
                }
                return securityStrategyServerInfo;
            }
        }
        [DefaultValue(true)]
        public bool SupportNavigationPermissionsForTypes {
            get {
                if(securityStrategyServerInfo == null) {
                    return true;
                }
                return securityStrategyServerInfo.SupportNavigationPermissionsForTypes;
            }
        }
        public virtual bool IsLogoffEnabled {
            get { return SecurityStrategyServerInfo.IsLogoffEnabled; }
        }
        public virtual Type UserType {
            get { return SecurityStrategyServerInfo.UserType; }
        }
        public System.Diagnostics.TraceLevel TraceLevel { get; set; }
        public event EventHandler<LoggingOnEventArgs> LoggingOn;
        public event EventHandler<EventArgs> LoggingOff;
        /// <summary>
        /// Starts true. While true, User, UserName and UserId return null and the list IsGranted
        /// grants every request.
        /// </summary>
        private bool isAnonymous = true;
        /// <summary>
        /// The order matters: the server logs on first, then the object space and logged-on state
        /// are set, because GetSecuritySystemInfo reads LogonObjectSpace and LoggingOn reads
        /// UserId, which asks the server.
        /// </summary>
        public void Logon(IObjectSpace objectSpace) {
            serverSecurity.Logon();
            logonObjectSpace = objectSpace;
            isAnonymous = false;
            // CanUseCache reads the field directly, so if the server info has not been fetched yet
            // it returns true. The info is then loaded by GetSecuritySystemInfo below.
            if(CanUseCache()) {
                permissionsGroupedByRole = GetSecurityPermissions();
                var securitySystemInfo = GetSecuritySystemInfo();
                var selectDataSecurityProvider = new SelectDataSecurityProvider(securitySystemInfo);
                // Forwards the provider's processor customization to this class's
                // CustomizeRequestProcessors event, so subscribers can change how local requests
                // are processed.
                selectDataSecurityProvider.CustomizeRequestProcessors += SelectDataSecurityProvider_CustomizeRequestProcessors;
                selectDataSecurity = selectDataSecurityProvider.CreateSelectDataSecurity();
            }
            if(LoggingOn != null) {
                LoggingOnEventArgs args = new LoggingOnEventArgs(logonObjectSpace, UserType, UserId);
                LoggingOn(this, args);
            }
        }
        /// <summary>
        /// Logs off on the server first, then drops cached grants and user data. The server info,
        /// role-grouped permissions and local SelectDataSecurity are kept.
        /// </summary>
        public void Logoff() {
            serverSecurity.Logoff();
            requestGrantedCache.Clear();
            isAnonymous = true;
            user = null;
            userName = null;
            userId = null;
            logonObjectSpace = null;
            if(LoggingOff != null) {
                LoggingOff(this, EventArgs.Empty);
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true)]
        public void ClearSecuredLogonParameters() { }
        [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true)]
        public void ReloadPermissions() { }
        public virtual Type GetModuleType() {
            return null;
        }
        public virtual IList<Type> GetBusinessClasses() {
            return new Type[0];
        }
        public bool IsSecuredType(Type type) {
            return SecurityStrategy.IsSecuredType(type);
        }
        public IEnumerable<Type> GetSecuredTypes() {
            return SecurityStrategy.GetSecuredTypes();
        }
        private RequestGrantedCache requestGrantedCache = new RequestGrantedCache();
        [DefaultValue(false)]
        public bool IsSupportChangePassword { get; set; }
        /// <summary>
        /// Returns one result per request, in input order. Cached answers are filled in place, and
        /// only the cache misses go to the server in one call. Example: requests [A, B, C] with B
        /// cached true give indexes [0, 2] and server requests [A, C]; server answers [x, y] land
        /// at results[0] = x and results[2] = y.
        /// </summary>
        public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            Guard.ArgumentNotNull(permissionRequests, "permissionRequests");
            bool canUseCache = CanUseCache();
            // Pre-filled with false so the results can be written by index in either branch.
            IList<bool> results = new List<bool>(permissionRequests.Count);
            for(int i = 0; i < permissionRequests.Count; i++) {
                results.Add(false);
            }
            // Before logon every request is granted and the server is not contacted.
            if(isAnonymous) {
                for(int i = 0; i < permissionRequests.Count; i++) {
                    results[i] = true;
                }
            } else {
                IList<int> indexesForServerCall = new List<int>();
                IList<IPermissionRequest> requestsForServerCall = new List<IPermissionRequest>();
                for(int i = 0; i < permissionRequests.Count; i++) {
                    bool cachedResult;
                    if(canUseCache && requestGrantedCache.TryGetValue(permissionRequests[i], out cachedResult)) {
                        results[i] = cachedResult;
                    } else {
                        indexesForServerCall.Add(i);
                        requestsForServerCall.Add(permissionRequests[i]);
                    }
                }
                if(indexesForServerCall.Count > 0) {
                    IList<bool> serverResults = serverSecurity.IsGranted(requestsForServerCall);
                    // Server answers are matched to the misses by position, so the server must
                    // return one answer per request in the same order.
                    for(int i = 0; i < serverResults.Count; i++) {
                        if(canUseCache) {
                            requestGrantedCache.Set(requestsForServerCall[i], serverResults[i]);
                        }
                        results[indexesForServerCall[i]] = serverResults[i];
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Resolves one request in this order: a PermissionRequest for a type that is not secured
        /// is granted at once, then an existing target object may be decided on the client, then
        /// the cache is read. On a cache miss, the local SelectDataSecurity is used when there is
        /// no target object and a processor is registered for the request type; otherwise a batch
        /// goes to the server.
        /// </summary>
        public bool IsGranted(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            PermissionRequest localRequest = permissionRequest as PermissionRequest;
            if(localRequest != null && !IsSecuredType(localRequest.ObjectType)) {
                return true;
            }
            bool canUseCache = CanUseCache();
            // The cache is keyed by the serializable form, which replaces the live target object
            // with its handle.
            IPermissionRequest permissionRequestKey = GetRealPermissionRequest(permissionRequest);
            SelectDataSecurity localSelectDataSecurity = selectDataSecurity as SelectDataSecurity;
            bool result = false;
            // Short-circuit evaluation: the client-side evaluator runs only for PermissionRequest
            // instances, and its result is used only when it reports success.
            if(localRequest == null || !TryEvaluateSecurityObject(localRequest, out result)) {
                if(canUseCache) {
                    if(!requestGrantedCache.TryGetValue(permissionRequestKey, out result)) {
                        if((localRequest == null || localRequest.TargetObject == null) && localSelectDataSecurity != null && localSelectDataSecurity.IsRequestProcessorRegistered(permissionRequest.GetType())) {
                            result = IsGrantedLocal(permissionRequest);
                        } else {
                            result = IsGrantedBatch(permissionRequestKey);
                        }
                        // Locally computed and server results are both stored, so a repeated
                        // request skips both paths.
                        requestGrantedCache.Set(permissionRequestKey, result);
                    }
                } else {
                    result = IsGrantedBatch(permissionRequestKey);
                }
            }
            return result;
        }
        private void SelectDataSecurityProvider_CustomizeRequestProcessors(object sender, CustomizeRequestProcessorsEventArgs e) {
            OnCustomizeRequestProcessors(e.Processors, e.Permissions);
        }
        protected virtual void OnCustomizeRequestProcessors(IDictionary<Type, IPermissionRequestProcessor> processors, IPermissionDictionary permissionsDictionary) {
            CustomizeRequestProcessorsEventArgs args = new CustomizeRequestProcessorsEventArgs(processors, permissionsDictionary);
            if(CustomizeRequestProcessors != null) {
                CustomizeRequestProcessors(this, args);
            }
        }
        /// <summary>
        /// Returns true only when it reached a decision, which is then placed in isGrantedResult.
        /// New, unsaved objects and requests without a target object are left undecided so they go
        /// through the cache or server path. XafDataViewRecord targets are always granted.
        /// </summary>
        private static bool TryEvaluateSecurityObject(PermissionRequest request, out bool isGrantedResult) {
            bool result = false;
            isGrantedResult = false;
            if(request != null && request.TargetObject != null) {
                if(request.ObjectSpace != null && request.ObjectSpace.IsNewObject(request.TargetObject)) {
                    return false;
                }
                if(request.TargetObject is XafDataViewRecord) {
                    result = true;
                    isGrantedResult = true;
                } else {
                    result = ClientSecurityObjectsEvaluator.TryEvaluateSecurityObject(request.ObjectSpace, request.TargetObject, request.MemberName, request.Operation, out isGrantedResult);
                }
            }
            return result;
        }
        /// <summary>
        /// Converts the three known request kinds into serializable requests that carry a target
        /// object handle instead of the object and its object space, so they can serve as cache
        /// keys and be sent to the server. Other request kinds are returned unchanged.
        /// </summary>
        private static IPermissionRequest GetRealPermissionRequest(IPermissionRequest permissionRequest) {
            if(permissionRequest is PermissionRequest) {
                PermissionRequest request = (PermissionRequest)permissionRequest;
                string targetObjectHandle = DataManipulationRight.GetTargetObjectHandle(request.ObjectSpace, request.TargetObject);
                return new SerializablePermissionRequest(request.ObjectType, request.MemberName, targetObjectHandle, request.Operation);
            } else if(permissionRequest is ServerPermissionRequest) {
                ServerPermissionRequest request = (ServerPermissionRequest)permissionRequest;
                string targetObjectHandle = DataManipulationRight.GetTargetObjectHandle(request.ObjectSpace, request.TargetObject);
                return new SerializablePermissionRequest(request.ObjectType, request.MemberName, targetObjectHandle, request.Operation);
            } else if(permissionRequest is NavigationPermissionRequest) {
                NavigationPermissionRequest request = (NavigationPermissionRequest)permissionRequest;
                string targetObjectHandle = DataManipulationRight.GetTargetObjectHandle(request.ObjectSpace, request.TargetObject);
                return new SerializableNavigationPermissionRequest(request.ItemPath, request.TargetType, targetObjectHandle);
            } else {
                return permissionRequest;
            }
        }
        /// <summary>
        /// Caching is allowed until server info says PerCall. Before that info is fetched, this
        /// returns true.
        /// </summary>
        private bool CanUseCache() {
            if(securityStrategyServerInfo == null) {
                return true;
            }
            return !securityStrategyServerInfo.PerCall;
        }
        /// <summary>
        /// Turns one request into a batch so a single server round trip fills the cache for related
        /// checks. For a SerializablePermissionRequest it adds type-level Read, Write, Delete,
        /// Navigate and Create. For a secured type it also adds Read and Write for each visible
        /// property, with duplicate names skipped. Example: a type with visible properties Name and
        /// Age gives 5 + 4 = 9 requests.
        /// </summary>
        private bool IsGrantedBatch(IPermissionRequest permissionRequest) {
            CustomGetBatchRequestsEventArgs args = new CustomGetBatchRequestsEventArgs(permissionRequest);
            if(!args.Handled) {
                SerializablePermissionRequest request = permissionRequest as SerializablePermissionRequest;
                if(request != null) {
                    List<IPermissionRequest> permissionRequests = new List<IPermissionRequest>();
                    string[] operationTypes = "Read;Write;Delete;Navigate;Create".Split(';');
                    foreach(string operationType in operationTypes) {
                        permissionRequests.Add(new SerializablePermissionRequest(request.ObjectType, null, request.TargetObjectHandle, operationType.Trim()));
                    }
                    ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(request.ObjectType);
                    if(typeInfo != null && IsSecuredType(typeInfo.Type)) {
                        IList<string> memberNames = new List<string>();
                        foreach(IMemberInfo member in typeInfo.Members) {
                            if(member.IsVisible && member.IsProperty && !memberNames.Contains(member.Name)) {
                                permissionRequests.Add(new SerializablePermissionRequest(request.ObjectType, member.Name, request.TargetObjectHandle, SecurityOperations.Read));
                                permissionRequests.Add(new SerializablePermissionRequest(request.ObjectType, member.Name, request.TargetObjectHandle, SecurityOperations.Write));
                                memberNames.Add(member.Name);
                            }
                        }
                    }
                    args.RequestList.AddRange(permissionRequests);
                }
            }
            // Goes through the list IsGranted, so each batch result is cached when caching is
            // allowed, and while anonymous every result is true. Only the first entry of the
            // result is returned.
            IList<bool> result = IsGranted(args.RequestList);
            return result[0];
        }
        /// <summary>
        /// Uses the SelectDataSecurity built at Logon. IsGranted calls it only when that object
        /// exists and has a processor for the request type.
        /// </summary>
        protected virtual bool IsGrantedLocal(IPermissionRequest permissionRequest) {
            return selectDataSecurity.IsGranted(permissionRequest);
        }
        /// <summary>
        /// Collects the local settings needed to build SelectDataSecurity. It reads the
        /// SecurityStrategyServerInfo property, so it may fetch the server info, and it uses
        /// LogonObjectSpace and the role-grouped permissions, so Logon must set both before calling
        /// it.
        /// </summary>
        private SecuritySystemInfo GetSecuritySystemInfo() {
            SecuritySystemInfo result = new SecuritySystemInfo();
            result.AdapterFacade = AdapterFacade;
            result.EnableAutoAssociationPermissionsModifier = SecurityStrategyServerInfo.EnableAutoAssociationPermissionsModifier;
            result.AssociationPermissionsMode = SecurityStrategyServerInfo.AssociationPermissionsMode;
            result.LogonObjectSpace = LogonObjectSpace;
            result.PermissionsGroupedByRole = permissionsGroupedByRole;
            result.SupportNavigationPermissionsForTypes = SecurityStrategyServerInfo.SupportNavigationPermissionsForTypes;
            result.UseOptimizedPermissionRequestProcessor = SecurityStrategyServerInfo.UseOptimizedPermissionRequestProcessor;
            result.UserType = SecurityStrategyServerInfo.UserType;
            return result;
        }
        public virtual Type RoleType {
            get { return SecurityStrategyServerInfo.RoleType; }
        }
        /// <summary>
        /// Overridable hook behind the explicit ISupportChangePasswordOption property. By default
        /// it returns the settable IsSupportChangePassword value.
        /// </summary>
        protected virtual bool GetIsSupportChangePassword() {
            return IsSupportChangePassword;
        }
        /// <summary>
        /// Each call goes to the server. Logon keeps the result only when caching is allowed.
        /// </summary>
        public virtual IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions() {
            return serverSecurity.GetSecurityPermissions();
        }
    }
}
