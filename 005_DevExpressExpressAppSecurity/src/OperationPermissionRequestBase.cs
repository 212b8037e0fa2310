using System;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// A request for one operation. Two requests with equal hash objects share one cached result.
    /// </summary>
    public abstract class OperationPermissionRequestBase : IPermissionRequest {
        protected OperationPermissionRequestBase(string operation) {
            Guard.ArgumentNotNullOrEmpty(operation, "operation");
            Operation = operation;
        }
        public string Operation { get; private set; }
        public abstract object GetHashObject();
    }
    /// <summary>
    /// Asks whether the user is an administrator. All such requests are equal.
    /// </summary>
    public class AdministrativePermissionRequest : IPermissionRequest {
        public object GetHashObject() {
            return GetType();
        }
    }
    /// <summary>
    /// Asks whether the user may edit the application model. All such requests are equal.
    /// </summary>
    public class ModelOperationPermissionRequest : IPermissionRequest {
        public object GetHashObject() {
            return GetType();
        }
    }
}
