/*
 * Keeps a filtered list of operation permissions and answers queries by permission interface. A
 * query can be narrowed by operation and by how the permission's object type relates to a target
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// A list of permissions searched by permission class, by target type and operation.
    /// </summary>
    public class PermissionDictionary : IPermissionDictionary {
        private readonly List<IOperationPermission> permissions;
        public PermissionDictionary(IEnumerable<IOperationPermission> permissions) {
            // Null permissions are dropped once here, so queries never see them; a null source
            // gives an empty dictionary.
            this.permissions = permissions != null ? permissions.Where(p => p != null).ToList() : new List<IOperationPermission>();
        }
        public T FindFirst<T>() where T : IOperationPermission {
            return GetPermissions<T>().FirstOrDefault();
        }
        public IEnumerable<T> GetPermissions<T>() where T : IOperationPermission {
            return permissions.OfType<T>();
        }
        public T FindFirst<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission {
            return GetPermissions<T>(targetObjectType, operation).FirstOrDefault();
        }
        public IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission {
            // The two-argument overloads use exact type equality.
            return GetPermissions<T>(targetObjectType, operation, CompareTypeMode.Equals);
        }
        /// <summary>
        /// Equals: the permission is for this very type. IsAssignable: also permissions for its
        /// base types and interfaces. IsAssignableOrInstance: also permissions for its descendants.
        /// </summary>
        public IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation, CompareTypeMode compareTypeMode) where T : ITypeOperationPermission {
            // Operation names are compared with ordinal, case-sensitive equality.
            return GetPermissions<T>().Where(p => p.Operation == operation && IsTypeMatch(p.ObjectType, targetObjectType, compareTypeMode));
        }
        private static bool IsTypeMatch(Type permissionType, Type targetType, CompareTypeMode compareTypeMode) {
            if(permissionType == null || targetType == null) {
                // Only a null permission type with a null target matches; a null on just one side
                // never matches.
                return permissionType == targetType;
            }
            switch(compareTypeMode) {
                case CompareTypeMode.IsAssignable:
                    return permissionType.IsAssignableFrom(targetType);
                case CompareTypeMode.IsAssignableOrInstance:
                    // Example with Employee deriving from Person: a Person permission matches an
                    // Employee target in both assignable modes, while an Employee permission
                    // matches a Person target only in this mode.
                    return permissionType.IsAssignableFrom(targetType) || targetType.IsAssignableFrom(permissionType);
                // Equals and any other mode value land here.
                default:
                    return permissionType == targetType;
            }
        }
    }
}
