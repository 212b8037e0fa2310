/*
 * Looks up permissions by their type, optionally narrowed to a target object type and operation.
 * FindFirst returns one match and GetPermissions returns all matches. One overload also takes a
 * CompareTypeMode.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Security {
    public interface IPermissionDictionary {
        T FindFirst<T>() where T : IOperationPermission;
        IEnumerable<T> GetPermissions<T>() where T : IOperationPermission; 
        T FindFirst<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission;
        IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation) where T : ITypeOperationPermission; 
        IEnumerable<T> GetPermissions<T>(Type targetObjectType, string operation, CompareTypeMode compareTypeMode) where T : ITypeOperationPermission; 
    }
}
