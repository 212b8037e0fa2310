// Stand-in for the framework's object space over the ORM: XPObjectSpace on a unit of work, its provider, and the ORM type-info source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp.DC.Xpo {
	// Registers the business classes with the ORM's metadata dictionary.
	public class XpoTypeInfoSource : IEntityStore {
		readonly TypesInfo typesInfo;
		readonly XPDictionary dictionary;
		public XpoTypeInfoSource(TypesInfo typesInfo) : this(typesInfo, null) { }
		public XpoTypeInfoSource(TypesInfo typesInfo, XPDictionary dictionary) {
			this.typesInfo = typesInfo;
			this.dictionary = dictionary ?? XpoDefault.Dictionary;
		}
		public TypesInfo TypesInfo { get { return typesInfo; } }
		public XPDictionary XPDictionary { get { return dictionary; } }
		public bool CanRegister(Type type) { return typeof(IXPSimpleObject).IsAssignableFrom(type); }
		public void RegisterEntity(Type type) { dictionary.QueryClassInfo(type); }
		public XPClassInfo GetEntityClassInfo(Type type) { return dictionary.GetClassInfo(type); }
	}
}

namespace DevExpress.ExpressApp.Xpo {
	public delegate UnitOfWork CreateUnitOfWorkHandler();

	public static class XpoTypesInfoHelper {
		public static XpoTypeInfoSource GetXpoTypeInfoSource() {
			TypesInfo typesInfo = (TypesInfo)XafTypesInfo.Instance;
			XpoTypeInfoSource source = (XpoTypeInfoSource)typesInfo.FindEntityStore(typeof(XpoTypeInfoSource));
			if(source == null) {
				source = new XpoTypeInfoSource(typesInfo);
				typesInfo.AddEntityStore(source);
			}
			return source;
		}
		public static void ForceInitialize() { GetXpoTypeInfoSource(); }
	}

