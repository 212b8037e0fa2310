/*
 * Declares a disposable middle-tier object-layer contract. Each data operation takes an
 * XPDictionaryStub plus object stubs or queries, and returns serializable results, so loading,
 * committing, selecting, purging and delayed-property loading can cross a process boundary.
 * Commits take the objects to delete and to save, a locking option, and MiddleTierSecurityObject
 * data together in one call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security.ClientServer;

namespace DevExpress.ExpressApp.Security.ClientServer {
	public interface IMiddleTierSerializableObjectLayer : IDisposable {
		SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries);
		/// <summary>
		/// Deletions and saves go in one call, so the implementation receives the whole change set
		/// at once.
		/// </summary>
		SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData);
		SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries);
		object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria);

		/// <summary>
		/// Callers can query this before calling LoadCollectionObjects, which loads one reference
		/// property of a single owner stub.
		/// </summary>
		bool CanLoadCollectionObjects();
		SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject);
		DevExpress.Xpo.Helpers.PurgeResult Purge();
		/// <summary>
		/// There are two overloads: several properties of one object, or one property across a
		/// collection of objects.
		/// </summary>
		SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props);
		SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property);

		bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject);
		bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject);
		SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave();
		SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete();
		string[] GetParentTouchedClassInfos();
		void CreateObjectType(string assemblyName, string typeName);

		/// <summary>
		/// Untyped command channel: both the command name and its arguments are passed as plain
		/// objects.
		/// </summary>
		object Do(string command, object args);
	}
}
