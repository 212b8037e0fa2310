// Stand-in for the ORM's serializable object layer: a session's objects passed as stubs (server end) and a session over those stubs (client end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.Helpers {
    public interface ICommandChannel {
        object Do(string command, object args);
    }
    [Serializable]
    public class PurgeResult {
        public int Processed { get; set; }
        public int Purged { get; set; }
        public int NonPurged { get; set; }
    }
}

namespace DevExpress.Xpo {
    [Serializable]
    public class XPDictionaryStub {
        /// <summary>
        /// Only class names travel in this stub, and the layer below never reads them, because it
        /// resolves classes by full name through TypeResolver; in XPO the dictionary stub carries
        /// the class metadata that the two ends share.
        /// </summary>
        public string[] ClassNames { get; set; }
    }
    [Serializable]
    public class XPObjectStub {
        public string ClassName { get; set; }
        public object Key { get; set; }
        public object[] Data { get; set; }
        public bool IsNew { get; set; }
    }
    [Serializable]
    public class XPObjectStubCollection {
        readonly List<XPObjectStub> items;
        public XPObjectStubCollection() { items = new List<XPObjectStub>(); }
        public XPObjectStubCollection(int capacity) { items = new List<XPObjectStub>(capacity); }
        public IList<XPObjectStub> Items { get { return items; } }
        public int Count { get { return items.Count; } }
        public int IndexOf(XPObjectStub stub) { return items.IndexOf(stub); }
        public void Add(XPObjectStub stub) { items.Add(stub); }
    }
    [Serializable]
    public class ObjectStubsQuery {
        public string ClassName { get; set; }
        public CriteriaOperator Criteria { get; set; }
        public int TopSelectedRecords { get; set; }
        public bool SelectDeleted { get; set; }
    }
    [Serializable]
    public class GetObjectStubsByKeyQuery {
        public string ClassName { get; set; }
        public object[] Keys { get; set; }
    }
    [Serializable]
    public class CommitObjectStubsResult {
        public object Key { get; set; }
    }
    [Serializable]
    public class SerializableObjectLayerResult<T> {
        public SerializableObjectLayerResult() { }
        public SerializableObjectLayerResult(XPDictionaryStub dictionary, T result) { Dictionary = dictionary; Result = result; }
        public XPDictionaryStub Dictionary { get; set; }
        public T Result { get; set; }
    }

