/*
 * Client-side proxy that forwards each secured data-server call over a WCF channel. The channel is
 * created lazily from a ChannelFactory set up with the logon-parameter endpoint behavior,
 * delegation impersonation and a serializer setting. Logon first reads the server's security
 * strategy info to decide whether logon parameters go out once or with every call, and then logs
 * on. Logoff closes the channel and clears the cached info, so the next call opens a new channel.
 * Dispose closes an open channel and then the factory.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Security.Principal;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.Xpo.Helpers;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp;
namespace DevExpress.ExpressApp.Security.ClientServer {
	/// <summary>
	/// Non-generic form that fixes the channel contract to IWcfXafDataServer.
	/// </summary>
	public class WcfSecuredClient : WcfSecuredClient<IWcfXafDataServer> {
		public WcfSecuredClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
	}
	public class WcfSecuredClient<T> : IWcfXafDataServer, IMiddleTierSecuredServer, IMiddleTierSerializableObjectLayer, IDisposable, IMiddleTierServerSecurity where T : class, IWcfXafDataServer {
		private ChannelFactory<T> channelFactory;
		private T channel;
		private WcfEndpointBehavior behavior;
		private SecurityStrategyServerInfo securityStrategyServerInfo;
		public ChannelFactory<T> ChannelFactory { get { return channelFactory; } }
		/// <summary>
		/// Creates the channel on first access. After ResetChannel or Logoff, the next access
		/// creates a new one.
		/// </summary>
		public T Channel {
			get {
				if(channel == null) {
					channel = this.channelFactory.CreateChannel();
				}
				return channel;
			}
		}
		/// <summary>
		/// Only drops the reference. The old channel is not closed here.
		/// </summary>
		public void ResetChannel() {
			this.channel = default(T);
		}
		/// <summary>
		/// Reading this property creates the channel if none exists yet. It yields null when the
		/// channel does not implement IClientChannel.
		/// </summary>
		public IClientChannel ClientChannel { get { return Channel as IClientChannel; } }
		public WcfSecuredClient(Binding binding, EndpointAddress remoteAddress) {
			channelFactory = new ChannelFactory<T>(binding, remoteAddress);
			behavior = new WcfEndpointBehavior();
			channelFactory.Endpoint.EndpointBehaviors.Add(behavior);
			// Delegation lets the server act under the client's Windows identity, including in
			// calls to other services.
			channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
			DevExpress.ExpressApp.MiddleTier.SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior(channelFactory.Endpoint.Contract);
		}
		public bool CanLoadCollectionObjects() {
			return Channel.CanLoadCollectionObjects();
		}
		public SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
			return Channel.CommitObjects(dictionary, objectsForDelete, objectsForSave, lockingOption, securityObjectsData);
		}
		public void CreateObjectType(string assemblyName, string typeName) {
			Channel.CreateObjectType(assemblyName, typeName);
		}
		public object Do(string command, object args) {
			return Channel.Do(command, args);
		}
		public SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
			return Channel.GetObjectsByKey(dictionary, queries);
		}
		public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() {
			return Channel.GetParentObjectsToDelete();
		}
		public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() {
			return Channel.GetParentObjectsToSave();
		}
		public string[] GetParentTouchedClassInfos() {
			return Channel.GetParentTouchedClassInfos();
		}
		public object GetUserId() {
			return Channel.GetUserId();
		}
		public string GetUserName() {
			return Channel.GetUserName();
		}
		public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
			return Channel.IsGranted(permissionRequests);
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			return Channel.IsGranted(permissionRequest);
		}
		public bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) {
			return Channel.IsParentObjectToDelete(dictionary, theObject);
		}
		public bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) {
			return Channel.IsParentObjectToSave(dictionary, theObject);
		}
		public SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
			return Channel.LoadCollectionObjects(dictionary, refPropertyName, ownerObject);
		}
		public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
			return Channel.LoadDelayedProperties(dictionary, objects, property);
		}
		public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
			return Channel.LoadDelayedProperties(dictionary, theObject, props);
		}
		public SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
			return Channel.LoadObjects(dictionary, queries);
		}
		/// <summary>
		/// The server is told about the logoff before the channel closes. Clearing the cached info
		/// makes the next Logon ask the server again whether it runs per call.
		/// </summary>
		public void Logoff() {
			Channel.Logoff();
			((IClientChannel)Channel).Close();
			securityStrategyServerInfo = null;
			ResetChannel();
		}
		public void Logon() {
			// The parameters must be set before Channel.Logon so that the logon request carries
			// the header.
			SetLogonParameters();
			Channel.Logon();
		}
		public DevExpress.Xpo.Helpers.PurgeResult Purge() {
			return Channel.Purge();
		}
		public object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
			return Channel.SelectData(dictionary, query, properties, groupProperties, groupCriteria);
		}
		public IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions() {
			return Channel.GetSecurityPermissions();
		}
		/// <summary>
		/// Asks the server once and reuses the answer. A null answer is not cached, so the request
		/// is repeated on the next call.
		/// </summary>
		public SecurityStrategyServerInfo GetSecurityStrategyInfo() {
			if(securityStrategyServerInfo == null) {
				securityStrategyServerInfo = Channel.GetSecurityStrategyInfo();
			}
			return securityStrategyServerInfo;
		}
		public void Dispose() {
			// Reads the field rather than the Channel property, so disposing never creates a
			// channel. Only an opened channel is closed.
			IClientChannel clientChannel = this.channel as IClientChannel;
			if(clientChannel != null && clientChannel.State == CommunicationState.Opened) {
				clientChannel.Close();
			}
			ChannelFactory.Close();
		}
		protected virtual void SetLogonParameters() {
			SecurityStrategyServerInfo serverInfo = GetSecurityStrategyInfo();
			// Session mode needs server info with PerCall false. Missing info, or PerCall true,
			// sends the parameters with every request.
			bool isSessionMode = serverInfo != null && !serverInfo.PerCall;
			behavior.SetLogonParameter(GetLogonParameter, isSessionMode);
		}
		/// <summary>
		/// Passed as a delegate, so the static LogonParameters value is read when each request is
		/// sent, not when SetLogonParameters runs.
		/// </summary>
		protected virtual object GetLogonParameter() {
			return DevExpress.ExpressApp.SecuritySystem.LogonParameters;
		}
	}
}
