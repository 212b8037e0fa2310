/*
 * Declares the server-side security contract for logon, logoff, single and batched permission
 * checks, user identity and permission export. It also declares two factories that make an
 * IDataServerSecurity for a client, one of which can also create one without logging on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DevExpress.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
	public interface IMiddleTierServerSecurity : IDisposable {
		void Logon();
		void Logoff();
		bool IsGranted(IPermissionRequest permissionRequest);
		IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests);
		object GetUserId();
		string GetUserName();
		SecurityStrategyServerInfo GetSecurityStrategyInfo();
		IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions();
	}
	public interface IRequestSecurityStrategyProvider {
		IDataServerSecurity CreateAndLogonSecurity(IClientInfo clientInfo);
	}
	public interface IRequestSecurityStrategyProvider2 {
		IDataServerSecurity CreateAndLogonSecurity(IClientInfo clientInfo);
		IDataServerSecurity CreateSecurity();
	}
}
