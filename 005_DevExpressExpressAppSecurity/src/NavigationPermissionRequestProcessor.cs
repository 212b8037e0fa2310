/*
 * Decides whether a navigation item may be shown. It checks the requested item path against each
 * role's navigation permissions, then falls back to a type-based Navigate check, and finally to
 * the roles' default policy. IsGranted casts the request and passes it to IsGrantedCore. That
 * method tries descendant grants, then exact-path permissions, then nearest-ancestor permissions,
 * and stops at the first step that yields Allow or Deny instead of NotContainPermissions. Each
 * step re-enumerates the per-role permission sequences on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Security {
	public class NavigationPermissionRequestProcessor : IPermissionRequestProcessor {
		private const bool UseCacheDefaulValue = false;
		/// <summary>
		/// One inner sequence per role: the conflict rules below weigh permissions within a role
		/// first, then across roles.
		/// </summary>
		private IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole;
		private IPermissionRequestProcessor permissionRequestProcessor;
		/// <summary>
		/// When true, an item path that no navigation permission covers is checked as a Navigate
		/// operation on the request's target type.
		/// </summary>
		private bool supportNavigationPermissionsForTypes;
		[DefaultValue(false), Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true)]
		public static bool UseCache { get; set; }
		static NavigationPermissionRequestProcessor() {
			UseCache = UseCacheDefaulValue;
		}
		public NavigationPermissionRequestProcessor(IPermissionRequestProcessor permissionRequestProcessor, IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole, bool supportCompatibilityWithOldNavigationSystem) {
			Guard.ArgumentNotNull(permissionRequestProcessor, "permissionRequestProcessor");
			this.permissionRequestProcessor = permissionRequestProcessor;
			this.permissionsGroupedByRole = permissionsGroupedByRole;
			this.supportNavigationPermissionsForTypes = supportCompatibilityWithOldNavigationSystem;
		}
		public NavigationPermissionRequestProcessor(IPermissionRequestProcessor permissionRequestProcessor, IPermissionPolicyUser permissionsProvider, bool supportCompatibilityWithOldNavigationSystem)
			: this(permissionRequestProcessor, PermissionsExtractor.GetPermissionsGroupedByRole(permissionsProvider), supportCompatibilityWithOldNavigationSystem) {
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
			// Any other request type makes this cast throw InvalidCastException.
			var request = (NavigationPermissionRequest)permissionRequest;
			return IsGrantedCore(request);
		}
		/// <summary>
		/// Allows a path when some role grants a descendant of it, such as "A" with a granted
		/// "A/B", so a parent stays reachable for its permitted children. A granted descendant is
		/// ignored if the same role also denies that exact path. A null or empty path returns
		/// NotContainPermissions.
		/// </summary>
		private SecurityPermissionStateResult IsGrantedAsParent(string itemPath) {
			var result = SecurityPermissionStateResult.NotContainPermissions;
			if(!string.IsNullOrEmpty(itemPath)) {
				foreach(var rolePermissions in permissionsGroupedByRole) {
					var itemPermissions = rolePermissions.OfType<NavigationOperationStatePermission>().Where(p => IsParentItem(itemPath, p.ItemPath));
					foreach(var navigationPermission in itemPermissions.Where(p => p.IsGranted)) {
						if(!itemPermissions.Any(p => p.ItemPath == navigationPermission.ItemPath && !p.IsGranted)) {
							result = SecurityPermissionStateResult.Allow;
							break;
						}
					}
				}
			}
			return result;
		}
		private SecurityPermissionStateResult IsGrantedByParents(string itemPath) {
			var result = SecurityPermissionStateResult.NotContainPermissions;
			if(!string.IsNullOrEmpty(itemPath)) {
				foreach(var rolePermissions in permissionsGroupedByRole) {
					var navigationPermissions = rolePermissions.OfType<NavigationOperationStatePermission>();
					// Ordering by length and taking the last entry picks the nearest ancestor: for
					// "A/B/C" with permissions on "A" and "A/B", "A/B" wins.
					var lastPermission = navigationPermissions.Where(p => IsParentItem(p.ItemPath, itemPath)).OrderBy(p => p.ItemPath.Length).LastOrDefault();
					if(lastPermission != null) {
						var itemPermissions = navigationPermissions.Where(p => p.ItemPath == lastPermission.ItemPath);
						// Two or more permissions on that ancestor, with any of them denied, count
						// as Deny even if another grants.
						if(itemPermissions.Count() > 1 && itemPermissions.Any(p => !p.IsGranted)) {
							result = SecurityPermissionStateResult.Deny;
						}
						else if(lastPermission.IsGranted) {
							result = SecurityPermissionStateResult.Allow;
							// A grant ends the search over roles, while a Deny stays only until a
							// later role grants.
							break;
						}
						else {
							result = SecurityPermissionStateResult.Deny;
						}
					}
					// A granted descendant still lets the item through here, without the same-path
					// denial check that IsGrantedAsParent applies.
					if(result != SecurityPermissionStateResult.Allow) {
						if(navigationPermissions.Where(p => IsParentItem(itemPath, p.ItemPath)).Any(p => p.IsGranted)) {
							result = SecurityPermissionStateResult.Allow;
						}
					}
				}
			}
			return result;
		}
		private static bool IsParentItem(string parentItemPath, string childItemPath) {
			// Appending "/" keeps "A/BC" from counting as a child of "A/B". The comparison is
			// ordinal and case-sensitive, and a path is never its own parent.
			return childItemPath.StartsWith(parentItemPath + "/", StringComparison.Ordinal);
		}
		/// <summary>
		/// Merges all roles' permissions into one dictionary for the wrapped processor. A null
		/// target type yields Allow, so the default policy is then not consulted.
		/// </summary>
		private SecurityPermissionStateResult IsGrantedResultByNativeProcessor(Type targetType, object targetObject, IObjectSpace objectSpace) {
			var result = SecurityPermissionStateResult.NotContainPermissions;
			if(targetType != null) {
				ServerPermissionRequest serverPermissionRequest = new ServerPermissionRequest(targetType, targetObject, null, SecurityOperations.Navigate, new SecurityExpressionEvaluator(objectSpace),
				new PermissionDictionary(permissionsGroupedByRole.SelectMany(p => p)));
				result = permissionRequestProcessor.IsGranted(serverPermissionRequest) ? SecurityPermissionStateResult.Allow : SecurityPermissionStateResult.Deny;
			}
			else {
				result = SecurityPermissionStateResult.Allow;
			}
			return result;
		}
		private SecurityPermissionStateResult IsGrantedResultByItemPath(string itemPath) {
			var result = SecurityPermissionStateResult.NotContainPermissions;
			if(!string.IsNullOrEmpty(itemPath)) {
				var permissionsByRoles = permissionsGroupedByRole.Select(p => p.OfType<NavigationOperationStatePermission>().Where(sp => sp.ItemPath == itemPath));
				result = ProcessConflict(permissionsByRoles);
			}
			return result;
		}
		/// <summary>
		/// Within a role, one denial makes that role Deny and stops its scan, and a role whose
		/// permissions are all granted makes the result Allow and ends the loop. For example, role
		/// one [grant, deny] gives Deny, then role two [grant] gives Allow. A role with no matching
		/// permissions leaves the previous role's result unchanged.
		/// </summary>
		private SecurityPermissionStateResult ProcessConflict(IEnumerable<IEnumerable<NavigationOperationStatePermission>> permissionsByRoles) {
			var result = SecurityPermissionStateResult.NotContainPermissions;
			foreach(var permissionsByRole in permissionsByRoles) {
				foreach(var navigationPermission in permissionsByRole) {
					if(navigationPermission.IsGranted) {
						result = SecurityPermissionStateResult.Allow;
					}
					else {
						result = SecurityPermissionStateResult.Deny;
						break;
					}
				}
				if(result == SecurityPermissionStateResult.Allow) {
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Order matters: a descendant grant beats an exact-path denial, and an exact-path
		/// permission beats anything inherited from an ancestor.
		/// </summary>
		protected virtual bool IsGrantedCore(NavigationPermissionRequest request) {
			Guard.ArgumentNotNull(request, "request");
			var isGranted = IsGrantedAsParent(request.ItemPath);
			if(isGranted == SecurityPermissionStateResult.NotContainPermissions) {
				isGranted = IsGrantedResultByItemPath(request.ItemPath);
			}
			if(isGranted == SecurityPermissionStateResult.NotContainPermissions) {
				isGranted = IsGrantedByParents(request.ItemPath);
			}
			if(supportNavigationPermissionsForTypes && isGranted == SecurityPermissionStateResult.NotContainPermissions) {
				isGranted = IsGrantedResultByNativeProcessor(request.TargetType, request.TargetObject, request.ObjectSpace);
			}
			return IsGrantedByPolicy(isGranted);
		}
		private bool IsGrantedByPolicy(SecurityPermissionStateResult securityPermissionStateResult) {
			var result = false;
			switch(securityPermissionStateResult) {
				case SecurityPermissionStateResult.Allow:
					result = true;
					break;
				case SecurityPermissionStateResult.Deny:
					result = false;
					break;
				case SecurityPermissionStateResult.NotContainPermissions:
					result = IsGrantedByPolicy();
					break;
			}
			return result;
		}
		private bool IsGrantedByPolicy() {
			var result = false;
			switch(GetPermissionPolicy()) {
				case SecurityPermissionPolicy.AllowAllByDefault:
					result = true;
					break;
				case SecurityPermissionPolicy.DenyAllByDefault:
					result = false;
					break;
				// A read-only default still permits navigation.
				case SecurityPermissionPolicy.ReadOnlyAllByDefault:
					result = true;
					break;
			}
			return result;
		}
		/// <summary>
		/// With no PermissionPolicy entries, the default is DenyAllByDefault. If all entries agree,
		/// their policy is used. Otherwise AllowAllByDefault wins over ReadOnlyAllByDefault, which
		/// wins over DenyAllByDefault, so one permissive role is enough.
		/// </summary>
		private SecurityPermissionPolicy GetPermissionPolicy() {
			var res = SecurityPermissionPolicy.DenyAllByDefault;
			List<SecurityPermissionPolicy> permissionPolicies = permissionsGroupedByRole.SelectMany(p => p).OfType<PermissionPolicy>().Select(p => p.SecurityPermissionPolicy).ToList();
			if(permissionPolicies != null && permissionPolicies.Count > 0) {
				if(permissionPolicies.All(p => p == permissionPolicies[0])) {
					res = permissionPolicies[0];
				}
				else if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.AllowAllByDefault)) {
					res = SecurityPermissionPolicy.AllowAllByDefault;
				}
				else if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.ReadOnlyAllByDefault)) {
					res = SecurityPermissionPolicy.ReadOnlyAllByDefault;
				}
				else {
					res = SecurityPermissionPolicy.DenyAllByDefault;
				}
			}
			return res;
		}
	}
}
