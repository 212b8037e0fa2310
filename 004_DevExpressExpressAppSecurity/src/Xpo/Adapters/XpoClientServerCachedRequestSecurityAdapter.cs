/*
 * These types check permissions when the object space sits on a SerializableObjectLayerClient,
 * meaning the data comes from a remote server. The adapter keeps a request cache keyed by request
 * hash. On a miss it sends the permission requests to the server in one batch and stores every
 * answer returned. SetRequestCache must be called before IsGranted, because the cache is used
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Security.Xpo.Adapters {
	public class XpoClientServerCachedRequestSecurityAdapterProvider : XPOSecurityAdapterProviderBase, ISupportDiagnostic {
		public XpoClientServerCachedRequestSecurityAdapterProvider() { }
		public override ISecurityAdapter CreateSecurityAdapter() {
			return new XPOClientServerCachedRequestSecurityAdapter();
		}
		public override bool CanHandle(IObjectSpace objectSpace) {
			return CanHandle<SerializableObjectLayerClient>(objectSpace);
		}
		public override bool CanHandle(Object targetObject) {
			return CanHandle<SerializableObjectLayerClient>(targetObject);
		}
		#region ISupportDiagnostic Members
		public SecuritySystemMode GetSecuritySystemMode(IObjectSpace objectSpace) {
			return SecuritySystemMode.ClientServerCachedRequest;
		}
		#endregion
	}
	public class XPOClientServerCachedRequestSecurityAdapter : SecurityAdapterBase, ISupportExternalRequestCache {
		public XPOClientServerCachedRequestSecurityAdapter()
			: base() {
		}
		#region ISupportExternalRequestCache Members
		/// <summary>
		/// The cache is supplied from outside, so several adapters can share answers.
		/// </summary>
		public virtual void SetRequestCache(IDictionary<String, Boolean> requestCache) {
			this.requestCache = requestCache;
		}
		#endregion
		/// <summary>
		/// On a miss, the request is expanded into a batch of serializable requests. Each answer in
		/// the batch is stored under its own hash, and entries already present are kept. The final
		/// lookup expects the batch to contain the current request's hash.
		/// </summary>
		private bool IsGrantedCore(IRequestSecurity requestSecurity, IObjectSpace objectSpace, Type objectType, String memberName, String operation, Object targetRealtObject) {
			Boolean result;
			String currentRequestHashCode = IsGrantedAdapterHelper.GetRequestHashCode(objectSpace, objectType, targetRealtObject, memberName, operation);
			if(!requestCache.TryGetValue(currentRequestHashCode, out result)) {
				IList<SerializablePermissionRequest> permissionRequests = IsGrantedAdapterHelper.CreateSerializablePermissionRequest(objectSpace, objectType, targetRealtObject, memberName, operation);
				IList<Boolean> isGrantedList = requestSecurity.IsGranted(permissionRequests.OfType<IPermissionRequest>().ToList());
				for(int i = 0; i < permissionRequests.Count; i++) {
					String requestHashCode = IsGrantedAdapterHelper.GetRequestHashCode(objectSpace,
						permissionRequests[i].ObjectType, permissionRequests[i].TargetObjectHandle, permissionRequests[i].MemberName, permissionRequests[i].Operation);
					if(!requestCache.TryGetValue(requestHashCode, out result)) {
						requestCache.Add(requestHashCode, isGrantedList[i]);
					}
				}
				result = requestCache[currentRequestHashCode];
			}
			return result;
		}
		public override bool IsGranted(IRequestSecurity requestSecurity, IObjectSpace objectSpace, Type objectType, Object targetObject, string memberName, String operation, out Boolean handled) {
			Boolean result = false;
			Object realtTargetObject = targetObject;
			if(targetObject != null) {
				// New objects are checked with a null target, meaning at type level, since they
				// have no server identity yet.
				if(objectSpace.IsNewObject(targetObject)) {
					realtTargetObject = null;
				}
				// An object that is not in this object space is left unhandled, so another code
				// path decides.
				if(!objectSpace.Contains(targetObject)) {
					handled = false;
					return false;
				}
			}
			result = IsGrantedCore(requestSecurity, objectSpace, objectType, memberName, operation, realtTargetObject);
			handled = true;
			return result;
		}
	}
}
