/*
 * Wraps a PermissionDictionary that is built only on first use, either from a fixed permission
 * sequence or from the permissions collected recursively from a provider. Each query member
 * forwards to that inner dictionary. The first query pays the cost of collecting and indexing, and
 * later queries reuse the cached result.
 */
using System;
using System.Collections.Generic;
namespace DevExpress.ExpressApp.Security {
    public class DelayedIPermissionDictionary : IPermissionDictionary {
        private IOperationPermissionProvider permissionProvider;
        /// <summary>
        /// Each constructor sets only one source, so the provider is used whenever one was given
        /// and the sequence otherwise. After the first build the dictionary is kept, and the
        /// provider is not asked again.
        /// </summary>
        private PermissionDictionary InnerDictionary {
            get {
                if(innerDictionary == null) {
                    innerDictionary = new PermissionDictionary(
                        permissionProvider != null ? OperationPermissionProviderHelper.CollectPermissionsRecursive(permissionProvider) : permissions
                    );
                }
                return innerDictionary;
            }
        }
        private PermissionDictionary innerDictionary;
        private IEnumerable<IOperationPermission> permissions;
        /// <summary>
        /// The sequence is only stored here; it is handed to PermissionDictionary when the first
        /// query reaches InnerDictionary.
        /// </summary>
        public DelayedIPermissionDictionary(IEnumerable<IOperationPermission> permissions) {
            this.permissions = permissions;
        }
        public DelayedIPermissionDictionary(IOperationPermissionProvider permissionProvider) {
            this.permissionProvider = permissionProvider;
        }
        public T FindFirst<T>() where T : IOperationPermission {
            return InnerDictionary.FindFirst<T>();
        }
        public IEnumerable<T> GetPermissions<T>() where T : IOperationPermission {
            return InnerDictionary.GetPermissions<T>();
        }
        public T FindFirst<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission {
            return InnerDictionary.FindFirst<T>(targetObjectType, operation);
        }

        public IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission {
            return InnerDictionary.GetPermissions<T>(targetObjectType, operation);
        }

        public IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation, CompareTypeMode compareTypeMode) where T : ITypeOperationPermission {
            return InnerDictionary.GetPermissions<T>(targetObjectType, operation, compareTypeMode);
        }
    }
}
