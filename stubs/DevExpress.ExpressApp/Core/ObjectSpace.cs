// Stand-in for the framework's object spaces: the IObjectSpace contract, a common base with change tracking, and a non-persistent object space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp {
	public class UserFriendlyException : Exception {
		public UserFriendlyException(string message) : base(message) { }
		public UserFriendlyException(Exception innerException) : base(innerException.Message, innerException) { }
		public UserFriendlyException(string message, Exception innerException) : base(message, innerException) { }
		protected UserFriendlyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	public class ObjectChangedEventArgs : EventArgs {
		public ObjectChangedEventArgs(object obj, string propertyName, object oldValue, object newValue) {
			Object = obj; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue;
		}
		public ObjectChangedEventArgs(object obj, IMemberInfo memberInfo, object oldValue, object newValue)
			: this(obj, memberInfo != null ? memberInfo.Name : null, oldValue, newValue) { MemberInfo = memberInfo; }
		public object Object { get; private set; }
		public string PropertyName { get; private set; }
		public IMemberInfo MemberInfo { get; private set; }
		public object OldValue { get; private set; }
		public object NewValue { get; private set; }
	}

	public class ObjectsManipulatingEventArgs : EventArgs {
		public ObjectsManipulatingEventArgs(IList objects) { Objects = objects; }
		public IList Objects { get; private set; }
	}

	public interface IObjectSpaceLink {
		IObjectSpace ObjectSpace { get; set; }
	}
	public interface IObjectRecord {
		Type ObjectType { get; }
	}

	public interface IObjectSpace : IDisposable {
		ITypesInfo TypesInfo { get; }
		bool IsModified { get; }
		bool IsDisposed { get; }
		IEnumerable ModifiedObjects { get; }
		object Owner { get; set; }
		T CreateObject<T>();
		object CreateObject(Type type);
		T FindObject<T>(CriteriaOperator criteria);
		T FindObject<T>(CriteriaOperator criteria, bool inTransaction);
		object FindObject(Type objectType, CriteriaOperator criteria);
		object FindObject(Type objectType, CriteriaOperator criteria, bool inTransaction);
		IList<T> GetObjects<T>();
		IList<T> GetObjects<T>(CriteriaOperator criteria);
		IList GetObjects(Type type);
		IList GetObjects(Type type, CriteriaOperator criteria);
		int GetObjectsCount(Type objectType, CriteriaOperator criteria);
		T GetObjectByKey<T>(object key);
		object GetObjectByKey(Type type, object key);
		object GetKeyValue(object obj);
		string GetKeyPropertyName(Type type);
		T GetObject<T>(T obj);
		object GetObject(object obj);
		string GetObjectHandle(object obj);
		object GetObjectByHandle(string handle);
		Type GetObjectType(object obj);
		bool CanInstantiate(Type type);
		bool Contains(object obj);
		bool IsNewObject(object obj);
		bool IsDeletedObject(object obj);
		bool IsObjectToSave(object obj);
		bool IsObjectToDelete(object obj);
		void SetModified(object obj);
		void Delete(object obj);
		void Delete(IList objects);
		void CommitChanges();
		void Rollback();
		bool Rollback(bool askConfirmation);
		void Refresh();
		object ReloadObject(object obj);
		CriteriaOperator ParseCriteria(string criteria);
		bool IsObjectFitForCriteria(object obj, CriteriaOperator criteria);
		event EventHandler<ObjectChangedEventArgs> ObjectChanged;
		event EventHandler<CancelEventArgs> Committing;
		event EventHandler Committed;
		event EventHandler<CancelEventArgs> RollingBack;
		event EventHandler<CancelEventArgs> Refreshing;
		event EventHandler Reloaded;
		event EventHandler ModifiedChanged;
		event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleted;
		event EventHandler Disposed;
	}

	public interface IObjectSpaceProvider {
		string ConnectionString { get; set; }
		ITypesInfo TypesInfo { get; }
		IObjectSpace CreateObjectSpace();
		IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema);
		void UpdateSchema();
	}

	// Common part of the object spaces: events, the modified flag and change notification of the objects it hands out.
	public abstract class BaseObjectSpace : IObjectSpace {
		readonly ITypesInfo typesInfo;
		readonly HashSet<object> tracked = new HashSet<object>(ReferenceEqualityComparer.Instance);
		readonly HashSet<object> explicitlyModified = new HashSet<object>(ReferenceEqualityComparer.Instance);
		bool isModified;
		protected BaseObjectSpace(ITypesInfo typesInfo) { this.typesInfo = typesInfo ?? XafTypesInfo.Instance; }
		public ITypesInfo TypesInfo { get { return typesInfo; } }
		public object Owner { get; set; }
		public bool IsDisposed { get; private set; }
		public virtual bool IsModified { get { return isModified; } }
		protected void SetIsModified(bool value) {
			if(isModified == value) return;
			isModified = value;
			if(ModifiedChanged != null) ModifiedChanged(this, EventArgs.Empty);
		}
		protected IEnumerable<object> ExplicitlyModifiedObjects { get { return explicitlyModified; } }
		public abstract IEnumerable ModifiedObjects { get; }

		// Every object handed out is watched, so edits raise ObjectChanged and mark the object space modified.
		protected object Track(object obj) {
			if(obj == null) return null;
			if(obj is IObjectSpaceLink) ((IObjectSpaceLink)obj).ObjectSpace = this;
			INotifyPropertyChanged notifier = obj as INotifyPropertyChanged;
			if(notifier != null && !HasOwnChangeNotification(obj) && tracked.Add(obj)) notifier.PropertyChanged += Object_PropertyChanged;
			return obj;
		}
		protected IList TrackAll(IEnumerable objects) {
			var result = new List<object>();
			foreach(object obj in objects) result.Add(Track(obj));
			return result;
		}
		protected void ForgetTrackedObjects() {
			foreach(INotifyPropertyChanged notifier in tracked.OfType<INotifyPropertyChanged>()) notifier.PropertyChanged -= Object_PropertyChanged;
			tracked.Clear();
			explicitlyModified.Clear();
		}
		protected virtual bool IsLoadingObject(object obj) { return false; }
		// True when the object space learns of the object's changes in another way (the ORM session's ObjectChanged).
		protected virtual bool HasOwnChangeNotification(object obj) { return false; }
		void Object_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(IsDisposed || IsLoadingObject(sender)) return;
			IMemberInfo member = typesInfo.FindTypeInfo(sender.GetType()).FindMember(e.PropertyName);
			object newValue = member != null ? SafeGetValue(member, sender) : null;
			OnObjectChanged(new ObjectChangedEventArgs(sender, e.PropertyName, null, newValue));
		}
		static object SafeGetValue(IMemberInfo member, object obj) {
			try { return member.GetValue(obj); } catch { return null; }
		}
		protected virtual void OnObjectChanged(ObjectChangedEventArgs args) {
			// In this stub every change reported by a tracked object marks the object space
			// modified, whatever its kind. XAF's NonPersistentObjectSpace sets itself modified on
			// such changes only when AutoSetModifiedOnObjectChange is turned on.
			SetIsModified(true);
			if(ObjectChanged != null) ObjectChanged(this, args);
		}
		public virtual void SetModified(object obj) {
			if(obj != null) { explicitlyModified.Add(obj); Track(obj); }
			SetIsModified(true);
			if(obj != null && ObjectChanged != null) ObjectChanged(this, new ObjectChangedEventArgs(obj, (string)null, null, null));
		}

		public T CreateObject<T>() { return (T)CreateObject(typeof(T)); }
		public object CreateObject(Type type) {
			object obj = Track(CreateObjectCore(type));
			SetIsModified(true);
			return obj;
		}
		protected abstract object CreateObjectCore(Type type);
		public T FindObject<T>(CriteriaOperator criteria) { return (T)FindObject(typeof(T), criteria, false); }
		public T FindObject<T>(CriteriaOperator criteria, bool inTransaction) { return (T)FindObject(typeof(T), criteria, inTransaction); }
		public object FindObject(Type objectType, CriteriaOperator criteria) { return FindObject(objectType, criteria, false); }
		public object FindObject(Type objectType, CriteriaOperator criteria, bool inTransaction) {
			return Track(FindObjectCore(objectType, criteria, inTransaction));
		}
		protected abstract object FindObjectCore(Type objectType, CriteriaOperator criteria, bool inTransaction);
		public IList<T> GetObjects<T>() { return GetObjects<T>(null); }
		public IList<T> GetObjects<T>(CriteriaOperator criteria) { return GetObjects(typeof(T), criteria).Cast<T>().ToList(); }
		public IList GetObjects(Type type) { return GetObjects(type, null); }
		public IList GetObjects(Type type, CriteriaOperator criteria) { return TrackAll(GetObjectsCore(type, criteria)); }
		protected abstract IEnumerable GetObjectsCore(Type type, CriteriaOperator criteria);
		public int GetObjectsCount(Type objectType, CriteriaOperator criteria) { return GetObjectsCore(objectType, criteria).Cast<object>().Count(); }
		public T GetObjectByKey<T>(object key) { return (T)GetObjectByKey(typeof(T), key); }
		public object GetObjectByKey(Type type, object key) { return Track(GetObjectByKeyCore(type, key)); }
		protected abstract object GetObjectByKeyCore(Type type, object key);
		public virtual object GetKeyValue(object obj) {
			if(obj == null) return null;
			IMemberInfo key = typesInfo.FindTypeInfo(obj.GetType()).KeyMember;
			return key != null ? key.GetValue(obj) : null;
		}
		public virtual string GetKeyPropertyName(Type type) {
			IMemberInfo key = typesInfo.FindTypeInfo(type).KeyMember;
			return key != null ? key.Name : null;
		}
		public T GetObject<T>(T obj) { return (T)GetObject((object)obj); }
		public abstract object GetObject(object obj);
		public virtual Type GetObjectType(object obj) { return obj == null ? null : obj.GetType(); }
		public virtual bool CanInstantiate(Type type) { return type != null && !type.IsAbstract && !type.IsInterface; }
		public abstract bool Contains(object obj);
		public abstract bool IsNewObject(object obj);
		public abstract bool IsDeletedObject(object obj);
		public virtual bool IsObjectToSave(object obj) { return explicitlyModified.Contains(obj); }
		public virtual bool IsObjectToDelete(object obj) { return IsDeletedObject(obj); }

		// A handle is "<type full name>(<key>)"; the key is converted back to the key member's type.
		public virtual string GetObjectHandle(object obj) {
			if(obj == null) return null;
			return GetObjectType(obj).FullName + "(" + Convert.ToString(GetKeyValue(obj), System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
		public virtual object GetObjectByHandle(string handle) {
			if(string.IsNullOrEmpty(handle)) return null;
			int open = handle.IndexOf('(');
			if(open < 0 || !handle.EndsWith(")")) throw new ArgumentException("Invalid object handle: " + handle);
			Type type = Utils.ReflectionHelper.GetType(handle.Substring(0, open));
			string keyText = handle.Substring(open + 1, handle.Length - open - 2);
			IMemberInfo keyMember = typesInfo.FindTypeInfo(type).KeyMember;
			return GetObjectByKey(type, ConvertKey(keyText, keyMember != null ? keyMember.MemberType : typeof(string)));
		}
		protected static object ConvertKey(object key, Type keyType) {
			if(key == null || keyType == null || keyType.IsInstanceOfType(key)) return key;
			if(keyType == typeof(Guid)) return key is string ? Guid.Parse((string)key) : key;
			return Convert.ChangeType(key, Nullable.GetUnderlyingType(keyType) ?? keyType, System.Globalization.CultureInfo.InvariantCulture);
		}

		public void Delete(object obj) {
			IList list = obj as IList;
			if(list != null && !(obj is string) && !typesInfo.FindTypeInfo(obj.GetType()).IsPersistent) { Delete(list); return; }
			Delete(new object[] { obj });
		}
		public void Delete(IList objects) {
			var items = objects.Cast<object>().Where(o => o != null).ToList();
			foreach(object obj in items) DeleteCore(obj);
			SetIsModified(true);
			if(ObjectDeleted != null) ObjectDeleted(this, new ObjectsManipulatingEventArgs(items));
		}
		protected abstract void DeleteCore(object obj);

		public void CommitChanges() {
			var args = new CancelEventArgs();
			if(Committing != null) Committing(this, args);
			if(args.Cancel) return;
			CommitChangesCore();
			explicitlyModified.Clear();
			SetIsModified(false);
			if(Committed != null) Committed(this, EventArgs.Empty);
		}
		protected abstract void CommitChangesCore();
		public void Rollback() { Rollback(false); }
		/// <summary>
		/// The askConfirmation argument is ignored in this stub, so no question is asked and
		/// changes are discarded at once. In XAF, passing true can ask the user before the changes
		/// are thrown away.
		/// </summary>
		public bool Rollback(bool askConfirmation) {
			var args = new CancelEventArgs();
			if(RollingBack != null) RollingBack(this, args);
			if(args.Cancel) return false;
			RollbackCore();
			explicitlyModified.Clear();
			SetIsModified(false);
			if(Reloaded != null) Reloaded(this, EventArgs.Empty);
			return true;
		}
		protected abstract void RollbackCore();
		public void Refresh() {
			var args = new CancelEventArgs();
			if(Refreshing != null) Refreshing(this, args);
			if(args.Cancel) return;
			RefreshCore();
			explicitlyModified.Clear();
			SetIsModified(false);
			if(Reloaded != null) Reloaded(this, EventArgs.Empty);
		}
		protected abstract void RefreshCore();
		/// <summary>
		/// This stub returns the object as given, without reading its state again. The framework's
		/// object spaces reload the object from their data source.
		/// </summary>
		public virtual object ReloadObject(object obj) { return obj; }
		public CriteriaOperator ParseCriteria(string criteria) { return CriteriaOperator.Parse(criteria); }
		public bool IsObjectFitForCriteria(object obj, CriteriaOperator criteria) {
			return ReferenceEquals(criteria, null) || new ExpressionEvaluator(criteria).Fit(obj);
		}

		public event EventHandler<ObjectChangedEventArgs> ObjectChanged;
		public event EventHandler<CancelEventArgs> Committing;
		public event EventHandler Committed;
		public event EventHandler<CancelEventArgs> RollingBack;
		public event EventHandler<CancelEventArgs> Refreshing;
		public event EventHandler Reloaded;
		public event EventHandler ModifiedChanged;
		public event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleted;
		public event EventHandler Disposed;
		public virtual void Dispose() {
			if(IsDisposed) return;
			IsDisposed = true;
			ForgetTrackedObjects();
			if(Disposed != null) Disposed(this, EventArgs.Empty);
		}

		protected sealed class ReferenceEqualityComparer : IEqualityComparer<object> {
			public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
			public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
		}
	}

	// Holds plain (non-persistent) objects in memory; objects of other object spaces are reached through AdditionalObjectSpaces.
	public class NonPersistentObjectSpace : BaseObjectSpace {
		readonly List<object> objects = new List<object>();
		readonly HashSet<object> newObjects = new HashSet<object>(ReferenceEqualityComparer.Instance);
		readonly HashSet<object> deletedObjects = new HashSet<object>(ReferenceEqualityComparer.Instance);
		readonly List<IObjectSpace> additionalObjectSpaces = new List<IObjectSpace>();
		public NonPersistentObjectSpace(ITypesInfo typesInfo) : base(typesInfo) { }
		public IList<IObjectSpace> AdditionalObjectSpaces { get { return additionalObjectSpaces; } }
		IObjectSpace FindAdditional(Type type) {
			// The os lambda parameter is never used, so for any persistent type this returns the
			// first additional object space, and for any other type it returns none. XAF picks the
			// additional object space whose IsKnownType accepts the type.
			return additionalObjectSpaces.FirstOrDefault(os => TypesInfo.FindTypeInfo(type).IsPersistent);
		}
		public void AddObject(object obj) { if(obj != null && !objects.Contains(obj)) { objects.Add(obj); Track(obj); } }
		public override IEnumerable ModifiedObjects { get { return newObjects.Concat(deletedObjects).Concat(ExplicitlyModifiedObjects).Distinct().ToList(); } }
		protected override object CreateObjectCore(Type type) {
			IObjectSpace other = FindAdditional(type);
			if(other != null) return other.CreateObject(type);
			object obj = Activator.CreateInstance(type);
			objects.Add(obj);
			newObjects.Add(obj);
			return obj;
		}
		IEnumerable<object> Live(Type type) { return objects.Where(o => type.IsInstanceOfType(o) && !deletedObjects.Contains(o)); }
		protected override object FindObjectCore(Type objectType, CriteriaOperator criteria, bool inTransaction) {
			IObjectSpace other = FindAdditional(objectType);
			if(other != null) return other.FindObject(objectType, criteria, inTransaction);
			return Live(objectType).FirstOrDefault(o => IsObjectFitForCriteria(o, criteria));
		}
		protected override IEnumerable GetObjectsCore(Type type, CriteriaOperator criteria) {
			IObjectSpace other = FindAdditional(type);
			if(other != null) return other.GetObjects(type, criteria);
			return Live(type).Where(o => IsObjectFitForCriteria(o, criteria)).ToList();
		}
		protected override object GetObjectByKeyCore(Type type, object key) {
			IObjectSpace other = FindAdditional(type);
			if(other != null) return other.GetObjectByKey(type, key);
			return Live(type).FirstOrDefault(o => Equals(GetKeyValue(o), key));
		}
		public override object GetObject(object obj) {
			if(obj == null || Contains(obj)) return obj;
			IObjectSpace other = FindAdditional(obj.GetType());
			if(other != null) return other.GetObject(obj);
			AddObject(obj);
			return obj;
		}
		public override bool Contains(object obj) { return objects.Contains(obj) || additionalObjectSpaces.Any(os => os.Contains(obj)); }
		public override bool IsNewObject(object obj) { return newObjects.Contains(obj); }
		public override bool IsDeletedObject(object obj) { return deletedObjects.Contains(obj); }
		protected override void DeleteCore(object obj) {
			IObjectSpace other = additionalObjectSpaces.FirstOrDefault(os => os.Contains(obj));
			if(other != null) other.Delete(obj); else deletedObjects.Add(obj);
		}
		protected override void CommitChangesCore() {
			foreach(object obj in deletedObjects) objects.Remove(obj);
			deletedObjects.Clear();
			newObjects.Clear();
			foreach(IObjectSpace other in additionalObjectSpaces) if(other.IsModified) other.CommitChanges();
		}
		protected override void RollbackCore() {
			foreach(object obj in newObjects) objects.Remove(obj);
			newObjects.Clear();
			deletedObjects.Clear();
			foreach(IObjectSpace other in additionalObjectSpaces) other.Rollback(false);
		}
		protected override void RefreshCore() { }
	}
}
