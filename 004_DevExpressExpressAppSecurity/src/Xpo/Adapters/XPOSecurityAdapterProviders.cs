/*
 * These are the shared bases for XPO security adapter providers. A provider decides whether it
 * serves an object space or an object by checking the type of object layer behind its session. It
 * also supplies a per-session scope key, deleted-object checks and cached member permission
 * results. SessionHelper walks the chain of nested session object layers, either to the first
 * secured layer or down to the root session. The create-permissions base adds prefetching of role
 * and permission collections, and builds a permission dictionary from a user loaded by key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Security.Xpo.Adapters {
	public abstract class XPOSecurityAdapterProviderBase : ISecurityAdapterProvider, ICheckIsDeletedObject, IMemberPermissionProvider, IUnitOfWorkProvider {
		#region ISecurityAdapterProvider Members
		public abstract bool CanHandle(IObjectSpace objectSpace);
		public abstract bool CanHandle(Object targetObject);
		public abstract ISecurityAdapter CreateSecurityAdapter();
		/// <summary>
		/// Only XPObjectSpace instances can match; any other object space returns false. The layer
		/// tested belongs to the session chosen by SessionHelper.GetSession, not necessarily to the
		/// object space's own session.
		/// </summary>
		protected bool CanHandle<ObjectLayerType>(IObjectSpace objectSpace) where ObjectLayerType : IObjectLayer {
			bool result = false;
			XPObjectSpace xpObjectSpace = objectSpace as XPObjectSpace;
			if(xpObjectSpace != null) {
				result = (SessionHelper.GetSession(xpObjectSpace.Session).ObjectLayer is ObjectLayerType);
			}
			return result;
		}
		/// <summary>
		/// Objects that are not ISessionProvider, or whose session is null, are never handled.
		/// </summary>
		protected bool CanHandle<ObjectLayerType>(Object targetObject) where ObjectLayerType : IObjectLayer {
			bool result = false;
			ISessionProvider sessionProvider = targetObject as ISessionProvider;
			if(sessionProvider != null && sessionProvider.Session != null) {
				result = (SessionHelper.GetSession(sessionProvider.Session).ObjectLayer is ObjectLayerType);
			}
			return result;
		}
		/// <summary>
		/// Object spaces sharing the same root session get the same key, because the hash comes
		/// from the session found by GetUnitOfWork.
		/// </summary>
		public int GetScopeKey(IObjectSpace objectSpace) {
			return this.GetUnitOfWork(objectSpace).GetHashCode();
		}
		public object GetUnitOfWork(IObjectSpace objectSpace) {
			// The cast throws InvalidCastException for an object space that is not an
			// XPObjectSpace.
			return SessionHelper.GetRealSession(((XPObjectSpace)objectSpace).Session);
		}
		#endregion
		#region ICheckIsDeletedObject Members
		public virtual bool IsDeletedObject(Object targetObject) {
			bool result = false;
			ISessionProvider sessionProvider = targetObject as ISessionProvider;
			if(sessionProvider != null && sessionProvider.Session != null) {
				result = sessionProvider.Session.IsObjectMarkedDeleted(targetObject);
			}
			return result;
		}
		#endregion
		#region IMemberPermissionProvider Members
		/// <summary>
		/// Returns true only when the secured layer already has a cached answer; resultIsGranted is
		/// false whenever this returns false. Objects outside a secured session are never looked
		/// up.
		/// </summary>
		public virtual bool TryGetIsGrantedCache(Object targetObject, string memberName, out bool resultIsGranted) {
			bool result = false;
			resultIsGranted = false;
			ISessionProvider sessionProvider = targetObject as ISessionProvider;
			if(sessionProvider != null) {
				SecuredSessionObjectLayer securedObjectLayer = SessionHelper.GetSession(sessionProvider.Session).ObjectLayer as SecuredSessionObjectLayer;
				IXPClassInfoProvider classInfoProvider = targetObject as IXPClassInfoProvider;
				if(securedObjectLayer != null && classInfoProvider != null) {
					ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetObject.GetType());
					Object loadedParentObject = targetObject;
					// The cache is read from the object as loaded in the secured layer's parent
					// session, so persistent objects are fetched there by key. Non-persistent
					// objects are passed as they are.
					if(typeInfo.IsPersistent) {
						loadedParentObject = securedObjectLayer.ParentSession.GetObjectByKey(
							classInfoProvider.ClassInfo, sessionProvider.Session.GetKeyValue(targetObject));
					}
					result = securedObjectLayer.TryGetIsGrantedCache(loadedParentObject, memberName, out resultIsGranted);
				}
			}
			return result;
		}
		#endregion
	}
	public abstract class XPOCreatePermissionsSecurityAdapterProviderBase : XPOSecurityAdapterProviderBase, ISupportCreatePermissions, IUpdatePermissionsProvider, ISupportPrefetchPermissionsProvider {
		/// <summary>
		/// The first collection member whose element type is a role (for IPermissionPolicyUser) or
		/// an IOperationPermissionProvider is prefetched. It is loaded with its type, object and
		/// member permission paths in one PreFetch, plus navigation permissions for users. If any
		/// lookup along the way fails, the method does nothing.
		/// </summary>
		public void PrefetchPermissionsProvider(object permissionsProvider) {
			if(permissionsProvider != null) {
				if(permissionsProvider is IXPClassInfoProvider) {
					XPClassInfo classInfo = ((IXPClassInfoProvider)permissionsProvider).ClassInfo;
					if(classInfo != null) {
						Type roleType = (permissionsProvider is IPermissionPolicyUser) ? typeof(IPermissionPolicyRole) : typeof(IOperationPermissionProvider);
						XPMemberInfo memberInfo = classInfo.Members.Where(p => p.IsCollection && roleType.IsAssignableFrom(p.CollectionElementType.ClassType)).FirstOrDefault();
						if(memberInfo != null) {
							XPClassInfo elementInfo = memberInfo.CollectionElementType;
							IEnumerable collection = (IEnumerable)memberInfo.GetValue(permissionsProvider);
							if(permissionsProvider is ISessionProvider) {
								Session session = ((ISessionProvider)permissionsProvider).Session;
								if(session != null) {
									List<string> paths = new List<string>() { "TypePermissions", "TypePermissions.ObjectPermissions", "TypePermissions.MemberPermissions" };
									if(permissionsProvider is IPermissionPolicyUser) {
										paths.Add("NavigationPermissions");
									}
									session.PreFetch(elementInfo, collection, paths.ToArray());
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Loads the user from the root session, so a nested unit of work's unsaved state is
		/// bypassed. Returns null when the object space cannot instantiate userType.
		/// </summary>
		public object GetUpdatedPermissionsProvider(IObjectSpace objectSpace, Type userType, object userID) {
			XPObjectSpace xpObjectSpace = (XPObjectSpace)objectSpace;
			object theUser = null;
			if(xpObjectSpace.CanInstantiate(userType)) {
				Session session = SessionHelper.GetRealSession(xpObjectSpace.Session);
				theUser = session.GetObjectByKey(userType, userID);
			}
			return theUser;
		}
		public IPermissionDictionary CreatePermissionDictionary(IObjectSpace objectSpace, Type userType, object userID) {
			object permissionObject = GetUpdatedPermissionsProvider(objectSpace, userType, userID);
			return PermissionsExtractor.GetPermissionDictionaryFromUser(permissionObject);
		}
	}
	/// <summary>
	/// Both methods recurse through ParentSession while the session's layer is a
	/// SessionObjectLayer.
	/// </summary>
	static class SessionHelper {
		public static Session GetRealSession(Session session) {
			Session result = session;
			// Recursion continues to the bottom of the chain, so the result is the root session.
			if(session.ObjectLayer is SessionObjectLayer) {
				result = GetRealSession(((SessionObjectLayer)session.ObjectLayer).ParentSession);
			}
			return result;
		}
		public static Session GetSession(Session session) {
			Session result = session;
			if(session.ObjectLayer is SessionObjectLayer) {
				// Stops at the first secured layer. For example, a nested session over a secured
				// session resolves to the secured one.
				if(session.ObjectLayer is SecuredSessionObjectLayer) {
					result = session;
				}
				else {
					result = GetSession(((SessionObjectLayer)session.ObjectLayer).ParentSession);
				}
			}
			return result;
		}
	}
}
