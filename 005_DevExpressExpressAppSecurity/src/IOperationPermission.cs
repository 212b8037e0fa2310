/*
 * Declares the permission interfaces keyed by operation and object type, and gathers every
 * permission reachable from a provider through its children.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Security {
    public interface IOperationPermission {
        string Operation { get; }
    }
    public interface ITypeOperationPermission : IOperationPermission {
        Type ObjectType { get; }
    }
    public interface ITypeStatePermission : ITypeOperationPermission, IStatePermission { }
    public interface IObjectStatePermission : ITypeOperationPermission, IStatePermission, ICriteriaContainer { }
    public interface IMemberCriteriaStatePermission : IMemberStatePermission, ICriteriaContainer { }
    /// <summary>
    /// A user or role whose permissions are listed by the object itself (the permission-policy
    /// records are the other way). Children are collected recursively.
    /// </summary>
    public interface IOperationPermissionProvider {
        IEnumerable<IOperationPermission> GetPermissions();
        IEnumerable<IOperationPermissionProvider> GetChildren();
    }
    public static class OperationPermissionProviderHelper {
        public static IEnumerable<IOperationPermission> CollectPermissionsRecursive(IOperationPermissionProvider permissionProvider) {
            Guard.ArgumentNotNull(permissionProvider, "permissionProvider");
            var result = new List<IOperationPermission>();
            // The visited set lets each provider contribute only once, so cycles and a child
            // shared by two parents neither loop nor duplicate permissions.
            var visited = new HashSet<IOperationPermissionProvider>();
            var pending = new Stack<IOperationPermissionProvider>();
            pending.Push(permissionProvider);
            while(pending.Count > 0) {
                IOperationPermissionProvider current = pending.Pop();
                // Null entries are skipped, and so is any provider already seen.
                if(current == null || !visited.Add(current)) {
                    continue;
                }
                result.AddRange(current.GetPermissions() ?? new IOperationPermission[0]);
                // Null permission or child lists count as empty. Because a stack is used, the last
                // child is processed first: for A with children B then C, the result lists A's,
                // then C's, then B's permissions.
                foreach(IOperationPermissionProvider child in current.GetChildren() ?? new IOperationPermissionProvider[0]) {
                    pending.Push(child);
                }
            }
            return result;
        }
    }
}