	public class XPObjectSpace : BaseObjectSpace {
		static readonly ConditionalWeakTable<Session, XPObjectSpace> spaces = new ConditionalWeakTable<Session, XPObjectSpace>();
		readonly XpoTypeInfoSource xpoTypeInfoSource;
		readonly CreateUnitOfWorkHandler createUnitOfWork;
		UnitOfWork session;
		public XPObjectSpace(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, CreateUnitOfWorkHandler createUnitOfWorkDelegate) : base(typesInfo) {
			this.xpoTypeInfoSource = xpoTypeInfoSource;
			createUnitOfWork = createUnitOfWorkDelegate;
			SetSession(createUnitOfWork());
		}
		public XPObjectSpace(UnitOfWork unitOfWork) : this(XafTypesInfo.Instance, XpoTypesInfoHelper.GetXpoTypeInfoSource(), null, unitOfWork) { }
		XPObjectSpace(ITypesInfo typesInfo, XpoTypeInfoSource source, CreateUnitOfWorkHandler handler, UnitOfWork unitOfWork) : base(typesInfo) {
			xpoTypeInfoSource = source;
			createUnitOfWork = handler;
			SetSession(unitOfWork);
		}
		public XpoTypeInfoSource XpoTypeInfoSource { get { return xpoTypeInfoSource; } }
		public Session Session { get { return session; } }
		public Action<ResolveSessionEventArgs> InstantFeedbackSourceResolveSession { get; set; }
		public Action<ResolveSessionEventArgs> InstantFeedbackSourceDismissSession { get; set; }
		protected void SetSession(UnitOfWork newSession) {
			if(session != null) session.ObjectChanged -= Session_ObjectChanged;
			session = newSession;
			if(session != null) {
				spaces.Remove(session);
				spaces.Add(session, this);
				session.ObjectChanged += Session_ObjectChanged;
			}
		}
		void Session_ObjectChanged(object sender, ObjectChangeEventArgs e) {
			if(IsDisposed || session.IsObjectsLoading || IsLoadingObject(e.Object)) return;
			OnObjectChanged(new ObjectChangedEventArgs(e.Object, e.PropertyName, e.OldValue, e.NewValue));
		}
		protected override bool HasOwnChangeNotification(object obj) { return Contains(obj); }
		public static IObjectSpace FindObjectSpaceByObject(object obj) {
			PersistentBase persistent = obj as PersistentBase;
			XPObjectSpace result;
			return persistent != null && persistent.Session != null && spaces.TryGetValue(persistent.Session, out result) ? result : null;
		}
		bool IsPersistentType(Type type) { return typeof(PersistentBase).IsAssignableFrom(type); }
		XPClassInfo ClassInfo(Type type) { return session.GetClassInfo(type); }
		protected override bool IsLoadingObject(object obj) {
			PersistentBase persistent = obj as PersistentBase;
			return persistent != null && persistent.IsLoading;
		}
		public override IEnumerable ModifiedObjects {
			get {
				var result = new List<object>();
				foreach(object obj in session.GetObjectsToSave()) if(!result.Contains(obj)) result.Add(obj);
				foreach(object obj in session.GetObjectsToDelete()) if(!result.Contains(obj)) result.Add(obj);
				foreach(object obj in ExplicitlyModifiedObjects) if(!result.Contains(obj)) result.Add(obj);
				return result;
			}
		}
		public override bool IsModified { get { return base.IsModified || session.GetObjectsToSave().Count > 0 || session.GetObjectsToDelete().Count > 0; } }
		protected override object CreateObjectCore(Type type) {
			if(!IsPersistentType(type)) return Activator.CreateInstance(type);
			return ClassInfo(type).CreateNewObject(session);
		}
		protected override object FindObjectCore(Type objectType, CriteriaOperator criteria, bool inTransaction) {
			if(inTransaction)
				return GetObjectsCore(objectType, criteria).Cast<object>().FirstOrDefault();
			return session.FindObject(objectType, criteria);
		}
		// The stored objects that fit, plus the new objects of this unit of work that fit, without the ones marked for deletion.
		protected override IEnumerable GetObjectsCore(Type type, CriteriaOperator criteria) {
			var result = new List<object>();
			foreach(object obj in session.GetObjects(ClassInfo(type), criteria))
				if(!session.IsObjectToDelete(obj)) result.Add(obj);
			foreach(object obj in session.GetObjectsToSave())
				if(type.IsInstanceOfType(obj) && session.IsNewObject(obj) && !session.IsObjectToDelete(obj) && !result.Contains(obj) && IsObjectFitForCriteria(obj, criteria))
					result.Add(obj);
			return result;
		}
		protected override object GetObjectByKeyCore(Type type, object key) {
			if(key == null) return null;
			IMemberInfo keyMember = TypesInfo.FindTypeInfo(type).KeyMember;
			return session.GetObjectByKey(type, ConvertKey(key, keyMember != null ? keyMember.MemberType : null));
		}
		public override object GetKeyValue(object obj) {
			if(obj == null) return null;
			PersistentBase persistent = obj as PersistentBase;
			return persistent != null ? persistent.Session.GetKeyValue(obj) : base.GetKeyValue(obj);
		}
		public override string GetKeyPropertyName(Type type) {
			return IsPersistentType(type) ? ClassInfo(type).KeyProperty.Name : base.GetKeyPropertyName(type);
		}
		public override object GetObject(object obj) {
			if(obj == null || Contains(obj)) return obj;
			PersistentBase persistent = obj as PersistentBase;
			if(persistent == null) return obj;
			if(persistent.Session.IsNewObject(obj)) return null;
			return GetObjectByKey(obj.GetType(), persistent.Session.GetKeyValue(obj));
		}
		public override bool CanInstantiate(Type type) { return base.CanInstantiate(type); }
		public override bool Contains(object obj) {
			PersistentBase persistent = obj as PersistentBase;
			return persistent != null && ReferenceEquals(persistent.Session, session);
		}
		public override bool IsNewObject(object obj) { return obj is PersistentBase && session.IsNewObject(obj); }
		public override bool IsDeletedObject(object obj) {
			PersistentBase persistent = obj as PersistentBase;
			return persistent != null && (persistent.IsDeleted || session.IsObjectToDelete(obj));
		}
		public override bool IsObjectToSave(object obj) { return session.IsObjectToSave(obj) || base.IsObjectToSave(obj); }
		public override bool IsObjectToDelete(object obj) { return session.IsObjectToDelete(obj); }
		public override void SetModified(object obj) {
			if(obj is PersistentBase && Contains(obj)) session.Save(obj);
			base.SetModified(obj);
		}
		protected override void DeleteCore(object obj) {
			if(obj is PersistentBase) session.Delete(obj);
		}
		protected override void CommitChangesCore() {
			foreach(object obj in ExplicitlyModifiedObjects) if(obj is PersistentBase && Contains(obj)) session.Save(obj);
			session.CommitChanges();
		}
		// Rollback drops the pending changes and puts the stored values back; Refresh takes a fresh unit of work, so objects are read again.
		protected override void RollbackCore() { session.RollbackTransaction(); }
		protected override void RefreshCore() { RenewSession(); }
		void RenewSession() {
			if(createUnitOfWork == null) return;
			ForgetTrackedObjects();
			UnitOfWork old = session;
			SetSession(createUnitOfWork());
			spaces.Remove(old);
			old.Dispose();
		}
		public override object ReloadObject(object obj) {
			PersistentBase persistent = obj as PersistentBase;
			if(persistent == null || session.IsNewObject(obj)) return obj;
			return GetObjectByKey(obj.GetType(), session.GetKeyValue(obj));
		}
		/// <summary>
		/// The type argument is ignored here. The framework's method uses it to build the
		/// evaluator's context for that class.
		/// </summary>
		public ExpressionEvaluator GetExpressionEvaluator(Type type, CriteriaOperator criteria) { return new ExpressionEvaluator(criteria); }
		public override void Dispose() {
			if(IsDisposed) return;
			base.Dispose();
			if(session != null) { spaces.Remove(session); session.Dispose(); }
		}
	}