    public interface ISerializableObjectLayer {
        bool CanLoadCollectionObjects { get; }
        CommitObjectStubsResult[] CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption);
        void CreateObjectType(string assemblyName, string typeName);
        SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries);
        SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject);
        SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries);
        PurgeResult Purge();
        object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria);
    }
    public interface ISerializableObjectLayerEx {
        SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete();
        SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave();
        string[] GetParentTouchedClassInfos();
        bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject);
        bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject);
        SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property);
        SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props);
    }
    public interface ISerializableObjectLayerProvider {
        ISerializableObjectLayer ObjectLayer { get; }
    }

    // Serves a parent session's objects as stubs: loads by class or key, collections, and commits of changed stubs.
    public class SerializableObjectLayer : ISerializableObjectLayer, ISerializableObjectLayerEx, ICommandChannel {
        public SerializableObjectLayer(Session parentSession) : this(parentSession, false) { }
        public SerializableObjectLayer(Session parentSession, bool throughCommitMode) {
            ParentSession = parentSession;
            ThroughCommitMode = throughCommitMode;
        }
        public Session ParentSession { get; private set; }
        public bool ThroughCommitMode { get; private set; }
        /// <summary>
        /// SelectData, both LoadDelayedProperties overloads and ICommandChannel.Do throw this in
        /// the stub; XPO's layer runs each of them against the parent session.
        /// </summary>
        static NotSupportedException NotSupported() { return new NotSupportedException("This object stub operation is not supported by this data layer."); }
        XPClassInfo GetClassInfo(string className) {
            Type type = TypeResolver.FindType(className);
            if(type == null) throw new InvalidOperationException("The class " + className + " is not found.");
            return ParentSession.GetClassInfo(type);
        }
        XPObjectStubCollection ToStubs(IEnumerable objects, string exactClassName) {
            var result = new XPObjectStubCollection();
            foreach(object theObject in objects) {
                if(theObject == null || (exactClassName != null && theObject.GetType().FullName != exactClassName)) continue;
                XPClassInfo classInfo = ParentSession.GetClassInfo(theObject);
                object[] data = StubMembers.Get(classInfo).Select(m => m.IsCollection
                    ? ((IEnumerable)m.GetValue(theObject)).Cast<object>().Select(o => ValueConversion.ToStoreValue(ParentSession.GetKeyValue(o))).ToArray()
                    : ValueConversion.ToStoreValue(m.ReferenceType != null ? ParentSession.GetKeyValue(m.GetValue(theObject)) : m.GetValue(theObject))).ToArray();
                result.Add(new XPObjectStub { ClassName = theObject.GetType().FullName, Key = ValueConversion.ToStoreValue(ParentSession.GetKeyValue(theObject)), Data = data });
            }
            return result;
        }
        object FindObject(XPClassInfo classInfo, object key) {
            return key == null ? null : ParentSession.GetObjectByKey(classInfo, ValueConversion.FromStoreValue(classInfo.KeyProperty.MemberType, key));
        }
        public virtual bool CanLoadCollectionObjects { get { return true; } }
        // Stubs marked new are created with their keys, the others are found by key; then the values are set (references
        // by key, many-to-many collections by key lists), the deleted ones deleted, and in through-commit mode the parent committed.
        public virtual CommitObjectStubsResult[] CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption) {
            // lockingOption is ignored in this stub, so a stub overwrites the parent's values
            // whatever has changed there since it was read; XPO's layer applies the requested
            // locking option.
            var objects = new List<object>();
            foreach(XPObjectStub stub in objectsForSave.Items) {
                XPClassInfo classInfo = GetClassInfo(stub.ClassName);
                object theObject = stub.IsNew ? null : FindObject(classInfo, stub.Key);
                if(theObject == null) {
                    if(!stub.IsNew) throw new InvalidOperationException("The " + stub.ClassName + " object with the key " + stub.Key + " is not found.");
                    theObject = classInfo.CreateNewObject(ParentSession);
                    classInfo.KeyProperty.SetValue(theObject, ValueConversion.FromStoreValue(classInfo.KeyProperty.MemberType, stub.Key));
                }
                objects.Add(theObject);
            }
            for(int i = 0; i < objects.Count; i++) {
                List<XPMemberInfo> members = StubMembers.Get(ParentSession.GetClassInfo(objects[i]));
                for(int j = 0; j < members.Count; j++) {
                    XPMemberInfo member = members[j];
                    object value = objectsForSave.Items[i].Data[j];
                    if(member.IsCollection) {
                        var collection = (IList)member.GetValue(objects[i]);
                        var wanted = ((IEnumerable)value ?? new object[0]).Cast<object>().Select(k => FindObject(member.CollectionElementType, k)).Where(o => o != null).ToList();
                        foreach(object item in collection.Cast<object>().Where(o => !wanted.Contains(o)).ToList()) collection.Remove(item);
                        foreach(object item in wanted.Where(o => !collection.Contains(o))) collection.Add(item);
                    }
                    else if(member.ReferenceType != null) member.SetValue(objects[i], FindObject(member.ReferenceType, value));
                    else if(!member.IsKey && !member.IsReadOnly) member.SetValue(objects[i], ValueConversion.FromStoreValue(member.MemberType, value));
                }
            }
            foreach(XPObjectStub stub in objectsForDelete.Items) {
                object theObject = FindObject(GetClassInfo(stub.ClassName), stub.Key);
                if(theObject != null) ParentSession.Delete(theObject);
            }
            var unitOfWork = ParentSession as UnitOfWork;
            if(ThroughCommitMode && unitOfWork != null) unitOfWork.CommitChanges();
            return objects.Select(o => new CommitObjectStubsResult { Key = ValueConversion.ToStoreValue(ParentSession.GetKeyValue(o)) }).ToArray();
        }
        public virtual void CreateObjectType(string assemblyName, string typeName) { }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            return new SerializableObjectLayerResult<XPObjectStubCollection[]>(dictionary, queries.Select(q => {
                XPClassInfo classInfo = GetClassInfo(q.ClassName);
                return ToStubs(q.Keys.Select(k => FindObject(classInfo, k)), q.ClassName);
            }).ToArray());
        }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            XPClassInfo classInfo = GetClassInfo(ownerObject.ClassName);
            object owner = FindObject(classInfo, ownerObject.Key);
            var collection = owner == null ? new object[0] : (IEnumerable)classInfo.GetMember(refPropertyName).GetValue(owner);
            return new SerializableObjectLayerResult<XPObjectStubCollection>(dictionary, ToStubs(collection, null));
        }
        // The objects of each query's class itself (not of its subclasses) that fit its criteria.
        public virtual SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            // TopSelectedRecords and SelectDeleted are not applied in this stub, so every matching
            // object comes back and deleted objects are never included; XPO's layer passes both to
            // the parent session's query.
            return new SerializableObjectLayerResult<XPObjectStubCollection[]>(dictionary, queries.Select(q => ToStubs(ParentSession.GetObjects(GetClassInfo(q.ClassName), q.Criteria), q.ClassName)).ToArray());
        }
        public virtual PurgeResult Purge() { return new PurgeResult(); }
        public virtual object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) { throw NotSupported(); }
        /// <summary>
        /// These five parent-session queries report nothing pending in this stub and return empty
        /// collections, no class names and false; XPO's layer answers them from the objects the
        /// parent session has queued to save or delete.
        /// </summary>
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() { return new SerializableObjectLayerResult<XPObjectStubCollection>(null, new XPObjectStubCollection()); }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() { return new SerializableObjectLayerResult<XPObjectStubCollection>(null, new XPObjectStubCollection()); }
        public virtual string[] GetParentTouchedClassInfos() { return new string[0]; }
        public virtual bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) { return false; }
        public virtual bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) { return false; }
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) { throw NotSupported(); }
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) { throw NotSupported(); }
        object ICommandChannel.Do(string command, object args) { throw NotSupported(); }
    }

    // The members a stub carries, in this order: the persistent properties (references as keys), then the many-to-many collections (as key lists).
    static class StubMembers {
        public static List<XPMemberInfo> Get(XPClassInfo classInfo) {
            return classInfo.PersistentProperties.Concat(classInfo.CollectionProperties.Where(m => m.IsManyToMany)).ToList();
        }
    }

    // The client end of the stub protocol: a session over this layer reads and writes through a data store whose records come
    // from, and go to, the serializable object layer.
    public class SerializableObjectLayerClient : IObjectLayer {
        public SerializableObjectLayerClient(ISerializableObjectLayer serializableObjectLayer, XPDictionary dictionary) {
            SerializableObjectLayer = serializableObjectLayer;
            Dictionary = dictionary;
            DataLayer = new SimpleDataLayer(dictionary, new StubDataStore(this));
        }
        public ISerializableObjectLayer SerializableObjectLayer { get; private set; }
        public XPDictionary Dictionary { get; private set; }
        public IDataLayer DataLayer { get; private set; }
        public object[] LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject) {
            return session.LoadAssociation(ownerObject, refProperty).ToArray();
        }
    }

    sealed class StubDataStore : InMemoryDataStore {
        readonly SerializableObjectLayerClient client;
        // The records handed out, so that a commit tells the stored objects from the new ones.
        readonly HashSet<Tuple<string, object>> known = new HashSet<Tuple<string, object>>();
        public StubDataStore(SerializableObjectLayerClient client) { this.client = client; }
        ISerializableObjectLayer Layer { get { return client.SerializableObjectLayer; } }
        public override ICollection<string> GetTypeNames() {
            return client.Dictionary.Classes.Where(c => c.IsPersistent && !c.IsAbstract).Select(c => c.FullName).ToList();
        }
        public override List<DataStoreRecord> GetRecords(Func<string, bool> typeNameFilter) {
            ObjectStubsQuery[] queries = GetTypeNames().Where(typeNameFilter).Select(n => new ObjectStubsQuery { ClassName = n }).ToArray();
            if(queries.Length == 0) return new List<DataStoreRecord>();
            return Layer.LoadObjects(new XPDictionaryStub(), queries).Result.SelectMany(c => c.Items).Select(ToRecord).ToList();
        }
        public override DataStoreRecord FindRecord(string typeName, object key) {
            var query = new GetObjectStubsByKeyQuery { ClassName = typeName, Keys = new[] { key } };
            return Layer.GetObjectsByKey(new XPDictionaryStub(), new[] { query }).Result[0].Items.Select(ToRecord).FirstOrDefault();
        }
        public override object GetMaxKey(Func<string, bool> typeNameFilter) {
            return GetRecords(typeNameFilter).Select(r => r.Key).OrderByDescending(k => Convert.ToInt64(k, System.Globalization.CultureInfo.InvariantCulture)).FirstOrDefault();
        }
        public override void Commit(IEnumerable<DataStoreRecord> saved, IEnumerable<KeyValuePair<string, object>> deleted) {
            var objectsForSave = new XPObjectStubCollection();
            foreach(DataStoreRecord record in saved) {
                XPClassInfo classInfo = client.Dictionary.GetClassInfo(TypeResolver.FindType(record.TypeName));
                object[] data = StubMembers.Get(classInfo).Select(m => {
                    object value;
                    record.Values.TryGetValue(m.Name, out value);
                    return value is IEnumerable && !(value is string) && !(value is byte[]) ? ((IEnumerable)value).Cast<object>().ToArray() : value;
                }).ToArray();
                objectsForSave.Add(new XPObjectStub { ClassName = record.TypeName, Key = record.Key, Data = data, IsNew = !known.Contains(Tuple.Create(record.TypeName, record.Key)) });
            }
            var objectsForDelete = new XPObjectStubCollection();
            foreach(var item in deleted) objectsForDelete.Add(new XPObjectStub { ClassName = item.Key, Key = item.Value });
            Layer.CommitObjects(new XPDictionaryStub(), objectsForDelete, objectsForSave, LockingOption.None);
            foreach(XPObjectStub stub in objectsForSave.Items) known.Add(Tuple.Create(stub.ClassName, stub.Key));
        }
        DataStoreRecord ToRecord(XPObjectStub stub) {
            List<XPMemberInfo> members = StubMembers.Get(client.Dictionary.GetClassInfo(TypeResolver.FindType(stub.ClassName)));
            var values = new Dictionary<string, object>();
            for(int i = 0; i < members.Count; i++) values[members[i].Name] = members[i].IsCollection && stub.Data[i] != null ? ((IEnumerable)stub.Data[i]).Cast<object>().ToList() : stub.Data[i];
            known.Add(Tuple.Create(stub.ClassName, stub.Key));
            return new DataStoreRecord(stub.ClassName, stub.Key, values);
        }
    }
}
