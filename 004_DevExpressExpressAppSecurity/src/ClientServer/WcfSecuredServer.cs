/*
 * Exposes XPO object-layer operations and security queries as a WCF service, running each request
 * under a server-side security context. Almost every operation first calls Authenticate, which
 * logs on through a fresh object space once logon parameters are available and then installs
 * serverSecurity as the global SecuritySystem instance. Data operations then go through
 * GetSerializableObjectLayer, which builds a new middle-tier object layer over a new UnitOfWork
 * and a freshly created select-data security on every call. GetSecurityStrategyInfo is the
 * exception: it skips authentication and returns cached configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Logger;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;

namespace DevExpress.ExpressApp.Security.ClientServer {
    /// <summary>
    /// One instance serves each client session, and ConcurrencyMode.Multiple lets calls from that
    /// session run at the same time on the same instance and its fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class WcfSecuredServer : IWcfXafDataServer {
        /// <summary>
        /// Passed unchanged into each MiddleTierSerializableObjectLayer built by
        /// GetSerializableObjectLayer.
        /// </summary>
        private bool allowICommandChannelDoWithSecurityContext;
        /// <summary>
        /// Read only to set the PerCall flag in the reported server info.
        /// </summary>
        private InstanceContextMode contextMode;
        private IDataLayer dataLayer;
        private IDataServerSecurity serverSecurity;
        /// <summary>
        /// Overwritten by every GetSerializableObjectLayer call and holds the most recently built
        /// layer.
        /// </summary>
        private IMiddleTierSerializableObjectLayer serializableObjectLayer;
        /// <summary>
        /// Built on the first GetSecurityStrategyInfo call and reused afterwards.
        /// </summary>
        private SecurityStrategyServerInfo securityStrategyServerInfo;
        /// <summary>
        /// Replaced on every GetSerializableObjectLayer call. The layer's lambda reads this field
        /// when invoked, so it returns whatever was stored last.
        /// </summary>
        private ISelectDataSecurity selectDataSecurity;

        /// <summary>
        /// Instances must be created with the four-argument constructor, because the service has no
        /// defaults for its data layer or security.
        /// </summary>
        public WcfSecuredServer() { throw new NotSupportedException(); }
        /// <summary>
        /// Only stores the arguments. No argument is checked for null here, so a null dependency
        /// fails later, on first use.
        /// </summary>
        public WcfSecuredServer(IDataLayer dataLayer, IDataServerSecurity serverSecurity, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode) {
            this.dataLayer = dataLayer;
            this.serverSecurity = serverSecurity;
            this.allowICommandChannelDoWithSecurityContext = allowICommandChannelDoWithSecurityContext;
            this.contextMode = contextMode;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
            // Authenticating first ensures that the commit runs with serverSecurity installed as
            // SecuritySystem and, where possible, logged on.
            Authenticate();
            return GetSerializableObjectLayer().CommitObjects(dictionary, objectsForDelete, objectsForSave, lockingOption, securityObjectsData);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
            Authenticate();
            return GetSerializableObjectLayer().SelectData(dictionary, query, properties, groupProperties, groupCriteria);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual bool CanLoadCollectionObjects() {
            Authenticate();
            return GetSerializableObjectLayer().CanLoadCollectionObjects();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual PurgeResult Purge() {
            Authenticate();
            // Authentication still runs and may log the user on, but the operation itself always
            // throws InvalidOperationException.
            throw new InvalidOperationException();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
            Authenticate();
            return GetSerializableObjectLayer().LoadDelayedProperties(dictionary, theObject, props);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
            Authenticate();
            return GetSerializableObjectLayer().LoadDelayedProperties(dictionary, objects, property);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) {
            Authenticate();
            return GetSerializableObjectLayer().IsParentObjectToSave(dictionary, theObject);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) {
            Authenticate();
            return GetSerializableObjectLayer().IsParentObjectToDelete(dictionary, theObject);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() {
            Authenticate();
            return GetSerializableObjectLayer().GetParentObjectsToSave();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() {
            Authenticate();
            return GetSerializableObjectLayer().GetParentObjectsToDelete();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual string[] GetParentTouchedClassInfos() {
            Authenticate();
            return GetSerializableObjectLayer().GetParentTouchedClassInfos();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual void CreateObjectType(string assemblyName, string typeName) {
            Authenticate();
            GetSerializableObjectLayer().CreateObjectType(assemblyName, typeName);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual object Do(string command, object args) {
            Authenticate();
            return GetSerializableObjectLayer().Do(command, args);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual void Logon() {
            // A logon consists only of running Authenticate. If the logon parameter header is
            // missing, Authenticate neither logs on nor throws, so this call still returns
            // normally.
            Authenticate();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual void Logoff() {
            // The server security is not logged off here. The call only re-runs Authenticate.
            Authenticate();
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual bool IsGranted(IPermissionRequest permissionRequest) {
            Authenticate();
            return serverSecurity.IsGranted(permissionRequest);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            Authenticate();
            // The cast throws InvalidCastException when serverSecurity does not implement
            // IRequestSecurity. The single-request overload above needs no such cast.
            return ((IRequestSecurity)serverSecurity).IsGranted(permissionRequests);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual object GetUserId() {
            Authenticate();
            return serverSecurity.UserId;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual string GetUserName() {
            Authenticate();
            return serverSecurity.UserName;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SecurityStrategyServerInfo GetSecurityStrategyInfo() {
            // No authentication is required, so clients can read logon settings before logging on.
            // The value is computed once per service instance.
            if(securityStrategyServerInfo == null) {
                securityStrategyServerInfo = CreateSecurityStrategyServerInfo(serverSecurity);
            }
            return securityStrategyServerInfo;
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            Authenticate();
            return GetSerializableObjectLayer().LoadObjects(dictionary, queries);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            Authenticate();
            return GetSerializableObjectLayer().GetObjectsByKey(dictionary, queries);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            Authenticate();
            return GetSerializableObjectLayer().LoadCollectionObjects(dictionary, refPropertyName, ownerObject);
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public virtual IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions() {
            Authenticate();
            // Returns one inner sequence of permissions per role of the current server-side user.
            return PermissionsExtractor.GetPermissionsGroupedByRole(serverSecurity.User);
        }

        protected virtual IMiddleTierSerializableObjectLayer GetSerializableObjectLayer() {
            // A new select-data security is created per call, so each request's data filtering
            // reflects the security state at that moment.
            selectDataSecurity = serverSecurity.CreateSelectDataSecurity();
            // Each call gets its own UnitOfWork from the data layer. No unit of work is kept
            // between requests.
            serializableObjectLayer = new MiddleTierSerializableObjectLayer(CreateUnitOfWork(), () => {
                return selectDataSecurity;
            }, allowICommandChannelDoWithSecurityContext);
            return serializableObjectLayer;
        }
        /// <summary>
        /// Copies the security settings a client needs. When the security is not a
        /// SecurityStrategy, the defaults are AssociationPermissionsMode.Auto, navigation
        /// permissions supported, and the optimized processor off.
        /// </summary>
        private SecurityStrategyServerInfo CreateSecurityStrategyServerInfo(IDataServerSecurity dataServerSecurity) {
            SecurityStrategyServerInfo serverInfo = new SecurityStrategyServerInfo();
            serverInfo.IsLogoffEnabled = dataServerSecurity.IsLogoffEnabled;
            serverInfo.NeedLogonParameters = dataServerSecurity.NeedLogonParameters;
            serverInfo.LogonParameters = dataServerSecurity.LogonParameters;
            SecurityStrategy securityStrategy = dataServerSecurity as SecurityStrategy;
            serverInfo.AssociationPermissionsMode = securityStrategy == null ? AssociationPermissionsMode.Auto : securityStrategy.AssociationPermissionsMode;
            serverInfo.SupportNavigationPermissionsForTypes = securityStrategy == null || securityStrategy.SupportNavigationPermissionsForTypes;
            serverInfo.UseOptimizedPermissionRequestProcessor = securityStrategy != null && securityStrategy.UseOptimizedPermissionRequestProcessor;
            var roleTypeProvider = dataServerSecurity as IRoleTypeProvider;
            // Null unless the security implements IRoleTypeProvider.
            serverInfo.RoleType = roleTypeProvider == null ? null : roleTypeProvider.RoleType;
            serverInfo.UserType = dataServerSecurity.UserType;
            // True only for InstanceContextMode.PerCall. Single and PerSession both report false.
            serverInfo.PerCall = contextMode == InstanceContextMode.PerCall;
            return serverInfo;
        }
        protected virtual void Authenticate() {
            // Logon is attempted only while not yet authenticated, so later calls on the same
            // instance skip it. If parameters are needed but no header was sent, logon is skipped
            // without an error.
            if(!serverSecurity.IsAuthenticated && IsLogonParametersInitialized()) {
                // The object space gets CreateUnitOfWork as its factory, so logon reads go through
                // the same data layer as the data operations.
                IObjectSpace objectSpace = CreateObjectSpaceForLogon(XafTypesInfo.Instance, XpoTypesInfoHelper.GetXpoTypeInfoSource(), CreateUnitOfWork);
                Guard.ArgumentNotNull(objectSpace, "objectSpace");
                try {
                    serverSecurity.Logon(objectSpace);
                }
                catch(SecurityException ex) {
                    // Wrapping SecurityException in a typed FaultException delivers the failure
                    // and its message to the client as a fault. Other exceptions propagate
                    // unchanged.
                    var ed = new ExceptionDetail(ex);
                    throw new FaultException<ExceptionDetail>(ed, ed.Message);
                }
            }
            // Runs on every path, whether or not logon happened, so code in the request always
            // sees this server's security as SecuritySystem.
            SecuritySystem.SetInstance(serverSecurity);
        }
        protected virtual IObjectSpace CreateObjectSpaceForLogon(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, CreateUnitOfWorkHandler createUnitOfWork) {
            return new XPObjectSpace(typesInfo, xpoTypeInfoSource, createUnitOfWork);
        }
        protected virtual UnitOfWork CreateUnitOfWork(IDataLayer dataLayer) {
            return new UnitOfWork(dataLayer);
        }
        /// <summary>
        /// Reads the incoming header named LogonParameters and deserializes it as the runtime type
        /// of serverSecurity.LogonParameters. Returns null outside a WCF operation or when the
        /// header is absent.
        /// </summary>
        protected virtual Object GetLogonParameters() {
            object result = null;
            if(OperationContext.Current != null) {
                int index = OperationContext.Current.IncomingMessageHeaders.FindHeader("LogonParameters", "http://tempuri.org");
                if(index != -1) {
                    Type logonParametersType = serverSecurity.LogonParameters.GetType();
                    // The header type is known only at run time, so the generic GetHeader is
                    // closed over it via reflection and invoked statically.
                    result = MIGetHeader.MakeGenericMethod(logonParametersType).Invoke(null, new object[] { OperationContext.Current.IncomingMessageHeaders, index });
                }
            }
            return result;
        }
        private bool IsLogonParametersInitialized() {
            // When logon parameters are not needed, no header is read and the result is true
            // immediately.
            bool result = !serverSecurity.NeedLogonParameters;
            if(!result) {
                object logonParameters = GetLogonParameters();
                if(logonParameters != null) {
                    // Stores the client-supplied values in the security before Authenticate calls
                    // Logon, which relies on them.
                    serverSecurity.SetLogonParameters(logonParameters);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Matches the CreateUnitOfWorkHandler signature used for the logon object space. It routes
        /// through the virtual overload, so subclasses can change how units of work are built.
        /// </summary>
        private UnitOfWork CreateUnitOfWork() {
            return CreateUnitOfWork(dataLayer);
        }
        static MethodInfo miGetHeader;
        /// <summary>
        /// Looks up the private static GetHeader once and caches it. NonPublic | Static is needed
        /// because the method is neither public nor an instance method.
        /// </summary>
        static MethodInfo MIGetHeader {
            get {
                if(miGetHeader == null)
                    miGetHeader = typeof(WcfSecuredServer).GetMethod("GetHeader", BindingFlags.NonPublic | BindingFlags.Static);
                return miGetHeader;
            }
        }
        /// <summary>
        /// Gives reflection a generic method definition to close over T, since
        /// MessageHeaders.GetHeader&lt;T&gt; cannot be bound to a runtime type directly.
        /// </summary>
        static object GetHeader<T>(MessageHeaders message, int index) {
            return message.GetHeader<T>(index);
        }
    }
}
