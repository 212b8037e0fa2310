// Stand-in for the ORM's session, unit of work and nested unit of work (identity map, change tracking, commit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public enum PersistentCriteriaEvaluationBehavior { BeforeTransaction, InTransaction }
    public enum ObjectChangeReason { PropertyChanged, Reset, BeginEdit, EndEdit, CancelEdit, Delete, Reload, Save }

    public delegate void ObjectManipulationEventHandler(object sender, ObjectManipulationEventArgs e);
    public class ObjectManipulationEventArgs : EventArgs {
        public ObjectManipulationEventArgs(Session session, object theObject) { Session = session; Object = theObject; }
        public Session Session { get; private set; }
        public object Object { get; private set; }
    }
    public delegate void ObjectChangeEventHandler(object sender, ObjectChangeEventArgs e);
    public class ObjectChangeEventArgs : ObjectManipulationEventArgs {
        public ObjectChangeEventArgs(Session session, object theObject, ObjectChangeReason reason, string propertyName, object oldValue, object newValue)
            : base(session, theObject) {
            Reason = reason; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue;
        }
        public ObjectChangeEventArgs(Session session, object theObject, ObjectChangeReason reason) : this(session, theObject, reason, null, null, null) { }
        public ObjectChangeReason Reason { get; private set; }
        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
    public delegate void SessionManipulationEventHandler(object sender, SessionManipulationEventArgs e);
    public class SessionManipulationEventArgs : EventArgs {
        public SessionManipulationEventArgs(Session session) { Session = session; }
        public Session Session { get; private set; }
    }
    public delegate void ObjectsManipulationEventHandler(object sender, ObjectsManipulationEventArgs e);
    public class ObjectsManipulationEventArgs : EventArgs {
        public ObjectsManipulationEventArgs(Session session, ICollection objects) { Session = session; Objects = objects; }
        public Session Session { get; private set; }
        public ICollection Objects { get; private set; }
    }

    public interface IXPDictionaryProvider {
        XPDictionary Dictionary { get; }
    }
    public interface IXPClassInfoProvider : IXPDictionaryProvider {
        XPClassInfo ClassInfo { get; }
    }
    public interface IXPSimpleObject : ISessionProvider, IXPClassInfoProvider { }
    public interface IXPObject : IXPSimpleObject {
        void OnLoading();
        void OnLoaded();
        void OnSaving();
        void OnSaved();
        void OnDeleting();
        void OnDeleted();
    }

    public class Session : Component, ISessionProvider, IXPDictionaryProvider {
        static Session defaultSession;
        readonly IDataLayer dataLayer;
        readonly XPDictionary dictionary;
        readonly IDisposable[] disposeOnDisconnect;
        readonly Session parent;
        readonly IObjectLayer objectLayer;
        // Root session: loaded objects by (full type name, key) and the stored values they were loaded with.
        readonly Dictionary<string, Dictionary<object, object>> identityMap = new Dictionary<string, Dictionary<object, object>>();
        readonly Dictionary<object, IDictionary<string, object>> loadedValues = new Dictionary<object, IDictionary<string, object>>(ReferenceComparer.Instance);
        // Nested session: parent object <-> this session's copy.
        readonly Dictionary<object, object> parentToNested = new Dictionary<object, object>(ReferenceComparer.Instance);
        readonly Dictionary<object, object> nestedToParent = new Dictionary<object, object>(ReferenceComparer.Instance);
        readonly ObjectSet newObjects = new ObjectSet();
        readonly ObjectSet objectsToSave = new ObjectSet();
        readonly ObjectSet objectsToDelete = new ObjectSet();
        readonly ObjectSet deletedObjects = new ObjectSet();
        int loadingCount;
        bool saving;
        bool explicitTransaction;

        public Session() : this(XpoDefault.GetDefaultDataLayer()) { }
        public Session(XPDictionary dictionary) : this(new SimpleDataLayer(dictionary, new InMemoryDataStore())) { }
        public Session(IDataLayer layer, params IDisposable[] disposeOnDisconnect) {
            dataLayer = layer ?? XpoDefault.GetDefaultDataLayer();
            dictionary = dataLayer.Dictionary ?? XpoDefault.Dictionary;
            objectLayer = new SimpleObjectLayer(dataLayer);
            this.disposeOnDisconnect = disposeOnDisconnect;
        }
        protected Session(Session parent, params IDisposable[] disposeOnDisconnect)
            : this(new SessionObjectLayer(parent), disposeOnDisconnect) { }
        // Over a data layer (SimpleObjectLayer) or over a parent session (SessionObjectLayer, with its security rules).
        public Session(IObjectLayer layer, params IDisposable[] disposeOnDisconnect) {
            // Only SessionObjectLayer, SimpleObjectLayer and SerializableObjectLayerClient are
            // accepted; any other object layer throws NotSupportedException in this stub, whereas
            // XPO builds a session over any IObjectLayer implementation.
            objectLayer = layer;
            var sessionLayer = layer as SessionObjectLayer;
            var simpleLayer = layer as SimpleObjectLayer;
            var stubLayer = layer as SerializableObjectLayerClient;
            if(sessionLayer != null) {
                parent = sessionLayer.ParentSession;
                dataLayer = parent.DataLayer;
                dictionary = parent.Dictionary;
            }
            else if(simpleLayer != null || stubLayer != null) {
                dataLayer = simpleLayer != null ? simpleLayer.DataLayer : stubLayer.DataLayer;
                dictionary = dataLayer.Dictionary ?? XpoDefault.Dictionary;
            }
            else throw new NotSupportedException("A session over " + (layer == null ? "no object layer" : layer.GetType().FullName) + " is not supported.");
            this.disposeOnDisconnect = disposeOnDisconnect;
        }

        public static Session DefaultSession {
            get { return XpoDefault.Session ?? (defaultSession ?? (defaultSession = new Session())); }
        }
        Session ISessionProvider.Session { get { return this; } }
        public IDataLayer DataLayer { get { return dataLayer; } }
        public IObjectLayer ObjectLayer { get { return objectLayer; } }
        SessionObjectLayer ParentLayer { get { return objectLayer as SessionObjectLayer; } }
        public XPDictionary Dictionary { get { return dictionary; } }
        public IDataStore DataStore { get { return dataLayer.ConnectionProvider; } }
        public AutoCreateOption AutoCreateOption { get { return dataLayer.AutoCreateOption; } }
        /// <summary>
        /// In this stub the connection string is only stored and never opens or replaces a data
        /// layer, unlike XPO, where setting it is how a session gets connected to a database.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// This stub always reports a connected session, even before anything has been read or
        /// written, while XPO reports whether the session actually has a live connection to its
        /// data store.
        /// </summary>
        public bool IsConnected { get { return true; } }
        public bool IsObjectsLoading { get { return loadingCount > 0; } }
        public bool IsObjectsSaving { get { return saving; } }
        public bool IsUnitOfWork { get { return this is UnitOfWork; } }
        public virtual bool InTransaction { get { return explicitTransaction; } }
        public bool TrackPropertiesModifications { get; set; }
        /// <summary>
        /// Here this is a plain flag that nothing reads, while XPO types this property with its
        /// OptimisticLockingReadBehavior enum and uses it to decide how to treat objects changed by
        /// others when they are read again.
        /// </summary>
        public bool OptimisticLockingReadBehavior { get; set; }
        /// <summary>
        /// This stub keeps the chosen option, but its commit never compares stored values or
        /// version fields, so no concurrent change is ever detected. In XPO,
        /// LockingOption.Optimistic makes a commit fail when another session has changed the same
        /// record.
        /// </summary>
        public LockingOption LockingOption { get; set; }
        protected internal Session ParentSession { get { return parent; } }
        InMemoryDataStore Store {
            get {
                var store = dataLayer.ConnectionProvider as InMemoryDataStore;
                // Every read, reload and commit of a root session goes through this property, so
                // in this stub a data layer over anything but InMemoryDataStore throws
                // NotSupportedException on first use. XPO works with any IDataStore, such as a
                // database connection provider.
                if(store == null) throw new NotSupportedException("Only the in-memory data store is supported.");
                return store;
            }
        }

        public event ObjectManipulationEventHandler ObjectSaving;
        public event ObjectManipulationEventHandler ObjectSaved;
        public event ObjectManipulationEventHandler ObjectDeleting;
        public event ObjectManipulationEventHandler ObjectDeleted;
        public event ObjectManipulationEventHandler ObjectLoading;
        public event ObjectManipulationEventHandler ObjectLoaded;
        public event ObjectChangeEventHandler ObjectChanged;
        public event ObjectsManipulationEventHandler ObjectsSaved;
        public event SessionManipulationEventHandler BeforeCommitTransaction;
        public event SessionManipulationEventHandler AfterCommitTransaction;
        public event SessionManipulationEventHandler BeforeRollbackTransaction;
        public event SessionManipulationEventHandler AfterRollbackTransaction;
        public event SessionManipulationEventHandler BeforeBeginTransaction;
        public event SessionManipulationEventHandler AfterBeginTransaction;

        // ---- metadata ----
        public XPClassInfo GetClassInfo(Type classType) { return dictionary.GetClassInfo(classType); }
        public XPClassInfo GetClassInfo(object theObject) { return dictionary.GetClassInfo(theObject); }
        public XPClassInfo GetClassInfo<T>() { return dictionary.GetClassInfo(typeof(T)); }
        public XPClassInfo GetClassInfo(string assemblyName, string className) { return dictionary.GetClassInfo(assemblyName, className); }
        public object GetKeyValue(object theObject) {
            if(theObject == null) return null;
            XPMemberInfo key = GetClassInfo(theObject).KeyProperty;
            return key == null ? null : key.GetValue(theObject);
        }
        public object GetObjectByKey(XPClassInfo classInfo, object id) { return GetObjectByKey(classInfo, id, false); }
        public object GetObjectByKey(Type classType, object id) { return GetObjectByKey(GetClassInfo(classType), id, false); }
        public object GetObjectByKey(Type classType, object id, bool alwaysGetFromDb) { return GetObjectByKey(GetClassInfo(classType), id, alwaysGetFromDb); }
        public T GetObjectByKey<T>(object id) { return (T)GetObjectByKey(GetClassInfo(typeof(T)), id, false); }
        public T GetObjectByKey<T>(object id, bool alwaysGetFromDb) { return (T)GetObjectByKey(GetClassInfo(typeof(T)), id, alwaysGetFromDb); }
        /// <summary>
        /// In this stub this reads the object from the store when it is not loaded yet, like
        /// GetObjectByKey, whereas XPO looks only among the objects the session already holds and
        /// gives null for one it has not loaded.
        /// </summary>
        public object GetLoadedObjectByKey(XPClassInfo classInfo, object id) { return GetObjectByKey(classInfo, id, false); }
        public T GetLoadedObjectByKey<T>(object id) { return GetObjectByKey<T>(id); }
        public virtual object GetObjectByKey(XPClassInfo classInfo, object id, bool alwaysGetFromDb) {
            if(id == null) return null;
            XPMemberInfo keyMember = classInfo.KeyProperty;
            if(keyMember == null) throw new InvalidOperationException("The class " + classInfo.FullName + " has no key.");
            object key;
            try { key = ValueConversion.FromStoreValue(keyMember.MemberType, id); }
            catch(FormatException) { return null; }
            foreach(object candidate in newObjects) {
                if(classInfo.ClassType.IsInstanceOfType(candidate) && Equals(GetKeyValue(candidate), key)) return candidate;
            }
            if(parent != null) {
                object parentObject = parent.GetObjectByKey(classInfo, key, alwaysGetFromDb);
                if(parentObject != null && !ParentLayer.IsVisible(GetClassInfo(parentObject), parentObject)) return null;
                object nested = GetNestedObject(parentObject);
                return nested == null || deletedObjects.Contains(nested) ? null : nested;
            }
            foreach(string typeName in Store.GetTypeNames()) {
                Type type = TypeResolver.FindType(typeName);
                if(type == null || !classInfo.ClassType.IsAssignableFrom(type)) continue;
                object loaded = FindInIdentityMap(typeName, key);
                if(loaded != null && !alwaysGetFromDb) return deletedObjects.Contains(loaded) ? null : loaded;
                DataStoreRecord record = Store.FindRecord(typeName, ToStoreKey(key));
                if(record != null) {
                    object result = Load(record, type);
                    return deletedObjects.Contains(result) ? null : result;
                }
            }
            return null;
        }

        // ---- queries ----
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria) {
            return GetObjects(classInfo, criteria, null, 0, false, false);
        }
        public ICollection GetObjects(Type classType, CriteriaOperator criteria) {
            return GetObjects(GetClassInfo(classType), criteria);
        }
        /// <summary>
        /// The selectDeleted and force arguments are ignored in this stub: objects marked deleted
        /// are always left out, and the result is always built from the in-memory store. In XPO,
        /// selectDeleted brings back objects that are only marked deleted, and force makes the
        /// session read the data store again.
        /// </summary>
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted, bool force) {
            return Sort(QueryObjects(classInfo, criteria, false), sorting, topSelectedRecords);
        }
        public ICollection GetObjectsInTransaction(XPClassInfo classInfo, CriteriaOperator criteria, bool selectDeleted) {
            return QueryObjects(classInfo, criteria, true);
        }
        public ICollection GetObjectsInTransaction(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords) {
            return Sort(QueryObjects(classInfo, criteria, true), sorting, topSelectedRecords);
        }
        public ICollection<T> GetObjects<T>(CriteriaOperator criteria) {
            return QueryObjects(GetClassInfo(typeof(T)), criteria, false).Cast<T>().ToList();
        }
        public IQueryable<T> Query<T>() {
            return QueryObjects(GetClassInfo(typeof(T)), null, true).Cast<T>().AsQueryable();
        }
        public object FindObject(XPClassInfo classInfo, CriteriaOperator criteria) { return FindObject(PersistentCriteriaEvaluationBehavior.BeforeTransaction, classInfo, criteria, false); }
        public object FindObject(XPClassInfo classInfo, CriteriaOperator criteria, bool selectDeleted) { return FindObject(PersistentCriteriaEvaluationBehavior.BeforeTransaction, classInfo, criteria, selectDeleted); }
        public object FindObject(Type classType, CriteriaOperator criteria) { return FindObject(GetClassInfo(classType), criteria); }
        public object FindObject(Type classType, CriteriaOperator criteria, bool selectDeleted) { return FindObject(GetClassInfo(classType), criteria, selectDeleted); }
        public object FindObject(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, Type classType, CriteriaOperator criteria) {
            return FindObject(criteriaEvaluationBehavior, GetClassInfo(classType), criteria, false);
        }
        /// <summary>
        /// The selectDeleted argument is ignored here too, so an object marked deleted in this
        /// session is never found, unlike XPO, where selectDeleted = true can return it.
        /// </summary>
        public object FindObject(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, XPClassInfo classInfo, CriteriaOperator criteria, bool selectDeleted) {
            return QueryObjects(classInfo, criteria, criteriaEvaluationBehavior == PersistentCriteriaEvaluationBehavior.InTransaction).FirstOrDefault();
        }
        public T FindObject<T>(CriteriaOperator criteria) { return (T)FindObject(GetClassInfo(typeof(T)), criteria); }
        public T FindObject<T>(CriteriaOperator criteria, bool selectDeleted) { return (T)FindObject(GetClassInfo(typeof(T)), criteria, selectDeleted); }
        public T FindObject<T>(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, CriteriaOperator criteria) {
            return (T)FindObject(criteriaEvaluationBehavior, GetClassInfo(typeof(T)), criteria, false);
        }
        public object Evaluate(XPClassInfo classInfo, CriteriaOperator expression, CriteriaOperator criteria) {
            var objects = QueryObjects(classInfo, criteria, false);
            var aggregate = expression as AggregateOperand;
            if(!ReferenceEquals(aggregate, null) && aggregate.IsTopLevel) return new ExpressionEvaluator(expression).Evaluate(objects);
            return objects.Count == 0 ? null : new ExpressionEvaluator(expression).Evaluate(objects[0]);
        }
        public object Evaluate(Type classType, CriteriaOperator expression, CriteriaOperator criteria) {
            return Evaluate(GetClassInfo(classType), expression, criteria);
        }
        public object Evaluate<T>(CriteriaOperator expression, CriteriaOperator criteria) {
            return Evaluate(GetClassInfo(typeof(T)), expression, criteria);
        }
        static ICollection Sort(List<object> objects, SortingCollection sorting, int top) {
            IEnumerable<object> result = objects;
            if(sorting != null && sorting.Count > 0) {
                IOrderedEnumerable<object> ordered = null;
                foreach(SortProperty sort in sorting) {
                    var evaluator = new ExpressionEvaluator(sort.Property);
                    Func<object, object> key = o => evaluator.Evaluate(o);
                    IComparer<object> comparer = Comparer<object>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : ExpressionEvaluator.CompareValues(a, b));
                    bool descending = sort.Direction == SortingDirection.Descending;
                    ordered = ordered == null ? (descending ? result.OrderByDescending(key, comparer) : result.OrderBy(key, comparer))
                        : (descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
                }
                result = ordered;
            }
            if(top > 0) result = result.Take(top);
            return result.ToList();
        }
        // The stored objects of the class and its subclasses (with this session's copies and changes), filtered by the criteria;
        // "in transaction" adds the objects created in this session.
        internal List<object> QueryObjects(XPClassInfo classInfo, CriteriaOperator criteria, bool inTransaction) {
            var candidates = new List<object>();
            if(parent != null) {
                var visible = parent.QueryObjects(classInfo, null, true).Where(o => ParentLayer.IsVisible(GetClassInfo(o), o)).ToList();
                ParentLayer.RaiseObjectsLoaded(visible);
                foreach(object parentObject in visible) candidates.Add(GetNestedObject(parentObject));
            }
            else {
                Type classType = classInfo.ClassType;
                List<DataStoreRecord> records = Store.GetRecords(typeName => {
                    Type type = TypeResolver.FindType(typeName);
                    return type != null && classType.IsAssignableFrom(type);
                });
                foreach(DataStoreRecord record in records) candidates.Add(Load(record, TypeResolver.FindType(record.TypeName)));
            }
            var seen = new HashSet<object>(ReferenceComparer.Instance);
            var result = new List<object>();
            var evaluator = ReferenceEquals(criteria, null) ? null : new ExpressionEvaluator(criteria);
            IEnumerable<object> all = candidates;
            if(inTransaction) all = all.Concat(newObjects.Where(o => classInfo.ClassType.IsInstanceOfType(o)).ToList());
            foreach(object item in all) {
                if(item == null || deletedObjects.Contains(item) || !seen.Add(item)) continue;
                if(evaluator == null || evaluator.Fit(item)) result.Add(item);
            }
            return result;
        }

        // ---- loading ----
        static object ToStoreKey(object key) { return ValueConversion.ToStoreValue(key); }
        object FindInIdentityMap(string typeName, object key) {
            Dictionary<object, object> map;
            object result;
            return key != null && identityMap.TryGetValue(typeName, out map) && map.TryGetValue(key, out result) ? result : null;
        }
        void RegisterInIdentityMap(object theObject, object key) {
            if(key == null) return;
            string typeName = theObject.GetType().FullName;
            Dictionary<object, object> map;
            if(!identityMap.TryGetValue(typeName, out map)) {
                map = new Dictionary<object, object>();
                identityMap[typeName] = map;
            }
            map[key] = theObject;
        }
        object Load(DataStoreRecord record, Type type) {
            XPClassInfo classInfo = GetClassInfo(type);
            object key = ValueConversion.FromStoreValue(classInfo.KeyProperty.MemberType, record.Key);
            object existing = FindInIdentityMap(record.TypeName, key);
            if(existing != null) return existing;
            object theObject = CreateLoadingObject(classInfo);
            RegisterInIdentityMap(theObject, key);
            loadedValues[theObject] = record.Values;
            ApplyValues(theObject, classInfo, record.Values);
            return theObject;
        }
        object CreateLoadingObject(XPClassInfo classInfo) {
            loadingCount++;
            try { return classInfo.CreateNewObject(this); }
            finally { loadingCount--; }
        }
        void ApplyValues(object theObject, XPClassInfo classInfo, IDictionary<string, object> values) {
            var persistent = theObject as PersistentBase;
            if(persistent != null) { persistent.isLoading = true; persistent.ResetCollections(); }
            loadingCount++;
            try {
                RaiseObjectEvent(ObjectLoading, theObject);
                if(persistent != null) persistent.CallOnLoading();
                foreach(XPMemberInfo member in classInfo.PersistentProperties) {
                    object value;
                    if(!values.TryGetValue(member.Name, out value)) continue;
                    if(member.ReferenceType != null) value = value == null ? null : GetObjectByKey(member.ReferenceType, value);
                    else value = ValueConversion.FromStoreValue(member.MemberType, value);
                    if(value == null && member.MemberType.IsValueType && Nullable.GetUnderlyingType(member.MemberType) == null) continue;
                    member.SetValue(theObject, value);
                }
            }
            finally {
                loadingCount--;
                if(persistent != null) persistent.isLoading = false;
            }
            if(persistent != null) persistent.CallOnLoaded();
            RaiseObjectEvent(ObjectLoaded, theObject);
        }

        // ---- nested sessions: copies of the parent's objects ----
        public object GetNestedObject(object parentObject) {
            if(parentObject == null || parent == null) return parentObject;
            object nested;
            if(parentToNested.TryGetValue(parentObject, out nested)) return nested;
            XPClassInfo classInfo = GetClassInfo(parentObject);
            nested = CreateLoadingObject(classInfo);
            parentToNested[parentObject] = nested;
            nestedToParent[nested] = parentObject;
            CopyFromParent(nested, parentObject, classInfo);
            return nested;
        }
        public T GetNestedObject<T>(T parentObject) { return (T)GetNestedObject((object)parentObject); }
        public object GetParentObject(object nestedObject) {
            object result;
            return nestedObject != null && nestedToParent.TryGetValue(nestedObject, out result) ? result : null;
        }
        public T GetParentObject<T>(T nestedObject) { return (T)GetParentObject((object)nestedObject); }
        void CopyFromParent(object nested, object parentObject, XPClassInfo classInfo) {
            var persistent = nested as PersistentBase;
            if(persistent != null) { persistent.isLoading = true; persistent.ResetCollections(); }
            loadingCount++;
            try {
                if(persistent != null) persistent.CallOnLoading();
                foreach(XPMemberInfo member in classInfo.PersistentProperties) {
                    object value = ParentLayer.GetMemberValue(classInfo, member, parentObject);
                    if(member.ReferenceType != null) value = GetNestedObject(value);
                    if(value == null && member.MemberType.IsValueType && Nullable.GetUnderlyingType(member.MemberType) == null) continue;
                    member.SetValue(nested, value);
                }
            }
            finally {
                loadingCount--;
                if(persistent != null) persistent.isLoading = false;
            }
            if(persistent != null) persistent.CallOnLoaded();
        }

        // ---- association collections ----
        internal List<object> LoadAssociation(object owner, XPMemberInfo collectionMember) {
            XPMemberInfo other = collectionMember.GetAssociatedMember();
            XPClassInfo elementClass = collectionMember.CollectionElementType;
            if(other == null || elementClass == null) return new List<object>();
            if(parent != null && ParentLayer.RuleProvider != null) {
                var items = ((IObjectLayer)objectLayer).LoadCollectionObjects(this, collectionMember, owner).Select(GetNestedObject).ToList();
                if(!other.IsCollection) items.AddRange(newObjects.Where(o => elementClass.ClassType.IsInstanceOfType(o) && ReferenceEquals(other.GetValue(o), owner)));
                return items.Where(o => o != null && !deletedObjects.Contains(o)).Distinct(ReferenceComparer.Instance).ToList();
            }
            if(!other.IsCollection) {
                return QueryObjects(elementClass, null, true).Where(e => ReferenceEquals(other.GetValue(e), owner)).ToList();
            }
            if(parent != null) {
                object parentOwner = GetParentObject(owner);
                var parentCollection = parentOwner == null ? null : collectionMember.GetValue(parentOwner) as IEnumerable;
                if(parentCollection == null) return new List<object>();
                return parentCollection.Cast<object>().Select(GetNestedObject).Where(o => !deletedObjects.Contains(o)).ToList();
            }
            IDictionary<string, object> values;
            object raw;
            var result = new List<object>();
            if(loadedValues.TryGetValue(owner, out values) && values.TryGetValue(collectionMember.Name, out raw) && raw is IEnumerable) {
                foreach(object key in (IEnumerable)raw) {
                    object item = GetObjectByKey(elementClass, key);
                    if(item != null && !result.Contains(item)) result.Add(item);
                }
            }
            return result;
        }
        // Keeps the collection on the other end of a one-to-many association in step with a changed reference.
        internal void FixReferenceAssociation(object theObject, XPMemberInfo referenceMember, object oldOwner, object newOwner) {
            XPMemberInfo collectionMember = referenceMember.GetAssociatedMember();
            if(collectionMember == null || !collectionMember.IsCollection) return;
            var oldPersistent = oldOwner as PersistentBase;
            if(oldPersistent != null) {
                XPBaseCollection collection = oldPersistent.GetExistingCollection(collectionMember.Name);
                if(collection != null) collection.RemoveInternal(theObject);
            }
            var newPersistent = newOwner as PersistentBase;
            if(newPersistent != null) {
                XPBaseCollection collection = newPersistent.GetExistingCollection(collectionMember.Name);
                if(collection != null) collection.AddInternal(theObject);
            }
        }

        // ---- change tracking ----
        // Objects of classes marked [NonPersistent] are never saved.
        internal void RegisterNewObject(object theObject) {
            if(!GetClassInfo(theObject).IsPersistent) return;
            newObjects.Add(theObject);
            objectsToSave.Add(theObject);
        }
        internal void OnObjectChanged(object theObject, string propertyName, object oldValue, object newValue) {
            if(IsObjectsLoading || deletedObjects.Contains(theObject)) return;
            if((IsUnitOfWork || InTransaction || newObjects.Contains(theObject)) && GetClassInfo(theObject).IsPersistent) objectsToSave.Add(theObject);
            if(ObjectChanged != null) ObjectChanged(this, new ObjectChangeEventArgs(this, theObject, ObjectChangeReason.PropertyChanged, propertyName, oldValue, newValue));
        }
        internal void MarkModified(object theObject) {
            if(!deletedObjects.Contains(theObject) && GetClassInfo(theObject).IsPersistent) objectsToSave.Add(theObject);
        }
        public bool IsNewObject(object theObject) {
            if(theObject == null) return false;
            if(newObjects.Contains(theObject)) return true;
            object parentObject = GetParentObject(theObject);
            return parentObject != null && parent.IsNewObject(parentObject);
        }
        public bool IsObjectToSave(object theObject) { return objectsToSave.Contains(theObject) && !deletedObjects.Contains(theObject); }
        /// <summary>
        /// The includeParent argument is ignored in this overload and the other includeParent
        /// overloads below, so only this session's own lists are checked. In XPO, includeParent =
        /// true also looks at the changes pending in the parent session of a nested unit of work.
        /// </summary>
        public bool IsObjectToSave(object theObject, bool includeParent) { return IsObjectToSave(theObject); }
        public bool IsObjectToDelete(object theObject) { return deletedObjects.Contains(theObject); }
        public bool IsObjectToDelete(object theObject, bool includeParent) { return IsObjectToDelete(theObject); }
        public bool IsObjectMarkedDeleted(object theObject) { return deletedObjects.Contains(theObject); }
        public bool IsObjectsToSaveContainsObject(object theObject) { return IsObjectToSave(theObject); }
        public ICollection GetObjectsToSave() { return objectsToSave.Where(o => !deletedObjects.Contains(o)).ToList(); }
        public ICollection GetObjectsToSave(bool includeParent) { return GetObjectsToSave(); }
        public ICollection GetObjectsToDelete() { return objectsToDelete.ToList(); }
        public ICollection GetObjectsToDelete(bool includeParent) { return GetObjectsToDelete(); }
        public bool IsModified { get { return objectsToSave.Count > 0 || objectsToDelete.Count > 0; } }
        public bool HasChanges() { return IsModified; }

        public void Save(object theObject) {
            if(theObject == null || deletedObjects.Contains(theObject) || !GetClassInfo(theObject).IsPersistent) return;
            objectsToSave.Add(theObject);
            if(!IsUnitOfWork && !InTransaction) CommitCore();
        }
        public void Save(ICollection objects) {
            foreach(object item in objects) if(GetClassInfo(item).IsPersistent && !deletedObjects.Contains(item)) objectsToSave.Add(item);
            if(!IsUnitOfWork && !InTransaction) CommitCore();
        }
        public void Delete(ICollection objects) {
            foreach(object item in objects.Cast<object>().ToList()) Delete(item);
        }
        public void Delete(object theObject) {
            if(theObject == null || deletedObjects.Contains(theObject)) return;
            var persistent = theObject as PersistentBase;
            RaiseObjectEvent(ObjectDeleting, theObject);
            if(persistent != null) persistent.CallOnDeleting();
            deletedObjects.Add(theObject);
            objectsToSave.Remove(theObject);
            if(newObjects.Contains(theObject)) newObjects.Remove(theObject);
            else if(GetClassInfo(theObject).IsPersistent && GetKeyValue(theObject) != null) objectsToDelete.Add(theObject);
            if(persistent != null) persistent.isDeleted = true;
            RemoveFromAssociations(theObject);
            RaiseObjectEvent(ObjectDeleted, theObject);
            if(persistent != null) persistent.CallOnDeleted();
            if(!IsUnitOfWork && !InTransaction) CommitCore();
        }
        void RemoveFromAssociations(object theObject) {
            XPClassInfo classInfo = GetClassInfo(theObject);
            foreach(XPMemberInfo member in classInfo.Members.Where(m => m.IsAssociation).ToList()) {
                XPMemberInfo other = member.GetAssociatedMember();
                if(other == null) continue;
                if(member.IsCollection) {
                    var collection = member.GetValue(theObject) as XPBaseCollection;
                    if(collection == null) continue;
                    foreach(object item in collection.Cast<object>().ToList()) {
                        if(other.IsCollection) {
                            var otherCollection = other.GetValue(item) as XPBaseCollection;
                            if(otherCollection != null) otherCollection.RemoveInternal(theObject);
                            collection.RemoveInternal(item);
                            MarkModified(item);
                        }
                        else if(member.IsAggregated) Delete(item);
                        else if(!deletedObjects.Contains(item)) other.SetValue(item, null);
                    }
                }
                else if(member.ReferenceType != null) {
                    var owner = member.GetValue(theObject) as PersistentBase;
                    XPBaseCollection collection = owner == null ? null : owner.GetExistingCollection(other.Name);
                    if(collection != null) collection.RemoveInternal(theObject);
                }
            }
        }

        // ---- transactions ----
        public void BeginTransaction() {
            RaiseSessionEvent(BeforeBeginTransaction);
            explicitTransaction = true;
            RaiseSessionEvent(AfterBeginTransaction);
        }
        public void ExplicitBeginTransaction() { BeginTransaction(); }
        public virtual void CommitTransaction() {
            CommitCore();
            explicitTransaction = false;
        }
        public void ExplicitCommitTransaction() { CommitTransaction(); }
        public virtual void RollbackTransaction() {
            RaiseSessionEvent(BeforeRollbackTransaction);
            foreach(object theObject in newObjects.ToList()) {
                var persistent = theObject as PersistentBase;
                if(persistent != null) persistent.isDeleted = true;
            }
            var toRestore = objectsToSave.Concat(deletedObjects).Where(o => !newObjects.Contains(o)).Distinct(ReferenceComparer.Instance).ToList();
            newObjects.Clear();
            objectsToSave.Clear();
            objectsToDelete.Clear();
            deletedObjects.Clear();
            foreach(object theObject in toRestore) Reload(theObject);
            explicitTransaction = false;
            RaiseSessionEvent(AfterRollbackTransaction);
        }
        public void ExplicitRollbackTransaction() { RollbackTransaction(); }
        public void DropChanges() { RollbackTransaction(); }
        public bool IsObjectModified(object theObject) { return IsObjectToSave(theObject) || IsObjectToDelete(theObject); }

        // Puts the stored (or, nested, the parent's) values back into the object; a parent object without pending changes is read again first.
        public void Reload(object theObject) {
            if(theObject == null) return;
            var persistent = theObject as PersistentBase;
            if(persistent != null) persistent.isDeleted = false;
            XPClassInfo classInfo = GetClassInfo(theObject);
            if(parent != null) {
                object parentObject = GetParentObject(theObject);
                if(parentObject != null && !parent.IsObjectModified(parentObject)) parent.Reload(parentObject);
                if(parentObject != null) CopyFromParent(theObject, parentObject, classInfo);
                return;
            }
            object key = GetKeyValue(theObject);
            DataStoreRecord record = Store.FindRecord(theObject.GetType().FullName, ToStoreKey(key));
            if(record != null) {
                loadedValues[theObject] = record.Values;
                ApplyValues(theObject, classInfo, record.Values);
            }
        }
        /// <summary>
        /// The forceAggregatesReload flag is ignored in this stub, so aggregated objects are not
        /// reloaded along with the owner, unlike XPO, where true also reloads them.
        /// </summary>
        public void Reload(object theObject, bool forceAggregatesReload) { Reload(theObject); }
        public void DropIdentityMap() {
            identityMap.Clear();
            loadedValues.Clear();
            parentToNested.Clear();
            nestedToParent.Clear();
        }

        // OnSaving for every object to save (and the ones added meanwhile), then the write, then OnSaved.
        internal void CommitCore() {
            if(saving) throw new InvalidOperationException("The session is already committing its changes.");
            RaiseSessionEvent(BeforeCommitTransaction);
            var processed = new List<object>();
            var processedSet = new HashSet<object>(ReferenceComparer.Instance);
            saving = true;
            try {
                while(true) {
                    var pending = objectsToSave.Where(o => !processedSet.Contains(o) && !deletedObjects.Contains(o)).ToList();
                    if(pending.Count == 0) break;
                    foreach(object theObject in pending) {
                        processedSet.Add(theObject);
                        processed.Add(theObject);
                        RaiseObjectEvent(ObjectSaving, theObject);
                        var persistent = theObject as PersistentBase;
                        if(persistent != null) persistent.CallOnSaving();
                    }
                }
                processed.RemoveAll(o => deletedObjects.Contains(o));
                if(parent != null) CommitToParent(processed);
                else CommitToStore(processed);
                if(parent != null && ParentLayer.ThroughCommitMode) parent.CommitCore();
                newObjects.Clear();
                objectsToSave.Clear();
                objectsToDelete.Clear();
                deletedObjects.Clear();
                foreach(object theObject in processed) {
                    var persistent = theObject as PersistentBase;
                    if(persistent != null) persistent.CallOnSaved();
                    RaiseObjectEvent(ObjectSaved, theObject);
                }
            }
            finally {
                saving = false;
            }
            if(ObjectsSaved != null) ObjectsSaved(this, new ObjectsManipulationEventArgs(this, processed));
            RaiseSessionEvent(AfterCommitTransaction);
        }
        void CommitToStore(List<object> saved) {
            InMemoryDataStore store = Store;
            var nextKeys = new Dictionary<Type, long>();
            foreach(object theObject in saved.Where(o => newObjects.Contains(o))) {
                XPMemberInfo keyMember = GetClassInfo(theObject).KeyProperty;
                if(keyMember == null) throw new InvalidOperationException("The class " + theObject.GetType().FullName + " has no key.");
                object key = keyMember.GetValue(theObject);
                Type keyType = keyMember.MemberType;
                if(keyType == typeof(Guid) && (key == null || (Guid)key == Guid.Empty)) keyMember.SetValue(theObject, XpoDefault.NewGuid());
                else if(keyMember.IsAutoGenerate && (keyType == typeof(int) || keyType == typeof(long)) && Convert.ToInt64(key) <= 0) {
                    Type root = keyMember.DeclaringType;
                    long next;
                    if(!nextKeys.TryGetValue(root, out next)) {
                        object max = store.GetMaxKey(typeName => { Type type = TypeResolver.FindType(typeName); return type != null && root.IsAssignableFrom(type); });
                        next = max == null ? 1 : Convert.ToInt64(max) + 1;
                    }
                    nextKeys[root] = next + 1;
                    keyMember.SetValue(theObject, keyType == typeof(int) ? (object)(int)next : next);
                }
            }
            var records = new List<DataStoreRecord>();
            foreach(object theObject in saved) {
                XPClassInfo classInfo = GetClassInfo(theObject);
                IDictionary<string, object> previous;
                loadedValues.TryGetValue(theObject, out previous);
                var values = new Dictionary<string, object>();
                foreach(XPMemberInfo member in classInfo.PersistentProperties) {
                    object value = member.GetValue(theObject);
                    values[member.Name] = member.ReferenceType != null ? ToStoreKey(GetKeyValue(value)) : ValueConversion.ToStoreValue(value);
                }
                foreach(XPMemberInfo member in classInfo.CollectionProperties.Where(m => m.IsManyToMany)) {
                    var persistent = theObject as PersistentBase;
                    XPBaseCollection collection = persistent == null ? null : persistent.GetExistingCollection(member.Name);
                    object raw;
                    if(collection != null) values[member.Name] = collection.Items.Select(o => ToStoreKey(GetKeyValue(o))).ToList();
                    else if(previous != null && previous.TryGetValue(member.Name, out raw)) values[member.Name] = raw;
                }
                records.Add(new DataStoreRecord(theObject.GetType().FullName, ToStoreKey(GetKeyValue(theObject)), values));
            }
            var deleted = objectsToDelete.Select(o => new KeyValuePair<string, object>(o.GetType().FullName, ToStoreKey(GetKeyValue(o)))).ToList();
            store.Commit(records, deleted);
            for(int i = 0; i < saved.Count; i++) {
                RegisterInIdentityMap(saved[i], GetKeyValue(saved[i]));
                loadedValues[saved[i]] = records[i].Values;
            }
            foreach(object theObject in objectsToDelete) {
                Dictionary<object, object> map;
                object key = GetKeyValue(theObject);
                if(key != null && identityMap.TryGetValue(theObject.GetType().FullName, out map)) map.Remove(key);
                loadedValues.Remove(theObject);
            }
        }
        // Writes the changes into the parent's objects, then lets the parent layer's rules check them there (the members that
        // the rules say not to save, masked values for instance, are left; of a many-to-many collection only the items that
        // this session added or removed change, so the items that the rules hide stay); a refused commit puts the parent back as it was.
        void CommitToParent(List<object> saved) {
            var created = new List<object>();
            foreach(object theObject in saved) {
                if(nestedToParent.ContainsKey(theObject)) continue;
                object parentObject = parent.CreateLoadingObject(GetClassInfo(theObject));
                parent.RegisterNewObject(parentObject);
                nestedToParent[theObject] = parentObject;
                parentToNested[parentObject] = theObject;
                created.Add(theObject);
            }
            var committedCollections = new List<XPBaseCollection>();
            try {
                var checks = new List<Tuple<XPClassInfo, object, List<XPMemberInfo>>>();
                foreach(object theObject in saved) {
                    object parentObject = nestedToParent[theObject];
                    XPClassInfo classInfo = GetClassInfo(theObject);
                    var persistent = parentObject as PersistentBase;
                    var changedReferences = new List<Tuple<XPMemberInfo, object, object>>();
                    bool isNew = parent.IsNewObject(parentObject);
                    var changedMembers = classInfo.PersistentProperties.Where(m => {
                        object value = m.GetValue(theObject);
                        if(m.ReferenceType != null) value = ToParent(value);
                        return !Equals(value, m.GetValue(parentObject)) && (isNew || !ParentLayer.IsDoNotSaveMember(classInfo, parentObject, m, value, ParentLayer.GetMemberValue(classInfo, m, parentObject)));
                    }).ToList();
                    if(persistent != null) persistent.isLoading = true;
                    try {
                        foreach(XPMemberInfo member in changedMembers) {
                            object value = member.GetValue(theObject);
                            if(member.ReferenceType != null) {
                                value = ToParent(value);
                                object old = member.GetValue(parentObject);
                                if(!ReferenceEquals(old, value)) changedReferences.Add(Tuple.Create(member, old, value));
                            }
                            member.SetValue(parentObject, value);
                        }
                    }
                    finally {
                        if(persistent != null) persistent.isLoading = false;
                    }
                    foreach(var change in changedReferences) parent.FixReferenceAssociation(parentObject, change.Item1, change.Item2, change.Item3);
                    var nestedPersistent = theObject as PersistentBase;
                    foreach(XPMemberInfo member in classInfo.CollectionProperties.Where(m => m.IsManyToMany)) {
                        XPBaseCollection collection = nestedPersistent == null ? null : nestedPersistent.GetExistingCollection(member.Name);
                        var parentCollection = collection == null || !collection.IsLoaded ? null : member.GetValue(parentObject) as XPBaseCollection;
                        if(parentCollection == null) continue;
                        List<object> added, removed;
                        collection.GetChanges(out added, out removed);
                        committedCollections.Add(collection);
                        if(!parentCollection.IsLoaded) parentCollection.Load();
                        foreach(object item in removed) parentCollection.RemoveInternal(ToParent(item));
                        foreach(object item in added.Select(ToParent).Where(o => o != null)) parentCollection.AddInternal(item);
                    }
                    parent.MarkModified(parentObject);
                    checks.Add(Tuple.Create(classInfo, parentObject, changedMembers));
                }
                foreach(var check in checks) ParentLayer.ValidateSave(check.Item1, check.Item2, check.Item3);
                foreach(object theObject in objectsToDelete) {
                    object parentObject = GetParentObject(theObject);
                    if(parentObject == null) continue;
                    ParentLayer.ValidateDelete(GetClassInfo(parentObject), parentObject);
                    parent.Delete(parentObject);
                }
                foreach(XPBaseCollection collection in committedCollections) collection.AcceptChanges();
            }
            catch {
                foreach(object theObject in created) {
                    parentToNested.Remove(nestedToParent[theObject]);
                    nestedToParent.Remove(theObject);
                }
                parent.RollbackTransaction();
                throw;
            }
        }
        object ToParent(object nested) {
            if(nested == null) return null;
            object result;
            return nestedToParent.TryGetValue(nested, out result) ? result : null;
        }

        public NestedUnitOfWork BeginNestedUnitOfWork() { return new NestedUnitOfWork(this); }

        void RaiseObjectEvent(ObjectManipulationEventHandler handler, object theObject) {
            if(handler != null) handler(this, new ObjectManipulationEventArgs(this, theObject));
        }
        void RaiseSessionEvent(SessionManipulationEventHandler handler) {
            if(handler != null) handler(this, new SessionManipulationEventArgs(this));
        }

        // ---- schema and prefetch: nothing to do for the in-memory store ----
        public void UpdateSchema() { }
        /// <summary>
        /// These overloads, like the parameterless UpdateSchema, do nothing in this stub, since the
        /// in-memory store needs no tables. In XPO, UpdateSchema creates or alters the database
        /// tables and columns for the persistent classes.
        /// </summary>
        public void UpdateSchema(params Type[] types) { }
        public void UpdateSchema(params XPClassInfo[] types) { }
        public void UpdateSchema(System.Reflection.Assembly[] assemblies) { }
        /// <summary>
        /// This parameterless overload does nothing in this stub, while XPO creates the object type
        /// records for all persistent classes in the dictionary. Only the overload that takes class
        /// infos writes records here.
        /// </summary>
        public void CreateObjectTypeRecords() { }
        public void CreateObjectTypeRecords(params XPClassInfo[] classInfos) { XPObjectType.CreateRecords(this, classInfos); }
        /// <summary>
        /// Both PreFetch overloads do nothing in this stub, since references and collections load
        /// when they are read. In XPO, PreFetch loads the named references and collections of the
        /// given objects in batches ahead of use.
        /// </summary>
        public void PreFetch(XPClassInfo classInfo, IEnumerable objects, params string[] propertyNames) { }
        public void PreFetch(IEnumerable objects, params string[] propertyNames) { }
        /// <summary>
        /// This does nothing in this stub, whereas XPO opens the connection to the data store here.
        /// </summary>
        public void Connect() { }
        /// <summary>
        /// This stub neither closes anything nor disposes the disposeOnDisconnect objects; they are
        /// disposed only in Dispose. In XPO, Disconnect closes the connection, and the objects
        /// passed as disposeOnDisconnect are disposed once it is closed.
        /// </summary>
        public void Disconnect() { }

        protected override void Dispose(bool disposing) {
            if(disposing && disposeOnDisconnect != null) {
                foreach(IDisposable item in disposeOnDisconnect) if(item != null) item.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class UnitOfWork : Session {
        public UnitOfWork() : base() { }
        public UnitOfWork(XPDictionary dictionary) : base(dictionary) { }
        public UnitOfWork(IDataLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
        public UnitOfWork(IObjectLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
        protected UnitOfWork(Session parent, params IDisposable[] disposeOnDisconnect) : base(parent, disposeOnDisconnect) { }
        public override bool InTransaction { get { return true; } }
        public virtual void CommitChanges() { CommitCore(); }
        public override void CommitTransaction() { CommitCore(); }
        public void ReloadChangedObjects() {
            foreach(object theObject in GetObjectsToSave().Cast<object>().Concat(GetObjectsToDelete().Cast<object>()).ToList()) Reload(theObject);
        }
    }

    public class NestedUnitOfWork : UnitOfWork {
        public NestedUnitOfWork(Session parent) : base(parent) { }
        public Session Parent { get { return ParentSession; } }
    }

    public class SortProperty {
        public SortProperty() { }
        public SortProperty(string propertyName, SortingDirection sortingDirection) : this(new OperandProperty(propertyName), sortingDirection) { }
        public SortProperty(CriteriaOperator property, SortingDirection sortingDirection) { Property = property; Direction = sortingDirection; }
        public CriteriaOperator Property { get; set; }
        public string PropertyName {
            get { var property = Property as OperandProperty; return ReferenceEquals(property, null) ? CriteriaOperator.ToString(Property) : property.PropertyName; }
            set { Property = new OperandProperty(value); }
        }
        public SortingDirection Direction { get; set; }
    }
    public class SortingCollection : List<SortProperty> {
        public SortingCollection() { }
        public SortingCollection(params SortProperty[] sortProperties) : base(sortProperties) { }
        public SortingCollection(IEnumerable<SortProperty> sortProperties) : base(sortProperties) { }
    }
    public enum LockingOption { None, Optimistic }
}

namespace DevExpress.Xpo.Helpers {
    public interface ISessionProvider {
        Session Session { get; }
    }
}
