/*
 * Serves the server side of the client-server security interface by getting a fresh security
 * strategy from the provider for each request. Calls that depend on who the client is (logon,
 * grant checks, user id and name) go through CreateAndLogonSecurity with the client info. Calls
 * about general settings (logon parameters, whether they are needed, logoff, user and role types)
 * use CreateSecurity and ignore the client info. Nothing from one call is kept for the next, so
 * every interface method goes back to the provider. A provider of the older interface is adapted
 * by a nested wrapper that logs on anonymously for the settings calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public class ServerSecurity : IServerSecurity {
        /// <summary>
        /// Logon only creates and logs on a strategy, then drops it; any failure inside the
        /// provider reaches the caller here.
        /// </summary>
        void IServerSecurity.Logon(IClientInfo clientInfo) {
            CreateAndLogonSecurity(clientInfo);
        }
        /// <summary>
        /// Empty, because no per-client state is held and so there is nothing to release.
        /// </summary>
        void IServerSecurity.Logoff(IClientInfo clientInfo) {
        }
        /// <summary>
        /// A newly logged-on strategy answers each request, so grants follow the provider's current
        /// view of this client.
        /// </summary>
        bool IServerSecurity.IsGranted(IClientInfo clientInfo, IPermissionRequest permissionRequest) {
            return CreateAndLogonSecurity(clientInfo).IsGranted(permissionRequest);
        }
        IList<bool> IServerSecurity.IsGranted(IClientInfo clientInfo, IList<IPermissionRequest> permissionRequests) {
            return CreateAndLogonSecurity(clientInfo).IsGranted(permissionRequests);
        }
        object IServerSecurity.GetUserId(IClientInfo clientInfo) {
            return CreateAndLogonSecurity(clientInfo).UserId;
        }
        string IServerSecurity.GetUserName(IClientInfo clientInfo) {
            return CreateAndLogonSecurity(clientInfo).UserName;
        }
        object IServerSecurity.GetLogonParameters(IClientInfo clientInfo) {
            return CreateSecurity().LogonParameters;
        }
        bool IServerSecurity.GetNeedLogonParameters(IClientInfo clientInfo) {
            return CreateSecurity().NeedLogonParameters;
        }
        bool IServerSecurity.GetIsLogoffEnabled(IClientInfo clientInfo) {
            return CreateSecurity().IsLogoffEnabled;
        }
        Type IServerSecurity.GetUserType(IClientInfo clientInfo) {
            return CreateSecurity().UserType;
        }
        Type IServerSecurity.GetRoleType(IClientInfo clientInfo) {
            // The role type is optional: a strategy that does not implement IRoleTypeProvider
            // yields null.
            IRoleTypeProvider roleTypeProvider = CreateSecurity() as IRoleTypeProvider;
            if(roleTypeProvider != null) {
                return roleTypeProvider.RoleType;
            }
            return null;
        }
        /// <summary>
        /// Adapts the older provider interface so the rest of the class works only with
        /// IRequestSecurityStrategyProvider2.
        /// </summary>
        public ServerSecurity(IRequestSecurityStrategyProvider securityEnvironmentProvider)
            : this(new RequestSecurityStrategyProvider2Wrapper(securityEnvironmentProvider)) {
        }
        public ServerSecurity(IRequestSecurityStrategyProvider2 securityEnvironmentProvider) {
            Guard.ArgumentNotNull(securityEnvironmentProvider, "securityEnvironmentProvider");
            this.securityEnvironmentProvider = securityEnvironmentProvider;
        }
        private readonly IRequestSecurityStrategyProvider2 securityEnvironmentProvider;
        /// <summary>
        /// Guard.ArgumentNotNull turns a null strategy from the provider into an argument error
        /// that names the provider call, instead of a null dereference later.
        /// </summary>
        private IRequestSecurityStrategy CreateAndLogonSecurity(IClientInfo clientInfo) {
            IRequestSecurityStrategy result = securityEnvironmentProvider.CreateAndLogonSecurity(clientInfo);
            Guard.ArgumentNotNull(result, "securityStrategyProvider.CreateAndLogonSecurity(clientInfo)");
            return result;
        }
        private IRequestSecurityStrategy CreateSecurity() {
            IRequestSecurityStrategy result = securityEnvironmentProvider.CreateSecurity();
            Guard.ArgumentNotNull(result, "securityEnvironmentProvider.CreateSecurity()");
            return result;
        }
        /// <summary>
        /// Maps both creation methods onto the older provider's single CreateAndLogonSecurity.
        /// </summary>
        private class RequestSecurityStrategyProvider2Wrapper : IRequestSecurityStrategyProvider2 {
			private readonly IRequestSecurityStrategyProvider requestSecurityStrategyProvider;
			public RequestSecurityStrategyProvider2Wrapper(IRequestSecurityStrategyProvider requestSecurityStrategyProvider) {
				this.requestSecurityStrategyProvider = requestSecurityStrategyProvider;
			}
			public IDataServerSecurity CreateAndLogonSecurity(IClientInfo clientInfo) {
				return requestSecurityStrategyProvider.CreateAndLogonSecurity(clientInfo);
			}
			public IDataServerSecurity CreateSecurity() {
				// Settings requests carry no client, so a ClientInfo with both Guids set to
				// Guid.Empty and the anonymous logon parameters is used to get a strategy.
				ClientInfo clientInfo = new ClientInfo(Guid.Empty, Guid.Empty, Security.ClientServer.AnonymousLogonParameters.Instance);
				return requestSecurityStrategyProvider.CreateAndLogonSecurity(clientInfo);
			}
		}
    }
}
