/*
 * A WCF client proxy that forwards data-layer, object-layer and security calls to a remote service
 * through the channel that ClientBase opens from the given binding and address. Calls that carry a
 * state dictionary get a second dictionary back from the service as an out parameter. That
 * dictionary is then handed, together with the caller's own dictionary, to
 * DictionaryHelper.AssignDictionaryItems, so the caller keeps using its own instance across calls.
 * Calls without state simply return the channel's result. User and role types arrive as type names
 * and are resolved on the client.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Security.ClientServer.Wcf {
	public class WcfSecuredDataServerClient2 : ClientBase<IWcfSecuredDataServer2>, IDataServer2, ISecuredSerializableObjectLayer2, IServerSecurity {
		#region IDataServer Members
		public WcfSecuredDataServerClient2(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
			// Impersonation lets the service act under the client's Windows identity on the
			// service machine, but not pass that identity on to further machines as Delegation
			// would. Every operation below goes through this client's Channel, so this setting
			// covers all of them.
			ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
		}
		public SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
			// Starts as null only because an out argument needs a declared variable; the channel
			// call always assigns it.
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<XPObjectStubCollection[]> res = Channel.LoadObjects(clientInfo, state, out dic, dictionary, queries);
			// The returned dictionary is never handed back to the caller, so this call is the only
			// route by which the service's state output reaches the caller's state dictionary.
			// Leaving it out would make the service's output disappear after the call.
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		public CommitObjectStubsResult[] CommitObjects(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption) {
			Dictionary<string, object> dic = null;
			CommitObjectStubsResult[] res = Channel.CommitObjects(clientInfo, state, out dic, dictionary, objectsForDelete, objectsForSave, lockingOption);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		public SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<XPObjectStubCollection[]> res = Channel.GetObjectsByKey(clientInfo, state, out dic, dictionary, queries);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		/// <summary>
		/// Sends the query together with the property, grouping and group-criteria operators, and
		/// returns one object array per result row.
		/// </summary>
		public object[][] SelectData(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, ObjectStubsQuery query,
		CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
			Dictionary<string, object> dic = null;
			object[][] res = Channel.SelectData(clientInfo, state, out dic, dictionary, query, properties, groupProperties, groupCriteria);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		/// <summary>
		/// This call carries no state dictionary, so nothing is synchronised afterwards; the
		/// service's answer is returned directly.
		/// </summary>
		public bool CanLoadCollectionObjects(IClientInfo clientInfo) {
			return Channel.CanLoadCollectionObjects(clientInfo);
		}
		public SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<XPObjectStubCollection> res = Channel.LoadCollectionObjects(clientInfo, state, out dic, dictionary, refPropertyName, ownerObject);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		/// <summary>
		/// Loads several named properties of one object. The overload below instead loads one
		/// property across a collection of objects.
		/// </summary>
		public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<object[]> res = Channel.LoadDelayedProperties(clientInfo, state, out dic, dictionary, theObject, props);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, Dictionary<string, object> state, XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<object[]> res = Channel.LoadDelayedProperties(clientInfo, state, out dic, dictionary, objects, property);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		/// <summary>
		/// This and IsParentObjectToDelete send only the dictionary stub and one object, with no
		/// state, and return the service's answer unchanged.
		/// </summary>
		public bool IsParentObjectToSave(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject) {
			return Channel.IsParentObjectToSave(clientInfo, dictionary, theObject);
		}
		public bool IsParentObjectToDelete(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject) {
			return Channel.IsParentObjectToDelete(clientInfo, dictionary, theObject);
		}
		/// <summary>
		/// Takes no query input besides state, yet still reads the state back from the service, in
		/// the same way as the loading methods.
		/// </summary>
		public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo clientInfo, Dictionary<string, object> state) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<XPObjectStubCollection> res = Channel.GetParentObjectsToSave(clientInfo, state, out dic);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo clientInfo, Dictionary<string, object> state) {
			Dictionary<string, object> dic = null;
			SerializableObjectLayerResult<XPObjectStubCollection> res = Channel.GetParentObjectsToDelete(clientInfo, state, out dic);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		public string[] GetParentTouchedClassInfos(IClientInfo clientInfo) {
			return Channel.GetParentTouchedClassInfos(clientInfo);
		}
		/// <summary>
		/// Passes the assembly name and type name as plain strings, so the service resolves the
		/// type on its own side.
		/// </summary>
		public void CreateObjectType(IClientInfo clientInfo, string assemblyName, string typeName) {
			Channel.CreateObjectType(clientInfo, assemblyName, typeName);
		}
		/// <summary>
		/// A general command entry point: the service interprets the command string and args, and
		/// the result is returned untyped after state is synchronised.
		/// </summary>
		public object Do(IClientInfo clientInfo, Dictionary<string, object> state, string command, object args) {
			Dictionary<string, object> dic = null;
			object res = Channel.Do(clientInfo, state, out dic, command, args);
			DictionaryHelper.AssignDictionaryItems(dic, state);
			return res;
		}
		#endregion
		#region IServerSecurity Members
		public void Logon(IClientInfo clientInfo) {
			Channel.Logon(clientInfo);
		}
		public void Logoff(IClientInfo clientInfo) {
			Channel.Logoff(clientInfo);
		}
		public bool IsGranted(IClientInfo clientInfo, IPermissionRequest permissionRequest) {
			return Channel.IsGranted(clientInfo, permissionRequest);
		}
		/// <summary>
		/// Checks a batch of permission requests in a single round trip instead of calling the
		/// single-request overload once per request.
		/// </summary>
		public IList<bool> IsGranted(IClientInfo clientInfo, IList<IPermissionRequest> permissionRequests) {
			return Channel.IsGranted(clientInfo, permissionRequests);
		}
		public object GetUserId(IClientInfo clientInfo) {
			return Channel.GetUserId(clientInfo);
		}
		public string GetUserName(IClientInfo clientInfo) {
			return Channel.GetUserName(clientInfo);
		}
		public object GetLogonParameters(IClientInfo clientInfo) {
			return Channel.GetLogonParameters(clientInfo);
		}
		public bool GetNeedLogonParameters(IClientInfo clientInfo) {
			return Channel.GetNeedLogonParameters(clientInfo);
		}
		public bool GetIsLogoffEnabled(IClientInfo clientInfo) {
			return Channel.GetIsLogoffEnabled(clientInfo);
		}
		public Type GetUserType(IClientInfo clientInfo) {
			// Types cannot be sent as Type objects, so the service sends a name and the client
			// resolves it.
			string typeName = Channel.GetUserTypeName(clientInfo);
			// A null or empty name yields null without calling Type.GetType, which would throw on
			// null. Type.GetType also returns null when it cannot find the name, for example a
			// name that is not assembly-qualified for a type outside the calling assembly and
			// mscorlib.
			return !string.IsNullOrEmpty(typeName) ? Type.GetType(typeName) : null;
		}
		public Type GetRoleType(IClientInfo clientInfo) {
			// Resolves the role type the same way as GetUserType, with the same null results.
			string typeName = Channel.GetRoleTypeName(clientInfo);
			return !string.IsNullOrEmpty(typeName) ? Type.GetType(typeName) : null;
		}
		#endregion
	}
}
