/*
 * Looks up and caches the names of a type's persistent members, identifies a type's default
 * member, and memoizes permission-request results. Member names are kept in a static thread-safe
 * dictionary shared by all callers. Grant decisions are kept per RequestGrantedCache instance,
 * keyed by each request's hash object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Security {
	public static class PersistentMembersHelper {
		/// <summary>
		/// Shared across all threads and callers; entries are added but never removed.
		/// </summary>
		static ConcurrentDictionary<Type, IEnumerable<string>> membersDictionary = new ConcurrentDictionary<Type, IEnumerable<string>>();
		public static IEnumerable<string> GetPersistentMembers(Type targetType) {
			Guard.ArgumentNotNull(targetType, "targetType");
			IEnumerable<string> result = new string[] { };
			// On a miss the names are computed. Types that are not secured get an empty member
			// list, and that empty array is cached too. If two threads miss at once, TryAdd keeps
			// the first result.
			if(!membersDictionary.TryGetValue(targetType, out result)) {
				ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetType);
				IEnumerable<IMemberInfo> members = GetPersistentMembers(typeInfo);
				if(members != null) {
					result = members.Select(p => p.Name).ToArray();
					membersDictionary.TryAdd(targetType, result);
				}
			}
			return result;
		}
		public static IEnumerable<IMemberInfo> GetPersistentMembers(ITypeInfo typeInfo) {
			Guard.ArgumentNotNull(typeInfo, "typeInfo");
			IEnumerable<IMemberInfo> result = new List<IMemberInfo>();
			if(SecurityStrategy.IsSecuredType(typeInfo.Type)) {
				// Selects visible properties that are persistent or are collections.
				result = typeInfo.Members.Where(p => p.IsVisible && p.IsProperty && (p.IsPersistent || p.IsList));
			}
			return result;
		}
		public static bool IsDefaultMember(ITypeInfo typeInfo, IMemberInfo memberInfo) {
			Guard.ArgumentNotNull(typeInfo, "typeInfo");
			Guard.ArgumentNotNull(memberInfo, "memberInfo");
			bool result = false;
			if(typeInfo != null && memberInfo != null) {
				// Returns true only when the member is the type's default member and is not an
				// association.
				result = typeInfo.DefaultMember != null && typeInfo.DefaultMember == memberInfo && !memberInfo.IsAssociation;
			}
			return result;
		}
	}
	public class RequestGrantedCache {
		private Dictionary<object, bool> cacheIsGranted = new Dictionary<object, bool>();
		public void Clear() {
			cacheIsGranted.Clear();
		}
		public void Set(IPermissionRequest request, bool isGranted) {
			// Requests with equal hash objects share one entry, and a later Set overwrites the
			// earlier value.
			cacheIsGranted[request.GetHashObject()] = isGranted;
		}
		public bool TryGetValue(IPermissionRequest request, out bool isGranted) {
			if(cacheIsGranted.TryGetValue(request.GetHashObject(), out isGranted)) {
				return true;
			}
			return false;
		}
	}
}
