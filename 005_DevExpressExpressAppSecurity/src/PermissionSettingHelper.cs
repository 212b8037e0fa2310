/*
 * Extension methods that build up a role's security settings. They find or create a type
 * permission for a class and set its Read, Write, Create, Delete and Navigate states, attach
 * object and member permissions with criteria, or find or create a navigation permission for an
 * item path. Operations arrive as one semicolon-separated string, split with empty entries dropped
 * and matched case-sensitively against the SecurityOperations names, so "Read;;Write;" sets two
 * states and an empty string sets none. An unknown name throws after the names before it are
 * already applied. Set methods clear a type permission's states first, while Add methods keep the
 * states not named.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Security {
	public static class PermissionSettingHelper {
		public static IPermissionPolicyTypePermissionObject FindFirstTypePermission<T>(this IPermissionPolicyRole role) where T : class {
			return FindFirstTypePermission(role, typeof(T));
		}
		/// <summary>
		/// Matches TargetType exactly, so a permission on a base type is not returned for a derived
		/// type. Returns null when nothing matches.
		/// </summary>
		public static IPermissionPolicyTypePermissionObject FindFirstTypePermission(this IPermissionPolicyRole role, Type targetType) {
			return role.TypePermissions.FirstOrDefault(p => p.TargetType == targetType);
		}
		public static IPermissionPolicyTypePermissionObject EnsureTypePermission<T>(this IPermissionPolicyRole role) where T : class {
			return EnsureTypePermission(role, typeof(T));
		}
		/// <summary>
		/// Creates through the role only when FindFirstTypePermission finds nothing for the exact
		/// type, and otherwise returns the existing permission.
		/// </summary>
		public static IPermissionPolicyTypePermissionObject EnsureTypePermission(this IPermissionPolicyRole role, Type targetType) {
			IPermissionPolicyTypePermissionObject typePermission = FindFirstTypePermission(role, targetType);
			if(typePermission == null) {
				typePermission = role.CreateTypePermissionObject(targetType);
			}
			return typePermission;
		}
		/// <summary>
		/// Only roles implementing INavigationPermissions can hold navigation permissions, and any
		/// other role throws NotSupportedException. Paths are compared with ordinal string
		/// equality, so "A/B" and "a/b" are distinct entries.
		/// </summary>
		public static IPermissionPolicyNavigationPermissionObject EnsureNavigationPermission(this IPermissionPolicyRole role, string itemPath) {
			if(role is INavigationPermissions) {
				var navigationPermissionHolder = (INavigationPermissions)role;
				var navigationPermission = navigationPermissionHolder.NavigationPermissions.FirstOrDefault(p => p.ItemPath == itemPath);
				if(navigationPermission == null) {
					navigationPermission = navigationPermissionHolder.CreateNavigationPermissionObject(itemPath);
				}
				return navigationPermission;
			}
			throw new NotSupportedException(string.Format("Role doesn't implement interface: {0}", typeof(INavigationPermissions).ToString()));
		}
		/// <summary>
		/// Overwrites the navigation state of an existing permission for the path, and passing null
		/// clears it.
		/// </summary>
		public static IPermissionPolicyNavigationPermissionObject AddNavigationPermission(this IPermissionPolicyRole role, string itemPath, SecurityPermissionState? state) {
			var navigationPermission = EnsureNavigationPermission(role, itemPath);
			navigationPermission.NavigateState = state;
			return navigationPermission;
		}
		public static IPermissionPolicyTypePermissionObject SetTypePermission<T>(this IPermissionPolicyRole role, string operations, SecurityPermissionState? state) where T : class {
			return SetTypePermission(role, typeof(T), operations, state);
		}
		/// <summary>
		/// Every state is reset to null before the named operations are set, so
		/// SetTypePermission(role, type, "Read", Allow) leaves Write, Create, Delete and Navigate
		/// unset even if they were set before. If an operation name is invalid, the states are
		/// already cleared when the exception is thrown.
		/// </summary>
		public static IPermissionPolicyTypePermissionObject SetTypePermission(this IPermissionPolicyRole role, Type targetType, string operations, SecurityPermissionState? state) {
			IPermissionPolicyTypePermissionObject typePermissionObject = EnsureTypePermission(role, targetType);
			ClearTypePermissionObject(typePermissionObject);
			return SetTypePermissionCore(operations, state, typePermissionObject);
		}
		public static IPermissionPolicyTypePermissionObject AddTypePermission<T>(this IPermissionPolicyRole role, string operations, SecurityPermissionState? state) where T : class {
			return AddTypePermission(role, typeof(T), operations, state);
		}
		/// <summary>
		/// Only the named states change: adding "Write" to a type already granted "Read" keeps the
		/// Read state.
		/// </summary>
		public static IPermissionPolicyTypePermissionObject AddTypePermission(this IPermissionPolicyRole role, Type targetType, string operations, SecurityPermissionState? state) {
			IPermissionPolicyTypePermissionObject typePermissionObject = EnsureTypePermission(role, targetType);
			return SetTypePermissionCore(operations, state, typePermissionObject);
		}
		public static IPermissionPolicyObjectPermissionsObject AddObjectPermission(this IPermissionPolicyRole role, Type type, string operations, string criteria, SecurityPermissionState? state) {
			IPermissionPolicyTypePermissionObject typePermissionObject = EnsureTypePermission(role, type);
			return AddObjectPermission(typePermissionObject, operations, criteria, state);
		}
		/// <summary>
		/// Each call creates a new object permission, even when the same criteria already exist on
		/// the type. Create is rejected here with ArgumentOutOfRangeException, because only Read,
		/// Write, Delete and Navigate map to states of an object permission.
		/// </summary>
		public static IPermissionPolicyObjectPermissionsObject AddObjectPermission(this IPermissionPolicyTypePermissionObject typePermission, string operations, string criteria, SecurityPermissionState? State) {
			IPermissionPolicyObjectPermissionsObject permission = typePermission.CreateObjectPermission();
			permission.Criteria = criteria;
			// A null operations string throws NullReferenceException at this call.
			var operationsList = operations.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach(string item in operationsList) {
				switch(item) {
					case SecurityOperations.Read: permission.ReadState = State; break;
					case SecurityOperations.Write: permission.WriteState = State; break;
					case SecurityOperations.Delete: permission.DeleteState = State; break;
					case SecurityOperations.Navigate: permission.NavigateState = State; break;
					default: throw new ArgumentOutOfRangeException("operations", item, "The '" + item + "' value of the 'operations' parameter is incorrect in this context." +
								"Only the Read, Write, Delete and Navigate operations can be granted by an object permission.");
				}
			}
			return permission;
		}
		public static IPermissionPolicyObjectPermissionsObject AddObjectPermission<T>(this IPermissionPolicyRole role, string operations, string criteria, SecurityPermissionState? state) where T : class {
			return AddObjectPermission(role, typeof(T), operations, criteria, state);
		}
		public static IPermissionPolicyMemberPermissionsObject AddMemberPermission<T>(this IPermissionPolicyRole role, string operations, string members, string criteria, SecurityPermissionState? State) where T : class {
			return AddMemberPermission(role, typeof(T), operations, members, criteria, State);
		}
		public static IPermissionPolicyMemberPermissionsObject AddMemberPermission(this IPermissionPolicyRole role, Type type, string operations, string members, string criteria, SecurityPermissionState? State) {
			IPermissionPolicyTypePermissionObject typePermissionObject = EnsureTypePermission(role, type);
			return AddMemberPermission(typePermissionObject, operations, members, criteria, State);
		}
		/// <summary>
		/// Works like the object variant, but stores members as given and accepts only Read and
		/// Write.
		/// </summary>
		public static IPermissionPolicyMemberPermissionsObject AddMemberPermission(this IPermissionPolicyTypePermissionObject typePermission, string operations, string members, string criteria, SecurityPermissionState? State) {
			IPermissionPolicyMemberPermissionsObject permission = typePermission.CreateMemberPermission();
			permission.Criteria = criteria;
			permission.Members = members;
			var operationsList = operations.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach(string item in operationsList) {
				switch(item) {
					case SecurityOperations.Read: permission.ReadState = State; break;
					case SecurityOperations.Write: permission.WriteState = State; break;
					default: throw new ArgumentOutOfRangeException("operations", item, "The '" + item + "' value of the 'operations' parameter is incorrect in this context." +
						"Only the Read and Write operations can be granted by a member permission.");
				}
			}
			return permission;
		}
		public static void AddTypePermissionsRecursively<T>(this IPermissionPolicyRole role, string operations, SecurityPermissionState? state) {
			role.AddTypePermissionsRecursively(typeof(T), operations, state);
		}
		/// <summary>
		/// Applies the operations to every type from SecurityStrategy.GetSecuredTypes that equals
		/// targetType or derives from or implements it, so passing a base class covers each secured
		/// subclass. Because it uses AddTypePermission, existing states on those types are kept. A
		/// targetType that matches no secured type changes nothing.
		/// </summary>
		public static void AddTypePermissionsRecursively(this IPermissionPolicyRole role, Type targetType, string operations, SecurityPermissionState? state) {
		   Guard.ArgumentNotNull(targetType, "targetType");
			foreach(Type securedType in SecurityStrategy.GetSecuredTypes()) {
				if(targetType == securedType || targetType.IsAssignableFrom(securedType)) {
					role.AddTypePermission(securedType, operations, state);
				}
			}
		}
		/// <summary>
		/// States not named in operations are left as they were, and unknown names throw
		/// ArgumentException with no message.
		/// </summary>
		private static IPermissionPolicyTypePermissionObject SetTypePermissionCore(string operations, SecurityPermissionState? state, IPermissionPolicyTypePermissionObject typePermissionObject) {
			var operationsList = operations.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach(string @operation in operationsList) {
				switch(@operation) {
					case SecurityOperations.Read: typePermissionObject.ReadState = state; break;
					case SecurityOperations.Write: typePermissionObject.WriteState = state; break;
					case SecurityOperations.Create: typePermissionObject.CreateState = state; break;
					case SecurityOperations.Delete: typePermissionObject.DeleteState = state; break;
					case SecurityOperations.Navigate: typePermissionObject.NavigateState = state; break;
					default:
						throw new ArgumentException();
				}
			}
			return typePermissionObject;
		}
		private static void ClearTypePermissionObject(IPermissionPolicyTypePermissionObject typePermissionObject) {
			typePermissionObject.ReadState = null;
			typePermissionObject.WriteState = null;
			typePermissionObject.CreateState = null;
			typePermissionObject.DeleteState = null;
			typePermissionObject.NavigateState = null;
		}
	}
}
