/*
 * Client side of the middle-tier channel: it implements the XPO serializable object layer by
 * forwarding calls to an IMiddleTierSerializableObjectLayer and keeps the security objects
 * returned with loads in a MiddleTierSecurityObjectsCache. Loads add the returned permissions to
 * the cache; commits send the whole cache to the server and store the returned permissions under
 * the keys the commit produced. GetSecurityObjectData looks an object up in that cache by type
 * name and key. While the static OptimizeObjectLayer switch is on, as it is by default, questions
 * about parent objects are answered locally without a server call.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using System;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class MiddleTierSerializableObjectLayerClient : ISerializableObjectLayer, ISerializableObjectLayerProvider, ISerializableObjectLayerEx, ICommandChannel {
        private MiddleTierSecurityObjectsCache securityObjectsCache;
        /// <summary>
        /// Built once by GetEmptyObjectLayerResult and returned to every later caller.
        /// </summary>
        private SerializableObjectLayerResult<XPObjectStubCollection> emptyObjectLayerResult;
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public static bool OptimizeObjectLayer { get; set; }
        public IMiddleTierSerializableObjectLayer SecuredObjectLayer { get; private set; }
        static MiddleTierSerializableObjectLayerClient() {
            MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer = true;
        }
        public MiddleTierSerializableObjectLayerClient(IMiddleTierSerializableObjectLayer securedObjectLayer) : this(securedObjectLayer, new MiddleTierSecurityObjectsCache()) { }
        /// <summary>
        /// The cache may be shared; ObjectSpaceFactory passes the same cache to a unit of work and
        /// to its instant-feedback sessions.
        /// </summary>
        public MiddleTierSerializableObjectLayerClient(IMiddleTierSerializableObjectLayer securedObjectLayer, MiddleTierSecurityObjectsCache securityObjectsCache) {
            Guard.ArgumentNotNull(securedObjectLayer, "securedObjectLayer");
            Guard.ArgumentNotNull(securityObjectsCache, "securityObjectsCache");
            this.SecuredObjectLayer = securedObjectLayer;
            this.securityObjectsCache = securityObjectsCache;
        }
        public bool CanLoadCollectionObjects {
            // With the switch on, this reports true without a round trip to the server.
            get { return MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer || SecuredObjectLayer.CanLoadCollectionObjects(); }
        }
        public CommitObjectStubsResult[] CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption) {
            // Sends a snapshot of every cached security object, not only those for the saved
            // objects.
            var securityObjectsData = securityObjectsCache.GetObjects();
            var serializableCommitObjectStubsResult = SecuredObjectLayer.CommitObjects(dictionary, objectsForDelete, objectsForSave, lockingOption, securityObjectsData);
            UpdateSecurityObjectsCacheOnCommit(serializableCommitObjectStubsResult, objectsForSave);
            return serializableCommitObjectStubsResult.CommitObjectStubsResult;
        }
        /// <summary>
        /// Keeps only returned permissions whose StringKey matches the string form of a saved
        /// stub's key, and re-keys each with the key at the same index of the commit results. For
        /// example, with saved stubs keyed 5 and 7 and a permission keyed 7, index 1 is used; if
        /// CommitObjectStubsResult[1].Key is 42 the permission is cached under 42, and if that key
        /// is null it stays under 7. Permissions with no matching saved stub are not cached.
        /// </summary>
        private void UpdateSecurityObjectsCacheOnCommit(SerializableSecurityObjectResult serializableCommitObjectStubsResult, XPObjectStubCollection objectsForSave) {
            foreach(var securityObject in serializableCommitObjectStubsResult.ObjectPermissions) {
                if(securityObject != null) {
                    XPObjectStub objectStub = objectsForSave.Items.FirstOrDefault(p => p.Key?.ToString() == securityObject.StringKey);
                    if(objectStub != null) {
                        var index = objectsForSave.IndexOf(objectStub);
                        object key = serializableCommitObjectStubsResult.CommitObjectStubsResult?[index]?.Key;
                        // The key is changed before Add because the cache indexes each entry by
                        // its key at the time it is added.
                        securityObject.StringKey = key == null ? securityObject.StringKey : key.ToString();
                        securityObjectsCache.Add(securityObject);
                    }
                }
            }
        }
        public void CreateObjectType(string assemblyName, string typeName) {
            SecuredObjectLayer.CreateObjectType(assemblyName, typeName);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            var result = SecuredObjectLayer.GetObjectsByKey(dictionary, queries);
            // Entries already cached for the same type and key are replaced by the newer data.
            securityObjectsCache.AddRange(result.ObjectPermissions);
            return result.SerializableObjectLayerResults;
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            var result = SecuredObjectLayer.LoadCollectionObjects(dictionary, refPropertyName, ownerObject);
            securityObjectsCache.AddRange(result.ObjectPermissions);
            return result.SerializableObjectLayerResult;
        }
        public SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            var result = SecuredObjectLayer.LoadObjects(dictionary, queries);
            securityObjectsCache.AddRange(result.ObjectPermissions);
            return result.SerializableObjectLayerResults;
        }
        public PurgeResult Purge() {
            return SecuredObjectLayer.Purge();
        }
        public object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
            return SecuredObjectLayer.SelectData(dictionary, query, properties, groupProperties, groupCriteria);
        }
        public ISerializableObjectLayer ObjectLayer {
            // This client exposes no inner serializable layer; reading the property always throws.
            get { throw new NotSupportedException(); }
        }
        private SerializableObjectLayerResult<XPObjectStubCollection> GetEmptyObjectLayerResult() {
            if(emptyObjectLayerResult == null) {
                emptyObjectLayerResult = new SerializableObjectLayerResult<XPObjectStubCollection>(new XPDictionaryStub(), new XPObjectStubCollection(0));
            }
            return emptyObjectLayerResult;
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() {
            // With the switch on, an empty result is returned without asking the server.
            if(!MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer) {
                return SecuredObjectLayer.GetParentObjectsToDelete();
            }
            return GetEmptyObjectLayerResult();
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() {
            if(!MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer) {
                return SecuredObjectLayer.GetParentObjectsToSave();
            }
            return GetEmptyObjectLayerResult();
        }
        public string[] GetParentTouchedClassInfos() {
            return SecuredObjectLayer.GetParentTouchedClassInfos();
        }
        public bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) {
            // With the switch on, this is false at once; the server is asked only when the switch
            // is off.
            return !MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer && SecuredObjectLayer.IsParentObjectToDelete(dictionary, theObject);
        }
        public bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) {
            return !MiddleTierSerializableObjectLayerClient.OptimizeObjectLayer && SecuredObjectLayer.IsParentObjectToSave(dictionary, theObject);
        }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
            return SecuredObjectLayer.LoadDelayedProperties(dictionary, objects, property);
        }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
            return SecuredObjectLayer.LoadDelayedProperties(dictionary, theObject, props);
        }
        public object Do(string command, object args) {
            return SecuredObjectLayer.Do(command, args);
        }

        /// <summary>
        /// Takes type and key from an ObjectRecord or from an XPO object's class info; if the
        /// target is both, the class info values win because they are read second. Returns null
        /// when either string is null or empty, or when nothing is cached under the pair.
        /// </summary>
        public ISecurityObject GetSecurityObjectData(object targetObject) {
            MiddleTierSecurityObject securityObject = null;
            string stringType = null;
            string stringKey = null;
            var objectRecord = targetObject as ObjectRecord;
            if(objectRecord != null) {
                stringType = objectRecord.ObjectType.FullName;
                stringKey = objectRecord.ObjectKeyValue.ToString();
            }
            var classInfoProvider = targetObject as IXPClassInfoProvider;
            if(classInfoProvider != null) {
                stringType = classInfoProvider.ClassInfo?.ClassType.FullName;
                // The key is the key property's value in string form, matching how saved stub keys
                // are compared in UpdateSecurityObjectsCacheOnCommit.
                stringKey = classInfoProvider.ClassInfo.KeyProperty?.GetValue(targetObject)?.ToString();
            }
            if(!string.IsNullOrEmpty(stringType) && !string.IsNullOrEmpty(stringKey)) {
                securityObject = securityObjectsCache.Find(stringType, stringKey);
            }
            return securityObject;
        }
    }
}
