/*
 * Client-side WCF proxy that lets data access and security checks run on a remote server. The
 * class derives from ClientBase<IWcfSecuredDataServer> and implements IDataServer,
 * ISecuredSerializableObjectLayer and IServerSecurity. Almost every method passes its arguments,
 * including the IClientInfo, unchanged to the matching operation on Channel and returns the reply.
 * GetUserType and GetRoleType are the exceptions: they receive a type name from the service and
 * turn it into a Type on the client. The class holds no state of its own beyond what ClientBase
 * keeps for the channel.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
namespace DevExpress.ExpressApp.Security.ClientServer.Wcf {
    public class WcfSecuredDataServerClient : System.ServiceModel.ClientBase<IWcfSecuredDataServer>, IDataServer, ISecuredSerializableObjectLayer, IServerSecurity {
        /// <summary>
        /// Binding and address are handed to ClientBase, which builds the channel from them when it
        /// is first used.
        /// </summary>
        public WcfSecuredDataServerClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {
            // This lets the service impersonate the caller's Windows identity on its own machine.
            // It is set in the constructor so it is in place before any call opens the channel.
            ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
        }
        public SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            // Errors on the server or in transport reach the caller as WCF exceptions; this method
            // does not catch them.
            return Channel.LoadObjects(clientInfo, dictionary, queries);
        }
        public CommitObjectStubsResult[] CommitObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption) {
            // Items to delete and items to save go to the server together in one call.
            return Channel.CommitObjects(clientInfo, dictionary, objectsForDelete, objectsForSave, lockingOption);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo clientInfo, XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            return Channel.GetObjectsByKey(clientInfo, dictionary, queries);
        }
        public object[][] SelectData(IClientInfo clientInfo, XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
            return Channel.SelectData(clientInfo, dictionary, query, properties, groupProperties, groupCriteria);
        }
        public bool CanLoadCollectionObjects(IClientInfo clientInfo) {
            return Channel.CanLoadCollectionObjects(clientInfo);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            return Channel.LoadCollectionObjects(clientInfo, dictionary, refPropertyName, ownerObject);
        }
        public PurgeResult Purge(IClientInfo clientInfo) {
            return Channel.Purge(clientInfo);
        }
        /// <summary>
        /// This overload loads several delayed properties of a single object.
        /// </summary>
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
            return Channel.LoadDelayedProperties(clientInfo, dictionary, theObject, props);
        }
        /// <summary>
        /// This overload loads one delayed property across a collection of objects.
        /// </summary>
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
            return Channel.LoadDelayedProperties(clientInfo, dictionary, objects, property);
        }
        public bool IsParentObjectToSave(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject) {
            return Channel.IsParentObjectToSave(clientInfo, dictionary, theObject);
        }
        public bool IsParentObjectToDelete(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject) {
            return Channel.IsParentObjectToDelete(clientInfo, dictionary, theObject);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo clientInfo) {
            return Channel.GetParentObjectsToSave(clientInfo);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo clientInfo) {
            return Channel.GetParentObjectsToDelete(clientInfo);
        }
        public string[] GetParentTouchedClassInfos(IClientInfo clientInfo) {
            return Channel.GetParentTouchedClassInfos(clientInfo);
        }
        /// <summary>
        /// Only the assembly name and type name are sent; the type itself is never serialized.
        /// </summary>
        public void CreateObjectType(IClientInfo clientInfo, string assemblyName, string typeName) {
            Channel.CreateObjectType(clientInfo, assemblyName, typeName);
        }
        /// <summary>
        /// The command string and its argument travel as they are, and the untyped reply is
        /// returned without any check on this side.
        /// </summary>
        public object Do(IClientInfo clientInfo, string command, object args) {
            return Channel.Do(clientInfo, command, args);
        }
        /// <summary>
        /// Logon and Logoff send only the client info; this proxy keeps no session of its own.
        /// </summary>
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
        /// The whole list goes in one round trip instead of one call per request.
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
            return Channel.GetIsLogoffEnabled (clientInfo);
        }
        public void FinalizeSession(IClientInfo clientInfo) {
            Channel.FinalizeSession(clientInfo);
        }
        public Type GetUserType(IClientInfo clientInfo) {
            // The service returns a type name rather than a Type, so the type is resolved on the
            // client.
            var typeName = Channel.GetUserTypeName(clientInfo);
            // A null or empty name returns null without calling Type.GetType. Any other name must
            // resolve among the client's assemblies. If it can't, Type.GetType(string) returns
            // null rather than throwing.
            return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
        }
        public Type GetRoleType(IClientInfo clientInfo) {
            // Same resolution as GetUserType: an empty or null role type name gives null.
            var typeName = Channel.GetRoleTypeName(clientInfo);
            return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
        }
    }
}
