/*
 * Flattens security users, roles and permission providers into lists of operation permission
 * objects, and wraps those lists in permission dictionaries or per-role groups. For a policy user,
 * each role is expanded in turn. A role expands into its fixed role-level permissions, then its
 * type permission objects, then its navigation items. Each type permission object expands further
 * into its member and object permission objects. At every level one permission is emitted per
 * operation whose state is non-null, with Allow mapped to granted and any other state to denied.
 * Missing owners or target types produce a tracer warning instead of permissions. The public
 * overloads that take object test the argument's runtime type in a fixed order, and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security {
	public static class PermissionsExtractor {
		/// <summary>
		/// The list is built in a fixed order: the policy permission, the optional administrator
		/// and model-edit flags, the role name, then type permissions, then navigation permissions.
		/// For example, an administrative role that can edit the model and has no type or
		/// navigation entries yields exactly four permissions. Every role yields at least the
		/// policy and role-name entries.
		/// </summary>
		private static IEnumerable<IOperationPermission> GetPermissionsFromRole(IPermissionPolicyRole role) {
			List<IOperationPermission> permissions = new List<IOperationPermission>();
			permissions.Add(new PermissionPolicy(role.PermissionPolicy, role.Name));
			if(role.IsAdministrative) {
				permissions.Add(new IsAdministratorPermission());
			}
			if(role.CanEditModel) {
				permissions.Add(new ModelOperationPermission());
			}
			permissions.Add(new RoleNameOperationPermission(role.Name));
			foreach(IPermissionPolicyTypePermissionObject typePermissionObject in role.TypePermissions) {
				permissions.AddRange(GetPermissionsFromTypePermissionObject(typePermissionObject));
			}
			// Navigation entries are read only from roles that also implement
			// INavigationPermissions; any other role contributes no navigation permissions.
			if(role is INavigationPermissions) {
				foreach(IPermissionPolicyNavigationPermissionObject navigationPermissionObject in ((INavigationPermissions)role).NavigationPermissions) {
				   permissions.AddRange(GetPermissionsFromNavigationPermissionObject(navigationPermissionObject));
				}
			}
			return permissions;
		}
		/// <summary>
		/// Returns at most one permission. It returns an empty list unless the owning role casts to
		/// ISecurityRole and both ItemPath and NavigateState are set.
		/// </summary>
		private static IEnumerable<IOperationPermission> GetPermissionsFromNavigationPermissionObject(
			  IPermissionPolicyNavigationPermissionObject navigationPermissionObject) {
			List<IOperationPermission> permissions = new List<IOperationPermission>();
			ISecurityRole role = navigationPermissionObject.Role as ISecurityRole;
			if(role != null && navigationPermissionObject.ItemPath != null) {
				if(navigationPermissionObject.NavigateState != null) {
					// NavigateState Allow produces a granted permission and any other non-null
					// state a denied one. A null state means nothing was set, so nothing is
					// emitted.
					permissions.Add(new NavigationOperationStatePermission(navigationPermissionObject.ItemPath,
						(navigationPermissionObject.NavigateState == SecurityPermissionState.Allow), role.Name));
				}
			}
			return permissions;
		}
		/// <summary>
		/// The type-level state permissions need a Role for their role name. Nested member and
		/// object permissions are still expanded when Role is null, because those helpers read the
		/// role from their own owner.
		/// </summary>
		private static IEnumerable<IOperationPermission> GetPermissionsFromTypePermissionObject(
			  IPermissionPolicyTypePermissionObject typePermissionObject) {
			List<IOperationPermission> permissions = new List<IOperationPermission>();
			Type type = typePermissionObject.TargetType;
			if(type != null) {
				if(typePermissionObject.Role != null) {
					string roleName = typePermissionObject.Role.Name;
					// Each of the five operations is handled on its own. For example, ReadState
					// Allow, WriteState Deny and the rest null give two permissions: Read granted
					// and Write denied.
					if(typePermissionObject.ReadState != null) {
						permissions.Add(new TypeOperationStatePermission(type, SecurityOperations.Read,
							roleName, (typePermissionObject.ReadState == SecurityPermissionState.Allow)));
					}
					if(typePermissionObject.WriteState != null) {
						permissions.Add(new TypeOperationStatePermission(type, SecurityOperations.Write,
							roleName, (typePermissionObject.WriteState == SecurityPermissionState.Allow)));
					}
					if(typePermissionObject.CreateState != null) {
						permissions.Add(new TypeOperationStatePermission(type, SecurityOperations.Create,
							roleName, (typePermissionObject.CreateState == SecurityPermissionState.Allow)));
					}
					if(typePermissionObject.DeleteState != null) {
						permissions.Add(new TypeOperationStatePermission(type, SecurityOperations.Delete,
							roleName, (typePermissionObject.DeleteState == SecurityPermissionState.Allow)));
					}
					if(typePermissionObject.NavigateState != null) {
						permissions.Add(new TypeOperationStatePermission(type, SecurityOperations.Navigate,
							roleName, (typePermissionObject.NavigateState == SecurityPermissionState.Allow)));
					}
				}
				// Nested permissions are appended after the type-level ones, member permissions
				// first and then object permissions.
				foreach(IPermissionPolicyMemberPermissionsObject memberPermissionsObject in typePermissionObject.MemberPermissions) {
					permissions.AddRange(GetPermissionsFromMemberPermissionsObject(memberPermissionsObject));
				}
				foreach(IPermissionPolicyObjectPermissionsObject objectPermissionsObject in typePermissionObject.ObjectPermissions) {
					permissions.AddRange(GetPermissionsFromObjectPermissionsObject(objectPermissionsObject));
				}
			}
			else {
				// With no TargetType, nothing is emitted for this entry, not even its nested
				// member or object permissions; only the warning is logged.
				Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: TargetType is null. {0} class", typePermissionObject.GetType());
			}
			return permissions;
		}
		/// <summary>
		/// Object-level permissions cover Read, Write, Delete and Navigate; there is no Create at
		/// this level. The Criteria string is passed through unchanged to each permission, and the
		/// target type and role name come from the owning type permission object.
		/// </summary>
		private static IEnumerable<ObjectOperationStatePermission> GetPermissionsFromObjectPermissionsObject(
			  IPermissionPolicyObjectPermissionsObject objectPermissionsObject) {
			List<ObjectOperationStatePermission> permissions = new List<ObjectOperationStatePermission>();
			IPermissionPolicyTypePermissionObject owner = objectPermissionsObject.TypePermissionObject;
			if(owner == null) {
				Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: Owner property returns null. {0} class", objectPermissionsObject.GetType());
			}
			else {
				// A missing target type on the owner stops the whole entry, so no operation gets a
				// permission.
				if(objectPermissionsObject.TypePermissionObject.TargetType == null) {
					Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: Owner.TargetType property returns null. {0} class", objectPermissionsObject.GetType());
				}
				else {
					Type targetType = owner.TargetType;
					string criteria = objectPermissionsObject.Criteria;
					string roleName = owner.Role.Name;
					if(objectPermissionsObject.ReadState != null) {
						permissions.Add(new ObjectOperationStatePermission(targetType, criteria, SecurityOperations.Read,
							roleName, (objectPermissionsObject.ReadState == SecurityPermissionState.Allow)));
					}
					if(objectPermissionsObject.WriteState != null) {
						permissions.Add(new ObjectOperationStatePermission(targetType, criteria, SecurityOperations.Write,
							roleName, (objectPermissionsObject.WriteState == SecurityPermissionState.Allow)));
					}
					if(objectPermissionsObject.DeleteState != null) {
						permissions.Add(new ObjectOperationStatePermission(targetType, criteria, SecurityOperations.Delete,
							roleName, (objectPermissionsObject.DeleteState == SecurityPermissionState.Allow)));
					}
					if(objectPermissionsObject.NavigateState != null) {
						permissions.Add(new ObjectOperationStatePermission(targetType, criteria, SecurityOperations.Navigate,
							roleName, (objectPermissionsObject.NavigateState == SecurityPermissionState.Allow)));
					}
				}
			}
			return permissions;
		}
		/// <summary>
		/// Emits only Read and Write permissions, for the member list taken as one string. The kind
		/// of permission depends on whether a criteria string is present.
		/// </summary>
		private static IEnumerable<IOperationPermission> GetPermissionsFromMemberPermissionsObject(
			  IPermissionPolicyMemberPermissionsObject memberPermissionsObject) {
			IList<IOperationPermission> permissions = new List<IOperationPermission>();
			IPermissionPolicyTypePermissionObject owner = memberPermissionsObject.TypePermissionObject;
			// The null checks let these values be read before the owner is validated; they are
			// only used in the branch where owner is non-null.
			Type targetType = owner != null ? owner.TargetType : null;
			string roleName = owner != null ? owner.Role.Name : null;
			string criteria = memberPermissionsObject.Criteria;
			string members = memberPermissionsObject.Members;
			SecurityPermissionState? reads = memberPermissionsObject.ReadState;
			SecurityPermissionState? writes = memberPermissionsObject.WriteState;
			if(owner == null) {
				Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: Owner property returns null. {0} class", memberPermissionsObject.GetType());
			}
			else {
				if(targetType == null) {
					Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: Owner.TargetType property returns null. {0} class", memberPermissionsObject.GetType());
				}
				else {
					// A null or empty Members string means no member is named, so only a warning
					// is logged.
					if(string.IsNullOrEmpty(members)) {
						Tracing.Tracer.LogWarning("Cannot create OperationPermission objects: Members property returns null or empty string. {0} class", memberPermissionsObject.GetType());
					}
					else {
						// With an empty criteria, ReadState Allow yields one
						// MemberOperationStatePermission for Read, granted. The same entry with a
						// non-empty criteria yields a MemberCriteriaOperationStatePermission that
						// also carries the criteria.
						if(string.IsNullOrEmpty(criteria)) {
							if(reads != null) {
								permissions.Add(new MemberOperationStatePermission(targetType, members, SecurityOperations.Read,
									roleName, (reads == SecurityPermissionState.Allow)));
							}
							if(writes != null) {
								permissions.Add(new MemberOperationStatePermission(targetType, members, SecurityOperations.Write,
									roleName, (writes == SecurityPermissionState.Allow)));
							}
						}
						else {
							if(reads != null) {
								permissions.Add(new MemberCriteriaOperationStatePermission(targetType, members, criteria, SecurityOperations.Read,
									roleName, (reads == SecurityPermissionState.Allow)));
							}
							if(writes != null) {
								permissions.Add(new MemberCriteriaOperationStatePermission(targetType, members, criteria, SecurityOperations.Write,
									roleName, (writes == SecurityPermissionState.Allow)));
							}
						}
					}
				}
			}
			return permissions;
		}
		/// <summary>
		/// Collection for generic providers is left entirely to
		/// OperationPermissionProviderHelper.CollectPermissionsRecursive.
		/// </summary>
		public static IEnumerable<IOperationPermission> GetPermissions(IOperationPermissionProvider permissionsProvider) {
			return OperationPermissionProviderHelper.CollectPermissionsRecursive(permissionsProvider);
		}
		/// <summary>
		/// Concatenates the per-role lists in the order user.Roles yields them, without removing
		/// duplicates, so two roles granting the same thing both appear. A null user is rejected by
		/// the guard.
		/// </summary>
		public static IEnumerable<IOperationPermission> GetPermissions(IPermissionPolicyUser user) {
			Guard.ArgumentNotNull(user, "user");
			List<IOperationPermission> permissions = new List<IOperationPermission>();
			foreach(IPermissionPolicyRole role in user.Roles) {
				permissions.AddRange(GetPermissionsFromRole(role));
			}
			return permissions;
		}
		/// <summary>
		/// The policy-user test runs first, so an object implementing both interfaces is expanded
		/// through its roles. An object implementing neither gets null rather than an empty
		/// dictionary.
		/// </summary>
		public static IPermissionDictionary GetPermissionDictionaryFromUser(object user) {
			if(user is IPermissionPolicyUser) {
				return GetPermissionDictionary((IPermissionPolicyUser)user);
			}
			if(user is IOperationPermissionProvider) {
				return GetPermissionDictionary((IOperationPermissionProvider)user);
			}
			return null;
		}
		public static IPermissionDictionary GetPermissionDictionary(IOperationPermissionProvider permissionsProvider) {
			return new PermissionDictionary(GetPermissions(permissionsProvider));
		}
		public static IPermissionDictionary GetPermissionDictionary(IEnumerable<IOperationPermission> permissionsProvider) {
			return new PermissionDictionary(permissionsProvider);
		}
		public static IPermissionDictionary GetPermissionDictionary(IPermissionPolicyUser permissionsProvider) {
			return new PermissionDictionary(GetPermissions(permissionsProvider));
		}
		/// <summary>
		/// Merges the groups into one flat sequence before building the dictionary, so the grouping
		/// itself is not kept.
		/// </summary>
		public static IPermissionDictionary GetPermissionDictionary(IEnumerable<IEnumerable<IOperationPermission>> permissions) {
			return new PermissionDictionary(permissions.SelectMany(p => p));
		}
		/// <summary>
		/// Tests for a policy user, then a permission provider, then a role, and the first match
		/// wins. Any other non-null object gets an empty list; null is rejected by the guard.
		/// </summary>
		public static IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(object permissionsProvider) {
			Guard.ArgumentNotNull(permissionsProvider, "permissionsProvider");
			if(permissionsProvider is IPermissionPolicyUser) {
				return GetPermissionsGroupedByRole((IPermissionPolicyUser)permissionsProvider);
			}
			if(permissionsProvider is IOperationPermissionProvider) {
				return GetPermissionsGroupedByRole((IOperationPermissionProvider)permissionsProvider);
			}
			if(permissionsProvider is IPermissionPolicyRole) {
				return GetPermissionsGroupedByRole((IPermissionPolicyRole)permissionsProvider);
			}
			return new List<IEnumerable<IOperationPermission>>();
		}
		/// <summary>
		/// Produces one inner list per role, in role order. Each inner list is non-empty because
		/// every role contributes at least its policy and role-name permissions.
		/// </summary>
		public static IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(IPermissionPolicyUser permissionsProvider) {
			List<IEnumerable<IOperationPermission>> permissions = new List<IEnumerable<IOperationPermission>>();
			foreach(IPermissionPolicyRole role in permissionsProvider.Roles) {
				permissions.Add(GetPermissionsFromRole(role));
			}
			return permissions;
		}
		/// <summary>
		/// A provider has no role structure here, so all of its permissions form a single group.
		/// </summary>
		public static IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(IOperationPermissionProvider permissionsProvider) {
			return new List<IEnumerable<IOperationPermission>>{GetPermissions(permissionsProvider)};
		}
		public static IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(IPermissionPolicyRole permissionsProvider) {
			return new List<IEnumerable<IOperationPermission>>{GetPermissionsFromRole(permissionsProvider)};
		}
		/// <summary>
		/// Regroups a flat list by RoleName. Permissions that are not state permissions are
		/// dropped, and groups appear in the order their role name first occurs. For example,
		/// entries for roles A, B, A give two groups, [A, A] then [B]. Permissions with a null
		/// RoleName form their own group.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), 
		 Browsable(false)]
		public static IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(IEnumerable<IOperationPermission> permissions) {
			List<IEnumerable<IOperationPermission>> result = new List<IEnumerable<IOperationPermission>>();
			List<IOperationStatePermission> statePermissions = ConvertToStatePermissions(permissions);
			foreach(IGrouping<string, IOperationStatePermission> group in statePermissions.GroupBy(p => p.RoleName)) {
				List<IOperationPermission> current = new List<IOperationPermission>();
				foreach(IOperationStatePermission statePermission in group) {
					// Casting back drops state permissions that are not also operation
					// permissions. A group left with none of them is then skipped, so no empty
					// group is returned.
					IOperationPermission permission = statePermission as IOperationPermission;
					if(permission != null) {
						current.Add(permission);
					}
				}
				if(current.Count > 0) {
					result.Add(current);
				}
			}
			return result;
		}
		/// <summary>
		/// Keeps only the entries that implement IOperationStatePermission, preserving their order.
		/// </summary>
		private static List<IOperationStatePermission> ConvertToStatePermissions(IEnumerable<IOperationPermission> permissions) {
			List<IOperationStatePermission> result = new List<IOperationStatePermission>();
			foreach(IOperationPermission permission in permissions) {
				IOperationStatePermission statePermission = permission as IOperationStatePermission;
				if(statePermission != null) {
					result.Add(statePermission);
				}
			}
			return result;
		}
	}
}
