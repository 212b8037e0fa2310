using DevExpress.ExpressApp.Utils;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Security {
    public class EmptySelectDataSecurity : ISelectDataSecurity, IRequestSecurity, ISecurityCriteriaProvider2 {
        public IList<string> GetObjectCriteria(System.Type type) {
            return new string[0];
        }
        public IList<string> GetMemberCriteria(System.Type type, string memberName) {
            return new string[0];
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            return true;
        }
        public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            Guard.ArgumentNotNull(permissionRequests, "permissionRequests");
            return permissionRequests.Select(p => IsGranted(p)).ToList();
        }
    }
    public class AnonymousSelectDataSecurity : ISelectDataSecurity, IRequestSecurity, ISecurityCriteriaProvider2 {
        private readonly IEnumerable<System.Type> allowedTypes;
        public AnonymousSelectDataSecurity() { }
        public AnonymousSelectDataSecurity(IEnumerable<System.Type> allowedTypes) {
            this.allowedTypes = allowedTypes;
        }
        public IList<string> GetObjectCriteria(System.Type type) {
            // A null allowed list and a type missing from the list both count as not allowed. With
            // no allowed types and a secured type, the method returns "1 = 0", which hides every
            // object of that type.
            if((allowedTypes?.Contains(type) != true) && SecurityStrategy.IsSecuredType(type)) {
                return new string[] { "1 = 0" };
            }
            return new string[0];
        }
        public IList<string> GetMemberCriteria(System.Type type, string memberName) {
            if((allowedTypes?.Contains(type) != true) && SecurityStrategy.IsSecuredType(type)) {
                return new string[] { "1 = 0" };
            }
            return new string[0];
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            // A NoCacheablePermissionRequest is a wrapper, so it is unwrapped first and the type
            // is read from the request it holds.
            IPermissionRequest request = (permissionRequest as NoCacheablePermissionRequest)?.permissionRequest ?? permissionRequest;
            var requestType = (request as IObjectTypePermissionRequest)?.ObjectType;
            var targetObject = (request as PermissionRequest)?.TargetObject;
            requestType = PermissionRequestProcessor.GetTypeToProcess(requestType, targetObject);
            // This mirrors the criteria check: a request is granted when its type is explicitly
            // allowed or when the type is not secured at all.
            return allowedTypes?.Contains(requestType) == true || !SecurityStrategy.IsSecuredType(requestType);
        }
        public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            Guard.ArgumentNotNull(permissionRequests, "permissionRequests");
            return permissionRequests.Select(p => IsGranted(p)).ToList();
        }
    }
}
