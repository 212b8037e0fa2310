// Stand-in for the ORM's serializable object layer (middle-tier object stubs): declarations only.
using System;
using System.Collections.Generic;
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

    // Serves a parent session's objects as stubs; this stand-in does not implement the stub protocol.
    public class SerializableObjectLayer : ISerializableObjectLayer, ISerializableObjectLayerEx, ICommandChannel {
        public SerializableObjectLayer(Session parentSession) : this(parentSession, false) { }
        public SerializableObjectLayer(Session parentSession, bool throughCommitMode) {
            ParentSession = parentSession;
            ThroughCommitMode = throughCommitMode;
        }
        public Session ParentSession { get; private set; }
        public bool ThroughCommitMode { get; private set; }
        static NotSupportedException NotSupported() { return new NotSupportedException("Object stubs are not supported by this data layer."); }
        public virtual bool CanLoadCollectionObjects { get { return false; } }
        public virtual CommitObjectStubsResult[] CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption) { throw NotSupported(); }
        public virtual void CreateObjectType(string assemblyName, string typeName) { }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) { throw NotSupported(); }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) { throw NotSupported(); }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) { throw NotSupported(); }
        public virtual PurgeResult Purge() { return new PurgeResult(); }
        public virtual object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) { throw NotSupported(); }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() { return new SerializableObjectLayerResult<XPObjectStubCollection>(null, new XPObjectStubCollection()); }
        public virtual SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() { return new SerializableObjectLayerResult<XPObjectStubCollection>(null, new XPObjectStubCollection()); }
        public virtual string[] GetParentTouchedClassInfos() { return new string[0]; }
        public virtual bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) { return false; }
        public virtual bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) { return false; }
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) { throw NotSupported(); }
        public virtual SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) { throw NotSupported(); }
        object ICommandChannel.Do(string command, object args) { throw NotSupported(); }
    }

    // The client end of the stub protocol: a session cannot be made over it in this stand-in.
    public class SerializableObjectLayerClient : IObjectLayer {
        public SerializableObjectLayerClient(ISerializableObjectLayer serializableObjectLayer, XPDictionary dictionary) {
            SerializableObjectLayer = serializableObjectLayer;
            Dictionary = dictionary;
        }
        public ISerializableObjectLayer SerializableObjectLayer { get; private set; }
        public XPDictionary Dictionary { get; private set; }
        public object[] LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject) {
            throw new NotSupportedException("Object stubs are not supported by this data layer.");
        }
    }
}
