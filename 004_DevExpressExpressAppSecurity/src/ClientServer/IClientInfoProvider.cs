/*
 * Describes client identity data, meaning a client id, a workspace id and logon parameters. It
 * also gives two ways to get that data: a factory that builds it from given logon parameters, and
 * a provider that takes no input.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;
using System.ServiceModel;
namespace DevExpress.ExpressApp.Security.ClientServer {
	public interface IClientInfo {
		Object ClientId { get; }
		Object WorkspaceId { get; }
		Object LogonParameters { get; }
	}
	public interface IClientInfoFactory {
		IClientInfo CreateClientInfo(Object logonParameters);
	}
	public interface IClientInfoProvider {
		IClientInfo CreateClientInfo();
	}
}
