/*
 * Validates and stores the operation name shared by the type-based permissions, checking it
 * against the list each subclass returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security {
    [Serializable]
    public abstract class OperationPermissionBase : IOperationPermission {
        public OperationPermissionBase(string operation) {
            Guard.ArgumentNotNullOrEmpty(operation, nameof(operation));
            // This virtual call runs before the subclass constructor body, so overrides return
            // constant lists. The comparison is ordinal, so "Write" passes and "write" throws.
            if(!GetSupportedOperations().Contains(operation)) {
                throw Guard.CreateArgumentOutOfRangeException(operation, "operation");
            }
            this.Operation = operation;
        }
        public string Operation { get; private set; }
        public abstract IList<string> GetSupportedOperations();
    }
}
