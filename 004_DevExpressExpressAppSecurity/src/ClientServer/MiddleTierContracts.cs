// The middle tier's service contracts, and the data that crosses them: per-object permissions, results, client info.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;

namespace DevExpress.ExpressApp.Security.ClientServer {
	/// <summary>
	/// The contract whose calls name no client; its data calls return
	/// SerializableSecurityObjectResult, which adds object permissions to the data. The
	/// ServiceKnownType list tells the WCF serializer which concrete types may arrive where a
	/// parameter or result is typed as object or an interface; a type missing from it cannot be
	/// serialized there.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(SerializablePermissionRequest)), ServiceKnownType(typeof(SerializableNavigationPermissionRequest)), ServiceKnownType(typeof(AuthenticationStandardLogonParameters))]
	[ServiceKnownType(typeof(IsAdministratorPermission)), ServiceKnownType(typeof(ModelOperationPermission)), ServiceKnownType(typeof(RoleNameOperationPermission))]
	[ServiceKnownType(typeof(TypeOperationStatePermission)), ServiceKnownType(typeof(ObjectOperationStatePermission)), ServiceKnownType(typeof(MemberOperationStatePermission))]
	[ServiceKnownType(typeof(MemberCriteriaOperationStatePermission)), ServiceKnownType(typeof(NavigationOperationStatePermission)), ServiceKnownType(typeof(object[]))]
	[ServiceKnownType(typeof(PermissionPolicy)), ServiceKnownType(typeof(ObjectAccessModifier)), ServiceKnownType(typeof(AssociationPermissionsMode))]
	public interface IWcfXafDataServer {
		[OperationContract] SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries);
		/// <summary>
		/// Deletions and saves travel in one call, together with MiddleTierSecurityObject entries.
		/// </summary>
		[OperationContract] SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData);
		[OperationContract] SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries);
		[OperationContract] object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria);
		[OperationContract] bool CanLoadCollectionObjects();
		[OperationContract] SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject);
		[OperationContract] PurgeResult Purge();
		[OperationContract] SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props);
		/// <summary>
		/// WCF needs a unique operation name for each overload, so this one is exposed as
		/// LoadDelayedPropertiesOfObjects; all three contracts use the same name.
		/// </summary>
		[OperationContract(Name = "LoadDelayedPropertiesOfObjects")] SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property);
		[OperationContract] bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave();
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete();
		[OperationContract] string[] GetParentTouchedClassInfos();
		[OperationContract] void CreateObjectType(string assemblyName, string typeName);
		[OperationContract] object Do(string command, object args);
		[OperationContract] void Logon();
		[OperationContract] void Logoff();
		[OperationContract] bool IsGranted(IPermissionRequest permissionRequest);
		/// <summary>
		/// Checks a batch of requests in one call; exposed as IsGrantedList for the same overload
		/// reason.
		/// </summary>
		[OperationContract(Name = "IsGrantedList")] IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests);
		[OperationContract] object GetUserId();
		[OperationContract] string GetUserName();
		[OperationContract] SecurityStrategyServerInfo GetSecurityStrategyInfo();
		[OperationContract] IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions();
	}
	// The stateless protocol: every call names its client (IClientInfo, with the logon parameters).
	[ServiceContract]
	[ServiceKnownType(typeof(ClientInfo)), ServiceKnownType(typeof(AnonymousLogonParameters)), ServiceKnownType(typeof(AuthenticationStandardLogonParameters))]
	[ServiceKnownType(typeof(SerializablePermissionRequest)), ServiceKnownType(typeof(SerializableNavigationPermissionRequest)), ServiceKnownType(typeof(object[]))]
	public interface IWcfSecuredDataServer {
		/// <summary>
		/// Unlike IWcfXafDataServer, the data calls here return plain object layer results without
		/// per-object permissions.
		/// </summary>
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, ObjectStubsQuery[] queries);
		[OperationContract] CommitObjectStubsResult[] CommitObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo clientInfo, XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries);
		[OperationContract] object[][] SelectData(IClientInfo clientInfo, XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria);
		[OperationContract] bool CanLoadCollectionObjects(IClientInfo clientInfo);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo clientInfo, XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject);
		[OperationContract] PurgeResult Purge(IClientInfo clientInfo);
		[OperationContract] SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject, string[] props);
		[OperationContract(Name = "LoadDelayedPropertiesOfObjects")] SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStubCollection objects, string property);
		[OperationContract] bool IsParentObjectToSave(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] bool IsParentObjectToDelete(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo clientInfo);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo clientInfo);
		[OperationContract] string[] GetParentTouchedClassInfos(IClientInfo clientInfo);
		[OperationContract] void CreateObjectType(IClientInfo clientInfo, string assemblyName, string typeName);
		[OperationContract] object Do(IClientInfo clientInfo, string command, object args);
		/// <summary>
		/// Only this contract has FinalizeSession; IWcfSecuredDataServer2 also has no Purge.
		/// </summary>
		[OperationContract] void FinalizeSession(IClientInfo clientInfo);
		[OperationContract] void Logon(IClientInfo clientInfo);
		[OperationContract] void Logoff(IClientInfo clientInfo);
		[OperationContract] bool IsGranted(IClientInfo clientInfo, IPermissionRequest permissionRequest);
		[OperationContract(Name = "IsGrantedList")] IList<bool> IsGranted(IClientInfo clientInfo, IList<IPermissionRequest> permissionRequests);
		[OperationContract] object GetUserId(IClientInfo clientInfo);
		[OperationContract] string GetUserName(IClientInfo clientInfo);
		/// <summary>
		/// The logon queries from here on mirror IServerSecurity, except that user and role types
		/// are sent as names.
		/// </summary>
		[OperationContract] object GetLogonParameters(IClientInfo clientInfo);
		[OperationContract] bool GetNeedLogonParameters(IClientInfo clientInfo);
		[OperationContract] bool GetIsLogoffEnabled(IClientInfo clientInfo);
		[OperationContract] string GetUserTypeName(IClientInfo clientInfo);
		[OperationContract] string GetRoleTypeName(IClientInfo clientInfo);
	}
	// The stateless protocol with a state dictionary: the data calls take the client's state and give back the new one.
	[ServiceContract]
	[ServiceKnownType(typeof(ClientInfo)), ServiceKnownType(typeof(AnonymousLogonParameters)), ServiceKnownType(typeof(AuthenticationStandardLogonParameters))]
	[ServiceKnownType(typeof(SerializablePermissionRequest)), ServiceKnownType(typeof(SerializableNavigationPermissionRequest)), ServiceKnownType(typeof(object[]))]
	public interface IWcfSecuredDataServer2 {
		/// <summary>
		/// WCF returns the out newState in the reply message together with the return value.
		/// </summary>
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, ObjectStubsQuery[] queries);
		[OperationContract] CommitObjectStubsResult[] CommitObjects(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries);
		[OperationContract] object[][] SelectData(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria);
		/// <summary>
		/// Not every call carries state: CanLoadCollectionObjects, the IsParentObject checks,
		/// GetParentTouchedClassInfos, CreateObjectType and the security calls take only the client
		/// info.
		/// </summary>
		[OperationContract] bool CanLoadCollectionObjects(IClientInfo clientInfo);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject);
		[OperationContract] SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, XPObjectStub theObject, string[] props);
		[OperationContract(Name = "LoadDelayedPropertiesOfObjects")] SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, XPDictionaryStub dictionary, XPObjectStubCollection objects, string property);
		[OperationContract] bool IsParentObjectToSave(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] bool IsParentObjectToDelete(IClientInfo clientInfo, XPDictionaryStub dictionary, XPObjectStub theObject);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState);
		[OperationContract] SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState);
		[OperationContract] string[] GetParentTouchedClassInfos(IClientInfo clientInfo);
		[OperationContract] void CreateObjectType(IClientInfo clientInfo, string assemblyName, string typeName);
		/// <summary>
		/// The args and the result are typed object, so their runtime types have to be known to the
		/// WCF serializer, as object[] is through the list above.
		/// </summary>
		[OperationContract] object Do(IClientInfo clientInfo, Dictionary<string, object> state, out Dictionary<string, object> newState, string command, object args);
		[OperationContract] void Logon(IClientInfo clientInfo);
		[OperationContract] void Logoff(IClientInfo clientInfo);
		[OperationContract] bool IsGranted(IClientInfo clientInfo, IPermissionRequest permissionRequest);
		[OperationContract(Name = "IsGrantedList")] IList<bool> IsGranted(IClientInfo clientInfo, IList<IPermissionRequest> permissionRequests);
		[OperationContract] object GetUserId(IClientInfo clientInfo);
		[OperationContract] string GetUserName(IClientInfo clientInfo);
		[OperationContract] object GetLogonParameters(IClientInfo clientInfo);
		[OperationContract] bool GetNeedLogonParameters(IClientInfo clientInfo);
		[OperationContract] bool GetIsLogoffEnabled(IClientInfo clientInfo);
		[OperationContract] string GetUserTypeName(IClientInfo clientInfo);
		[OperationContract] string GetRoleTypeName(IClientInfo clientInfo);
	}
	// Security for the stateless protocol: each call is made for the client that it names.
	public interface IServerSecurity {
		/// <summary>
		/// GetUserType and GetRoleType return Type objects where the service contracts carry the
		/// type names as strings.
		/// </summary>
		void Logon(IClientInfo clientInfo);
		void Logoff(IClientInfo clientInfo);
		bool IsGranted(IClientInfo clientInfo, IPermissionRequest permissionRequest);
		IList<bool> IsGranted(IClientInfo clientInfo, IList<IPermissionRequest> permissionRequests);
		object GetUserId(IClientInfo clientInfo);
		string GetUserName(IClientInfo clientInfo);
		object GetLogonParameters(IClientInfo clientInfo);
		bool GetNeedLogonParameters(IClientInfo clientInfo);
		bool GetIsLogoffEnabled(IClientInfo clientInfo);
		Type GetUserType(IClientInfo clientInfo);
		Type GetRoleType(IClientInfo clientInfo);
	}
	// Markers of the stateless protocol's parts (data calls, and their v2 forms with a state dictionary).
	public interface IDataServer { }
	public interface IDataServer2 { }
	public interface ISecuredSerializableObjectLayer { }
	public interface ISecuredSerializableObjectLayer2 { }
	/// <summary>
	/// These declare no members and add no calls; code can only test whether an object implements
	/// them.
	/// </summary>
	public interface IMiddleTierSecuredServer { }
	public interface IMiddleTierClientSecurity { }
	/// <summary>
	/// The provider is settable, so it can be assigned or replaced on an existing object.
	/// </summary>
	public interface ISupportableDelayedPermissions {
		DelayedPermissionsProvider DelayedPermissionsProvider { get; set; }
	}

	// What the client may do with one loaded object (by type name and key): write, delete, and the members it may not read or write.
	[Serializable]
	public class MiddleTierSecurityObject : ISecurityObject {
		/// <summary>
		/// The type and key are held as text, so objects with any key type fit one serializable
		/// shape.
		/// </summary>
		public string StringType { get; set; }
		public string StringKey { get; set; }
		public bool AllowWrite { get; set; }
		public bool AllowDelete { get; set; }
		/// <summary>
		/// BlockedMembers and ReadOnlyMembers hold member names separated by ';', the form
		/// IsMemberIn splits.
		/// </summary>
		public string BlockedMembers { get; set; }
		public bool LoadReadOnlyMembers { get; set; }
		public string ReadOnlyMembers { get; set; }
		/// <summary>
		/// Compares every property; null and empty member lists count as equal, so BlockedMembers
		/// null matches "". Equals is not overridden, so collections and dictionaries still compare
		/// these objects by reference.
		/// </summary>
		public bool IsEquals(MiddleTierSecurityObject other) {
			return other != null && StringType == other.StringType && StringKey == other.StringKey && AllowWrite == other.AllowWrite && AllowDelete == other.AllowDelete
				&& (BlockedMembers ?? "") == (other.BlockedMembers ?? "") && LoadReadOnlyMembers == other.LoadReadOnlyMembers && (ReadOnlyMembers ?? "") == (other.ReadOnlyMembers ?? "");
		}
		internal bool IsMemberIn(string members, string memberName) {
			// An exact, case-sensitive match of one whole entry: "Name" is found in "Age;Name" but
			// not in "Name2;Age" or "Age; Name". Null or empty lists contain nothing.
			return !string.IsNullOrEmpty(members) && members.Split(';').Contains(memberName);
		}
	}
	// A data call's result with the permissions of the objects it loaded or saved.
	[Serializable]
	public class SerializableSecurityObjectResult {
		/// <summary>
		/// Starts empty so the getter never returns null, even before anything is assigned.
		/// </summary>
		MiddleTierSecurityObject[] objectPermissions = new MiddleTierSecurityObject[0];
		/// <summary>
		/// The three result slots match the stateless contract's result shapes: arrays for
		/// LoadObjects and GetObjectsByKey, one collection for LoadCollectionObjects, and the
		/// CommitObjects results.
		/// </summary>
		public SerializableObjectLayerResult<XPObjectStubCollection[]> SerializableObjectLayerResults { get; set; }
		public SerializableObjectLayerResult<XPObjectStubCollection> SerializableObjectLayerResult { get; set; }
		public CommitObjectStubsResult[] CommitObjectStubsResult { get; set; }
		public IEnumerable<MiddleTierSecurityObject> ObjectPermissions {
			get { return objectPermissions; }
			// ToArray copies the sequence, so later changes to the assigned collection do not
			// show; null becomes an empty array.
			set { objectPermissions = value == null ? new MiddleTierSecurityObject[0] : value.ToArray(); }
		}
	}
	/// <summary>
	/// Identifies the caller in the stateless contracts; the setters are private, so the three
	/// values are fixed once constructed.
	/// </summary>
	[Serializable]
	public class ClientInfo : IClientInfo {
		/// <summary>
		/// Any of the three may be null; nothing is checked.
		/// </summary>
		public ClientInfo(object clientId, object workspaceId, object logonParameters) {
			ClientId = clientId;
			WorkspaceId = workspaceId;
			LogonParameters = logonParameters;
		}
		public object ClientId { get; private set; }
		public object WorkspaceId { get; private set; }
		public object LogonParameters { get; private set; }
	}
	// The logon parameters of a client that has not logged on.
	[Serializable]
	public sealed class AnonymousLogonParameters {
		public static readonly AnonymousLogonParameters Instance = new AnonymousLogonParameters();
	}
	/// <summary>
	/// Copies entries from one dictionary into another, settling keys the target already has by the
	/// chosen mode.
	/// </summary>
	public static class DictionaryHelper {
		public static void AssignDictionaryItems<TKey, TValue>(IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> target) {
			// The two-argument form overwrites existing keys.
			AssignDictionaryItems(source, target, DuplicateDictionaryItemMode.Override);
		}
		public static void AssignDictionaryItems<TKey, TValue>(IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> target, DuplicateDictionaryItemMode mode) {
			// A null source copies nothing; a null target throws NullReferenceException once the
			// source has an entry.
			if(source == null) return;
			foreach(KeyValuePair<TKey, TValue> item in source) {
				// With target {a:1} and source {a:2, b:3}: Override gives {a:2, b:3}, KeepExisting
				// gives {a:1, b:3}, and ThrowException throws at a, leaving entries copied before
				// it in place. Any other mode value behaves like Override.
				if(target.ContainsKey(item.Key)) {
					if(mode == DuplicateDictionaryItemMode.KeepExisting) continue;
					if(mode == DuplicateDictionaryItemMode.ThrowException) throw new ArgumentException("The key " + item.Key + " is already in the dictionary.");
				}
				// The indexer adds a missing key or replaces the value of an existing one.
				target[item.Key] = item.Value;
			}
		}
	}
}
