/*
 * Collects the objects that a secured session layer loads or saves and turns each one into a
 * MiddleTierSecurityObject, which holds its key, its type name, its Write and Delete grants, and
 * lists of members that are blocked from reading or are read-only. The event handlers fill the
 * shared parentObjects list, and both GetSecurityObjectsData overloads convert that list and then
 * clear it, so objects must be loaded or saved before the data is requested. During a commit,
 * ParentSession_ObjectSaving compares the permissions the client sent in permissionsToCommit with
 * permissions computed again for the same object. If they differ, the save is refused.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Collections.Generic;
using System.Security.Principal;
using System.Linq;
using DevExpress.Xpo;
using System.Collections;
using System.Data;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Exceptions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
	public class SerializableSecuredObjectLayer : SerializableObjectLayer {
		/// <summary>
		/// These are the security entries the client sent with a commit, matched to objects by type
		/// full name and key string in GetSourceData. When this is null, the permission check
		/// before saving never runs.
		/// </summary>
		internal IEnumerable<MiddleTierSecurityObject> permissionsToCommit;
		private SecuredSessionObjectLayer securedSessionObjectLayer;
		/// <summary>
		/// IsGranted asks this for each answer. When it is null, FillObject returns null for every
		/// object, so no security data is produced.
		/// </summary>
		private ISelectDataSecurity security;
		private SecurityContext securityContext;
		private ISecurityExpressionEvaluator expressionEvaluator;
		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static bool LoadReadOnlyMembers { get; set; }
		public SerializableSecuredObjectLayer(Session parentSession)
			: this(parentSession, false) {
		}
		public SerializableSecuredObjectLayer(Session parentSession, bool throughCommitMode)
			: this(parentSession, throughCommitMode, null, null) {
		}
		/// <summary>
		/// Holds objects collected by the event handlers until a GetSecurityObjectsData call drains
		/// it. Duplicates are kept, so an object loaded twice yields two entries.
		/// </summary>
		List<object> parentObjects = new List<object>();
		public SerializableSecuredObjectLayer(Session parentSession, bool throughCommitMode, IEnumerable<MiddleTierSecurityObject> permissionsToCommit, ISelectDataSecurity security)
			: base(parentSession, throughCommitMode) {
			this.permissionsToCommit = permissionsToCommit;
			this.security = security;
			// The event hooks and the evaluator are set up only for a secured parent layer.
			// Without one, parentObjects is never filled and GetSecurityObjectsData returns an
			// empty list.
			this.securedSessionObjectLayer = parentSession.ObjectLayer as SecuredSessionObjectLayer;
			if(securedSessionObjectLayer != null) {
				parentSession.ObjectSaving += new ObjectManipulationEventHandler(ParentSession_ObjectSaving);
				// Saving is watched on parentSession, but saved objects are collected from the
				// session beneath the secured layer.
				securedSessionObjectLayer.ParentSession.ObjectSaved += new ObjectManipulationEventHandler(ParentSession_ObjectSaved);
				securedSessionObjectLayer.ObjectsLoaded += SessionObjectLayer_ObjectsLoaded;
				securityContext = new SecurityContext(securedSessionObjectLayer, null, securedSessionObjectLayer.SecurityRuleProvider, null, ParentSession);
				expressionEvaluator = new SimpleSecurityExpressionEvaluator(securityContext);
			}
		}
		/// <summary>
		/// Loaded collections are flattened into parentObjects. For example, one collection of
		/// three items plus one single object adds four entries.
		/// </summary>
		void SessionObjectLayer_ObjectsLoaded(object sender, ObjectsLoadedEventArgs e) {
			foreach(object obj in e.ParentObjects) {
				ICollection asCollection = obj as ICollection;
				if(asCollection != null) {
					foreach(object asCollectionItem in asCollection) {
						parentObjects.Add(asCollectionItem);
					}
				}
				else {
					parentObjects.Add(obj);
				}
			}
		}
		void ParentSession_ObjectSaved(object sender, ObjectManipulationEventArgs e) {
			parentObjects.Add(e.Object);
		}
		void ParentSession_ObjectSaving(object sender, ObjectManipulationEventArgs e) {
			SecuredSessionObjectLayer securedSessionObjectLayer = e.Session.ObjectLayer as SecuredSessionObjectLayer;
			IXPClassInfoProvider persistent = e.Object as IXPClassInfoProvider;
			MiddleTierSecurityObject targetObjectPermission = GetSourceData(e.Object);
			if(securedSessionObjectLayer != null && persistent != null && securedSessionObjectLayer.SecurityRuleProvider is ISecurityRuleProvider2 && targetObjectPermission != null) {
				// The object with the same key is fetched from the session beneath the secured
				// layer, so its permissions are computed again rather than taken from what the
				// client sent.
				object savingKey = securedSessionObjectLayer.ParentSession.GetKeyValue(e.Object);
				object targetObject = securedSessionObjectLayer.ParentSession.GetObjectByKey(e.Session.GetClassInfo(e.Object), savingKey);
				MiddleTierSecurityObject targetObjectPermissionAfterSaving = FillObject(targetObject);
				// Any difference from the client's snapshot, such as Write granted at load time
				// but denied now, aborts the save. A null result from the new computation skips
				// the check.
				if(targetObjectPermissionAfterSaving != null && (!targetObjectPermissionAfterSaving.IsEquals(targetObjectPermission))) {
					throw new SecurityCannotSaveChangesException("Cannot save changes because user permissions are updated. Refresh or reload the current View and retry.");
				}
			}
		}
		MiddleTierSecurityObject FillObject(object targetObject) {
			MiddleTierSecurityObject result = null;
			// Records of type IObjectRecord never carry security data.
			if(targetObject is IObjectRecord) {
				return result;
			}
			IXPClassInfoProvider persistent = targetObject as IXPClassInfoProvider;
			if(persistent != null && SecurityStrategy.IsSecuredType(persistent.ClassInfo.ClassType)) {
				XPClassInfo info = persistent.ClassInfo;
				if(security != null && info.KeyProperty != null) {
					object value = info.KeyProperty.GetValue(targetObject);
					// An object whose key value is null gets no entry, just like an object of a
					// type that is not secured.
					if(value != null) {
						result = new MiddleTierSecurityObject();
						result.StringKey = value.ToString();
						result.StringType = info.ClassType.FullName;
						// A null member name asks about the whole object instead of one member.
						result.AllowWrite = IsGranted(info.ClassType, targetObject, null, "Write", expressionEvaluator);
						result.AllowDelete = IsGranted(info.ClassType, targetObject, null, "Delete", expressionEvaluator);
						result.BlockedMembers = GetBlockedMembers(info.ClassType, targetObject);
						// Read-only members are computed only when Write is allowed and the static
						// switch is on. Otherwise ReadOnlyMembers is left unset.
						if(result.AllowWrite && LoadReadOnlyMembers) {
							result.LoadReadOnlyMembers = LoadReadOnlyMembers;
							result.ReadOnlyMembers = GetDeniedMembers(info.ClassType, "Write", targetObject, expressionEvaluator);
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the persistent members for which the operation is denied, joined with ';', for
		/// example "Name;Salary". It returns an empty string when none are denied.
		/// </summary>
		protected virtual string GetDeniedMembers(Type targetType, string operation, object securityObject, ISecurityExpressionEvaluator expressionEvaluator) {
			IEnumerable<string> persMembers = PersistentMembersHelper.GetPersistentMembers(targetType);
			List<string> deniedMembers = new List<string>();
			foreach(string persMember in persMembers) {
				bool isGranted = IsGranted(targetType, securityObject, persMember, operation, expressionEvaluator);
				if(!isGranted) {
					deniedMembers.Add(persMember);
				}
			}
			return string.Join(";", deniedMembers);
		}
		private bool IsGranted(Type objectType, object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluator) {
			NoCacheablePermissionRequest permissionRequest = new NoCacheablePermissionRequest(new ServerPermissionRequest(objectType, targetObject, memberName, operation, expressionEvaluator));
			return security.IsGranted(permissionRequest);
		}
		/// <summary>
		/// Finds the client-sent entry whose type name and key string match the object, and the
		/// first match wins. It returns null when there is no such list, when the object is not
		/// persistent, or when its key is null.
		/// </summary>
		MiddleTierSecurityObject GetSourceData(object targetObject) {
			IXPClassInfoProvider persistent = targetObject as IXPClassInfoProvider;
			MiddleTierSecurityObject result = null;
			if(persistent != null && permissionsToCommit != null) {
				object keyValue = persistent.ClassInfo.KeyProperty.GetValue(targetObject);
				if(keyValue != null) {
					string StringKey = keyValue.ToString();
					string StringType = persistent.ClassInfo.ClassType.FullName;
					result = permissionsToCommit.FirstOrDefault(p => (p.StringType == StringType) && (p.StringKey == StringKey));
				}
			}
			return result;
		}
		/// <summary>
		/// Converts each collected object, drops the ones that yield null, and then clears the
		/// list. A second call with no new loads or saves therefore returns an empty result.
		/// </summary>
		public IEnumerable<MiddleTierSecurityObject> GetSecurityObjectsData() {
			List<MiddleTierSecurityObject> result = new List<MiddleTierSecurityObject>();
			foreach(object parentObject in parentObjects) {
				MiddleTierSecurityObject current = FillObject(parentObject);
				if(current != null) {
					result.Add(current);
				}
			}
			parentObjects.Clear();
			return result;
		}
		/// <summary>
		/// Here the collected objects are owners. For each owner, the named collection member is
		/// read and its items are converted, not the owners themselves. An owner that has no such
		/// member, or whose member is not a collection, adds nothing.
		/// </summary>
		public IEnumerable<MiddleTierSecurityObject> GetSecurityObjectsData(string refPropertyName) {
			List<MiddleTierSecurityObject> result = new List<MiddleTierSecurityObject>();
			foreach(object parentObject in parentObjects) {
				IXPClassInfoProvider persistent = parentObject as IXPClassInfoProvider;
				if(persistent != null) {
					XPMemberInfo propertyInfo = persistent.ClassInfo.GetMember(refPropertyName);
					if((propertyInfo != null) && propertyInfo.IsCollection) {
						IEnumerable collection = (IEnumerable)propertyInfo.GetValue(parentObject);
						foreach(object collectionItem in collection) {
							MiddleTierSecurityObject current = FillObject(collectionItem);
							if(current != null) {
								result.Add(current);
							}
						}
					}
				}
			}
			parentObjects.Clear();
			return result;
		}
		/// <summary>
		/// Uses the secured layer's cached per-member answer when one exists, and otherwise asks
		/// for a Read grant. Members without the grant are joined with ';'.
		/// </summary>
		protected virtual string GetBlockedMembers(Type type, object targetObject) {
			var persMembers = PersistentMembersHelper.GetPersistentMembers(type);
			var blockedMembers = new List<string>();
			foreach(var persMember in persMembers) {
				bool isGranted;
				if(securedSessionObjectLayer.TryGetIsGrantedCache(targetObject, persMember, out isGranted)) {
					if(!isGranted) {
						blockedMembers.Add(persMember);
					}
				}
				else {
					bool isReadGranted = IsGranted(type, targetObject, persMember, "Read", expressionEvaluator);
					if(!isReadGranted) {
						blockedMembers.Add(persMember);
					}
				}
			}
			return string.Join(";", blockedMembers);
		}
	}
}