	public interface IXpoDataStoreProvider {
		string ConnectionString { get; }
		IDataLayer CreateDataLayer();
	}
	public class ConnectionStringDataStoreProvider : IXpoDataStoreProvider {
		IDataLayer dataLayer;
		public ConnectionStringDataStoreProvider(string connectionString) { ConnectionString = connectionString; }
		public string ConnectionString { get; private set; }
		public IDataLayer CreateDataLayer() {
			if(dataLayer == null) dataLayer = XpoDefault.GetDataLayer(ConnectionString, AutoCreateOption.DatabaseAndSchema);
			return dataLayer;
		}
	}

	public class XPObjectSpaceProvider : IObjectSpaceProvider {
		readonly IXpoDataStoreProvider dataStoreProvider;
		readonly ITypesInfo typesInfo;
		readonly XpoTypeInfoSource xpoTypeInfoSource;
		IDataLayer dataLayer;
		/// <summary>
		/// The threadSafe and useSeparateDataLayers flags are ignored, so object spaces made
		/// through CreateObjectSpaceCore share the one cached DataLayer. The framework's provider
		/// uses a thread-safe data layer when threadSafe is true.
		/// </summary>
		public XPObjectSpaceProvider(IXpoDataStoreProvider dataStoreProvider, ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, bool threadSafe = false, bool useSeparateDataLayers = false) {
			this.dataStoreProvider = dataStoreProvider;
			this.typesInfo = typesInfo ?? XafTypesInfo.Instance;
			this.xpoTypeInfoSource = xpoTypeInfoSource ?? XpoTypesInfoHelper.GetXpoTypeInfoSource();
		}
		public XPObjectSpaceProvider(IXpoDataStoreProvider dataStoreProvider, bool threadSafe = false, bool useSeparateDataLayers = false)
			: this(dataStoreProvider, null, null, threadSafe, useSeparateDataLayers) { }
		/// <summary>
		/// The connection argument is ignored and only the connection string is used, whereas the
		/// framework's provider works over the given connection when one is passed.
		/// </summary>
		public XPObjectSpaceProvider(string connectionString, IDbConnection connection = null, bool threadSafe = false, bool useSeparateDataLayers = false)
			: this(new ConnectionStringDataStoreProvider(connectionString), null, null, threadSafe, useSeparateDataLayers) { }
		/// <summary>
		/// This always wraps the connection string alone and ignores the connection and the pooling
		/// flag. The framework's method builds the provider on the given connection when there is
		/// one.
		/// </summary>
		public static IXpoDataStoreProvider GetDataStoreProvider(string connectionString, IDbConnection connection, bool enablePoolingInConnectionString) {
			return new ConnectionStringDataStoreProvider(connectionString);
		}
		public string ConnectionString { get { return dataStoreProvider.ConnectionString; } set { } }
		public ITypesInfo TypesInfo { get { return typesInfo; } }
		public XpoTypeInfoSource XpoTypeInfoSource { get { return xpoTypeInfoSource; } }
		public XPDictionary XPDictionary { get { return xpoTypeInfoSource.XPDictionary; } }
		public IDataLayer DataLayer {
			get {
				if(dataLayer == null) dataLayer = dataStoreProvider.CreateDataLayer();
				return dataLayer;
			}
		}
		protected virtual UnitOfWork CreateUnitOfWork(IDataLayer dataLayer) { return new UnitOfWork(dataLayer); }
		protected virtual UnitOfWork CreateInstantFeedbackUnitOfWork() { return CreateUnitOfWork(DataLayer); }
		protected IObjectSpace CreateObjectSpace(Func<IObjectSpace> create) { return create(); }
		protected IObjectSpace CreateObjectSpaceCore(Func<IDataLayer, UnitOfWork> createUnitOfWork) {
			return new XPObjectSpace(typesInfo, xpoTypeInfoSource, () => createUnitOfWork(DataLayer));
		}
		public virtual IObjectSpace CreateObjectSpace() { return CreateObjectSpaceCore(CreateUnitOfWork); }
		// The database update is not secured: a provider that also makes nonsecured object spaces gives one.
		public virtual IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) {
			var nonsecured = this as INonsecuredObjectSpaceProvider;
			return nonsecured != null ? nonsecured.CreateNonsecuredObjectSpace() : CreateObjectSpaceCore(CreateUnitOfWork);
		}
		// The in-memory data store makes its tables on demand; the classes only have to be known to the ORM's dictionary.
		public virtual void UpdateSchema() {
			foreach(ITypeInfo typeInfo in typesInfo.PersistentTypes)
				if(typeInfo.IsPersistent) xpoTypeInfoSource.RegisterEntity(typeInfo.Type);
		}
	}

	// Members with [PersistentAlias] are computed from their expression: they become read-only and not stored under their own name.
	public static class CalculatedPersistentAliasHelper {
		public static void CustomizeTypesInfo(ITypesInfo typesInfo) {
			foreach(ITypeInfo typeInfo in typesInfo.PersistentTypes) {
				foreach(IMemberInfo member in typeInfo.OwnMembers) {
					if(member.FindAttribute<PersistentAliasAttribute>() == null) continue;
					XafMemberInfo xafMember = member as XafMemberInfo;
					if(xafMember == null) continue;
					xafMember.IsPersistent = false;
					if(xafMember.Property == null || xafMember.Property.GetSetMethod() == null) xafMember.IsReadOnly = true;
				}
			}
		}
	}
}
