// Stand-in for the ORM's collections: association collections that keep both ends in step, and criteria-based collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public abstract class XPBaseCollection : IList, IBindingList, ISessionProvider {
        readonly Session session;
        readonly object owner;
        readonly XPMemberInfo ownerMember;
        XPClassInfo objectClassInfo;
        CriteriaOperator criteria;
        List<object> items;
        // An association collection's items as loaded (or as last committed to a parent session).
        List<object> loadedItems;

        protected XPBaseCollection(Session session, XPClassInfo objectClassInfo, CriteriaOperator criteria) {
            this.session = session ?? Session.DefaultSession;
            this.objectClassInfo = objectClassInfo;
            this.criteria = criteria;
            LoadingEnabled = true;
        }
        protected XPBaseCollection(Session session, object owner, XPMemberInfo ownerMember)
            : this(session, ownerMember.CollectionElementType, null) {
            this.owner = owner;
            this.ownerMember = ownerMember;
        }

        public Session Session { get { return session; } }
        public XPClassInfo ObjectClassInfo { get { return objectClassInfo; } }
        public XPDictionary Dictionary { get { return session.Dictionary; } }
        public object Owner { get { return owner; } }
        public XPMemberInfo OwnerMember { get { return ownerMember; } }
        public bool IsLoaded { get { return items != null; } }
        public bool LoadingEnabled { get; set; }
        public bool SelectDeleted { get; set; }
        public bool DeleteObjectOnRemove { get; set; }
        public int TopReturnedObjects { get; set; }
        /// <summary>
        /// Sorting only reaches the query that loads a criteria collection, so setting it neither
        /// reorders items already loaded nor sorts an association collection, whereas XPO applies
        /// the sort order to both.
        /// </summary>
        public SortingCollection Sorting { get; set; }
        public CriteriaOperator Criteria {
            get { return criteria; }
            set {
                criteria = value;
                // On an association collection the criteria filter what is shown; elsewhere they select what is loaded.
                if(owner == null) Reset();
            }
        }
        public CriteriaOperator Filter { get; set; }
        public event ListChangedEventHandler ListChanged;

        // All the items, also those that the criteria of an association collection do not show.
        internal List<object> Items {
            get {
                if(items == null) Load();
                return items;
            }
        }
        public void Load() {
            if(!LoadingEnabled && owner == null) { items = new List<object>(); return; }
            if(owner != null) loadedItems = (items = session.LoadAssociation(owner, ownerMember)).ToList();
            else if(objectClassInfo != null) {
                items = session.GetObjectsInTransaction(objectClassInfo, criteria, Sorting, TopReturnedObjects).Cast<object>().ToList();
            }
            else items = new List<object>();
        }
        public void Reload() { Reset(); Load(); OnListChanged(ListChangedType.Reset, -1); }
        internal void Reset() { items = null; }
        IEnumerable<object> Visible {
            get {
                IEnumerable<object> result = Items;
                if(owner != null && !ReferenceEquals(criteria, null)) result = result.Where(new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(criteria).Fit);
                if(!ReferenceEquals(Filter, null)) result = result.Where(new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(Filter).Fit);
                return result;
            }
        }

        // Adds without touching the other end of the association.
        internal void AddInternal(object theObject) {
            if(items == null || theObject == null || items.Contains(theObject, ReferenceComparer.Instance)) return;
            items.Add(theObject);
            OnListChanged(ListChangedType.ItemAdded, items.Count - 1);
        }
        internal void RemoveInternal(object theObject) {
            if(items == null) return;
            int index = items.FindIndex(o => ReferenceEquals(o, theObject));
            if(index < 0) return;
            items.RemoveAt(index);
            OnListChanged(ListChangedType.ItemDeleted, index);
        }
        // The items added and removed since the collection was loaded or its changes were last accepted.
        internal void GetChanges(out List<object> added, out List<object> removed) {
            List<object> current = Items, loaded = loadedItems ?? new List<object>();
            added = current.Where(o => !loaded.Contains(o, ReferenceComparer.Instance)).ToList();
            removed = loaded.Where(o => !current.Contains(o, ReferenceComparer.Instance)).ToList();
        }
        internal void AcceptChanges() { loadedItems = Items.ToList(); }
        internal void SetContentInternal(IEnumerable<object> content) {
            items = content.Distinct(ReferenceComparer.Instance).ToList();
            OnListChanged(ListChangedType.Reset, -1);
        }
        protected void OnListChanged(ListChangedType type, int index) {
            if(ListChanged != null) ListChanged(this, new ListChangedEventArgs(type, index));
        }

        public virtual int BaseAdd(object newObject) {
            if(newObject == null) throw new ArgumentNullException("newObject");
            int existing = Items.FindIndex(o => ReferenceEquals(o, newObject));
            if(existing >= 0) return existing;
            Items.Add(newObject);
            OnListChanged(ListChangedType.ItemAdded, Items.Count - 1);
            if(owner != null) {
                XPMemberInfo other = ownerMember.GetAssociatedMember();
                if(other != null && other.IsCollection) {
                    var otherCollection = other.GetValue(newObject) as XPBaseCollection;
                    if(otherCollection != null) {
                        if(!otherCollection.IsLoaded) otherCollection.Load();
                        otherCollection.AddInternal(owner);
                    }
                    session.OnObjectChanged(owner, ownerMember.Name, null, null);
                    session.OnObjectChanged(newObject, other.Name, null, null);
                }
                else if(other != null && !ReferenceEquals(other.GetValue(newObject), owner)) {
                    other.SetValue(newObject, owner);
                }
            }
            return Items.FindIndex(o => ReferenceEquals(o, newObject));
        }
        public virtual bool BaseRemove(object theObject) {
            int index = Items.FindIndex(o => ReferenceEquals(o, theObject));
            if(index < 0) return false;
            Items.RemoveAt(index);
            OnListChanged(ListChangedType.ItemDeleted, index);
            if(owner != null) {
                XPMemberInfo other = ownerMember.GetAssociatedMember();
                if(other != null && other.IsCollection) {
                    var otherCollection = other.GetValue(theObject) as XPBaseCollection;
                    if(otherCollection != null) {
                        if(!otherCollection.IsLoaded) otherCollection.Load();
                        otherCollection.RemoveInternal(owner);
                    }
                    session.OnObjectChanged(owner, ownerMember.Name, null, null);
                    session.OnObjectChanged(theObject, other.Name, null, null);
                }
                else if(other != null && ReferenceEquals(other.GetValue(theObject), owner)) {
                    other.SetValue(theObject, null);
                }
            }
            if(DeleteObjectOnRemove) session.Delete(theObject);
            return true;
        }
        public void AddRange(ICollection objects) {
            foreach(object item in objects) BaseAdd(item);
        }

        public int Count { get { return Visible.Count(); } }
        public object this[int index] {
            get { return Visible.ElementAt(index); }
            set { throw new NotSupportedException(); }
        }
        public bool Contains(object value) { return Items.Contains(value, ReferenceComparer.Instance); }
        public int IndexOf(object value) { return Visible.ToList().FindIndex(o => ReferenceEquals(o, value)); }
        public IEnumerator GetEnumerator() { return Visible.ToList().GetEnumerator(); }
        internal List<object> Snapshot() { return Visible.ToList(); }
        int IList.Add(object value) { return BaseAdd(value); }
        void IList.Remove(object value) { BaseRemove(value); }
        void IList.Clear() { foreach(object item in Items.ToList()) BaseRemove(item); }
        void IList.Insert(int index, object value) { BaseAdd(value); }
        void IList.RemoveAt(int index) { BaseRemove(this[index]); }
        bool IList.IsReadOnly { get { return false; } }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { Visible.ToArray().CopyTo(array, index); }
        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }

        object IBindingList.AddNew() {
            object result = objectClassInfo.CreateNewObject(session);
            BaseAdd(result);
            return result;
        }
        bool IBindingList.AllowNew { get { return objectClassInfo != null && !objectClassInfo.IsAbstract; } }
        bool IBindingList.AllowEdit { get { return true; } }
        bool IBindingList.AllowRemove { get { return true; } }
        bool IBindingList.SupportsChangeNotification { get { return true; } }
        bool IBindingList.SupportsSearching { get { return false; } }
        bool IBindingList.SupportsSorting { get { return false; } }
        bool IBindingList.IsSorted { get { return false; } }
        PropertyDescriptor IBindingList.SortProperty { get { return null; } }
        ListSortDirection IBindingList.SortDirection { get { return ListSortDirection.Ascending; } }
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        int IBindingList.Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveSort() { }
    }

    public class XPCollection : XPBaseCollection {
        public XPCollection() : this(Session.DefaultSession, (Type)null) { }
        public XPCollection(Type objType) : this(Session.DefaultSession, objType) { }
        public XPCollection(Session session, Type objType) : this(session, objType, null) { }
        public XPCollection(Session session, Type objType, CriteriaOperator theCriteria, params SortProperty[] sortProperties)
            : this(session, objType == null ? null : (session ?? Session.DefaultSession).GetClassInfo(objType), theCriteria, sortProperties) { }
        public XPCollection(Session session, XPClassInfo objInfo, CriteriaOperator theCriteria, params SortProperty[] sortProperties)
            : base(session, objInfo, theCriteria) {
            if(sortProperties != null && sortProperties.Length > 0) Sorting = new SortingCollection(sortProperties);
        }
        public XPCollection(Session session, XPClassInfo objInfo) : this(session, objInfo, null) { }
        public XPCollection(Session session, object theOwner, XPMemberInfo refProperty) : base(session, theOwner, refProperty) { }
        public XPCollection(Session session, IEnumerable originalCollection, CriteriaOperator copyFilter)
            : base(session, (XPClassInfo)null, null) {
            var evaluator = new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(copyFilter);
            SetContentInternal(originalCollection.Cast<object>().Where(evaluator.Fit));
        }
        public int Add(object newObject) { return BaseAdd(newObject); }
        public bool Remove(object theObject) { return BaseRemove(theObject); }
    }

    public class XPCollection<T> : XPCollection, IList<T>, ICollection<T>, IEnumerable<T> {
        public XPCollection() : this(Session.DefaultSession) { }
        public XPCollection(Session session) : base(session, typeof(T)) { }
        public XPCollection(Session session, CriteriaOperator theCriteria, params SortProperty[] sortProperties) : base(session, typeof(T), theCriteria, sortProperties) { }
        public XPCollection(Session session, bool loadingEnabled) : base(session, typeof(T)) { LoadingEnabled = loadingEnabled; }
        public XPCollection(Session session, object theOwner, XPMemberInfo refProperty) : base(session, theOwner, refProperty) { }
        public XPCollection(Session session, IEnumerable<T> originalCollection) : base(session, originalCollection, null) { }
        public XPCollection(Session session, IEnumerable<T> originalCollection, CriteriaOperator copyFilter) : base(session, originalCollection, copyFilter) { }
        public new T this[int index] {
            get { return (T)base[index]; }
            set { throw new NotSupportedException(); }
        }
        public void Add(T newObject) { BaseAdd(newObject); }
        public bool Remove(T theObject) { return BaseRemove(theObject); }
        public bool Contains(T theObject) { return base.Contains(theObject); }
        public int IndexOf(T theObject) { return base.IndexOf(theObject); }
        public void AddRange(IEnumerable<T> objects) { foreach(T item in objects) BaseAdd(item); }
        public void CopyTo(T[] array, int arrayIndex) { Snapshot().Cast<T>().ToList().CopyTo(array, arrayIndex); }
        public new IEnumerator<T> GetEnumerator() { return Snapshot().Cast<T>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return base.GetEnumerator(); }
        void IList<T>.Insert(int index, T item) { BaseAdd(item); }
        void IList<T>.RemoveAt(int index) { BaseRemove(this[index]); }
        void ICollection<T>.Clear() { foreach(object item in Snapshot()) BaseRemove(item); }
        bool ICollection<T>.IsReadOnly { get { return false; } }
    }
}
