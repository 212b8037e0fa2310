// Stand-in for the ORM's persistent object base classes (change tracking through SetPropertyValue, life-cycle hooks).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    [NonPersistent]
    public abstract class PersistentBase : IXPObject, INotifyPropertyChanged {
        readonly Session session;
        XPClassInfo classInfo;
        internal bool isLoading;
        internal bool isDeleted;
        Dictionary<string, XPBaseCollection> collections;
        Dictionary<string, object> propertyValues;

        protected PersistentBase() : this(Session.DefaultSession) { }
        protected PersistentBase(Session session) : this(session, null) { }
        protected PersistentBase(Session session, XPClassInfo classInfo) {
            this.session = session ?? Session.DefaultSession;
            this.classInfo = classInfo;
            if(this.session.IsObjectsLoading) {
                isLoading = true;
            }
            else {
                this.session.RegisterNewObject(this);
                AfterConstruction();
            }
        }

        [Browsable(false)]
        public Session Session { get { return session; } }
        [Browsable(false)]
        public XPClassInfo ClassInfo { get { return classInfo ?? (classInfo = session.Dictionary.GetClassInfo(GetType())); } }
        [Browsable(false)]
        public XPDictionary Dictionary { get { return session.Dictionary; } }
        [Browsable(false)]
        public bool IsLoading { get { return isLoading; } }
        [Browsable(false)]
        public bool IsSaving { get { return session.IsObjectsSaving; } }
        [Browsable(false)]
        public bool IsDeleted { get { return isDeleted; } }
        [Browsable(false)]
        public object This { get { return this; } }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void AfterConstruction() { }
        protected virtual void OnLoading() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnSaving() { }
        protected virtual void OnSaved() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }
        void IXPObject.OnLoading() { OnLoading(); }
        void IXPObject.OnLoaded() { OnLoaded(); }
        void IXPObject.OnSaving() { OnSaving(); }
        void IXPObject.OnSaved() { OnSaved(); }
        void IXPObject.OnDeleting() { OnDeleting(); }
        void IXPObject.OnDeleted() { OnDeleted(); }
        internal void CallOnLoading() { OnLoading(); }
        internal void CallOnLoaded() { OnLoaded(); }
        internal void CallOnSaving() { OnSaving(); }
        internal void CallOnSaved() { OnSaved(); }
        internal void CallOnDeleting() { OnDeleting(); }
        internal void CallOnDeleted() { OnDeleted(); }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue) {
            if(EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }
        protected bool SetPropertyValue<T>(string propertyName, T newValue) {
            object oldValue = GetPropertyValue(propertyName);
            if(Equals(oldValue, newValue)) return false;
            if(propertyValues == null) propertyValues = new Dictionary<string, object>();
            propertyValues[propertyName] = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }
        protected bool SetPropertyValue(string propertyName, object newValue) {
            return SetPropertyValue<object>(propertyName, newValue);
        }
        public object GetPropertyValue(string propertyName) {
            object result;
            return propertyValues != null && propertyValues.TryGetValue(propertyName, out result) ? result : null;
        }
        public T GetPropertyValue<T>(string propertyName) {
            object result = GetPropertyValue(propertyName);
            return result == null ? default(T) : (T)result;
        }
        public object GetMemberValue(string propertyName) {
            return ClassInfo.GetMember(propertyName).GetValue(this);
        }
        public void SetMemberValue(string propertyName, object newValue) {
            ClassInfo.GetMember(propertyName).SetValue(this, newValue);
        }
        /// <summary>
        /// Delayed properties here are stored and read like any other SetPropertyValue value, and
        /// nothing is fetched on first read; in XPO a delayed property's value is loaded from the
        /// data store only when it is first accessed.
        /// </summary>
        protected bool SetDelayedPropertyValue<T>(string propertyName, T newValue) { return SetPropertyValue(propertyName, newValue); }
        protected T GetDelayedPropertyValue<T>(string propertyName) { return GetPropertyValue<T>(propertyName); }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue) {
            if(isLoading || session.IsObjectsLoading) return;
            XPMemberInfo member = ClassInfo.FindMember(propertyName);
            if(member != null && member.IsAssociation && member.ReferenceType != null && !ReferenceEquals(oldValue, newValue)) {
                session.FixReferenceAssociation(this, member, oldValue, newValue);
            }
            session.OnObjectChanged(this, propertyName, oldValue, newValue);
            RaisePropertyChangedEvent(propertyName);
        }
        protected void OnChanged(string propertyName) { OnChanged(propertyName, null, null); }
        protected void OnChanged() { OnChanged(string.Empty, null, null); }
        protected virtual void RaisePropertyChangedEvent(string propertyName) {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public void FireChanged(string propertyName) { OnChanged(propertyName); }

        // The collection behind a collection property; association collections load their elements on first use.
        protected XPCollection<T> GetCollection<T>(string propertyName) where T : class {
            return (XPCollection<T>)GetCollectionCore(propertyName, () => new XPCollection<T>(session, this, ClassInfo.GetMember(propertyName)));
        }
        protected XPCollection GetCollection(string propertyName) {
            return (XPCollection)GetCollectionCore(propertyName, () => {
                XPMemberInfo member = ClassInfo.GetMember(propertyName);
                return new XPCollection(session, this, member);
            });
        }
        protected IList<T> GetList<T>(string propertyName) where T : class { return GetCollection<T>(propertyName); }
        XPBaseCollection GetCollectionCore(string propertyName, Func<XPBaseCollection> create) {
            if(collections == null) collections = new Dictionary<string, XPBaseCollection>();
            XPBaseCollection result;
            if(!collections.TryGetValue(propertyName, out result)) {
                result = create();
                collections[propertyName] = result;
            }
            return result;
        }
        internal XPBaseCollection GetExistingCollection(string propertyName) {
            XPBaseCollection result;
            return collections != null && collections.TryGetValue(propertyName, out result) && result.IsLoaded ? result : null;
        }
        internal void ResetCollections() {
            if(collections == null) return;
            foreach(XPBaseCollection collection in collections.Values) collection.Reset();
        }

        public virtual void Save() { session.Save(this); }
        public virtual void Delete() { session.Delete(this); }
        public void Reload() { session.Reload(this); }
        public object Evaluate(CriteriaOperator expression) { return new ExpressionEvaluator(expression).Evaluate(this); }
        public object Evaluate(string expression) { return Evaluate(CriteriaOperator.Parse(expression)); }
        public bool Fit(CriteriaOperator criteria) { return new ExpressionEvaluator(criteria).Fit(this); }
        // The value of a [PersistentAlias] member: its expression evaluated on this object.
        protected object EvaluateAlias(string memberName) {
            XPMemberInfo member = ClassInfo.GetMember(memberName);
            string expression = member.AliasExpression;
            if(expression == null) throw new InvalidOperationException("The member " + memberName + " has no persistent alias.");
            return Evaluate(expression);
        }
    }

    [NonPersistent]
    public class XPBaseObject : PersistentBase, IEditableObject {
        public XPBaseObject() { }
        public XPBaseObject(Session session) : base(session) { }
        public XPBaseObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        public static bool AutoSaveOnEndEdit { get; set; }
        /// <summary>
        /// BeginEdit, EndEdit and CancelEdit do nothing in this stub, so AutoSaveOnEndEdit has no
        /// effect and a cancelled edit keeps its changes; in XPO, CancelEdit restores the values
        /// from before BeginEdit, and EndEdit saves the object when AutoSaveOnEndEdit is set.
        /// </summary>
        void IEditableObject.BeginEdit() { }
        void IEditableObject.EndEdit() { }
        void IEditableObject.CancelEdit() { }
    }

    [NonPersistent]
    public class XPLiteObject : XPBaseObject {
        public XPLiteObject() { }
        public XPLiteObject(Session session) : base(session) { }
        public XPLiteObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    [NonPersistent]
    public class XPCustomObject : XPBaseObject {
        public XPCustomObject() { }
        public XPCustomObject(Session session) : base(session) { }
        public XPCustomObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    [NonPersistent]
    public class XPObject : XPCustomObject {
        int oid;
        public XPObject() { }
        public XPObject(Session session) : base(session) { }
        public XPObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        [Key(true)]
        public int Oid {
            get { return oid; }
            set { SetPropertyValue(nameof(Oid), ref oid, value); }
        }
    }
}
