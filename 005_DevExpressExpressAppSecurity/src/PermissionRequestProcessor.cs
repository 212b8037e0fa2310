using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Security.Adapters;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// The optimized processor of server requests. For each role it asks the criteria processor
    /// for a criteria string: null allows, "1 = 0" denies, anything else is evaluated on the
    /// target object (a request without a target is allowed, since some objects may pass). The
    /// roles' answers are merged by RolesMergingMode.
    /// </summary>
    public class PermissionRequestProcessor : IPermissionRequestProcessor, ISecurityCriteriaProvider2 {
        private readonly IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole;
        private readonly SelectCriteriaProcessor criteriaProcessor;
        private readonly RolesMergingMode rolesMergingMode;
        private readonly Dictionary<Tuple<IEnumerable<IOperationPermission>, Type, Type, string, string>, string> criteriaCache = new Dictionary<Tuple<IEnumerable<IOperationPermission>, Type, Type, string, string>, string>();
        public PermissionRequestProcessor(IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole, SelectCriteriaProcessor criteriaProcessor)
            : this(permissionsGroupedByRole, criteriaProcessor, RolesMergingMode.GrantedInAnyRole) {
        }
        public PermissionRequestProcessor(IEnumerable<IEnumerable<IOperationPermission>> permissionsGroupedByRole, SelectCriteriaProcessor criteriaProcessor, RolesMergingMode rolesMergingMode) {
            Guard.ArgumentNotNull(permissionsGroupedByRole, "permissionsGroupedByRole");
            Guard.ArgumentNotNull(criteriaProcessor, "criteriaProcessor");
            this.permissionsGroupedByRole = permissionsGroupedByRole.Select(p => p.ToList()).ToList();
            this.criteriaProcessor = criteriaProcessor;
            this.rolesMergingMode = rolesMergingMode;
        }
        /// <summary>
        /// The type whose permissions apply: the target's own type, unless there is no target or
        /// the target is a record of another type.
        /// </summary>
        public static Type GetTypeToProcess(Type type, object targetObject) {
            if(targetObject != null && !(targetObject is IObjectRecord)) {
                return targetObject.GetType();
            }
            return type;
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            var request = (ServerPermissionRequest)permissionRequest;
            if(!SecurityStrategy.IsSecuredType(GetTypeToProcess(request.ObjectType, request.TargetObject))) {
                return true;
            }
            return IsGrantedCore(request);
        }
        protected virtual bool IsGrantedCore(ServerPermissionRequest serverPermissionRequest) {
            var debuggableRequest = serverPermissionRequest as DebuggableServerPermissionRequest;
            ISecurityLogger logger = debuggableRequest != null && debuggableRequest.SecurityLogger != null ? (ISecurityLogger)debuggableRequest.SecurityLogger : EmptySecurityLogger.Instance;
            if(debuggableRequest != null) {
                serverPermissionRequest = GetRealObjectRequest(debuggableRequest);
            }
            Type type = GetTypeToProcess(serverPermissionRequest.ObjectType, serverPermissionRequest.TargetObject);
            var results = new List<bool>();
            foreach(IEnumerable<IOperationPermission> rolePermissions in GetPermissionsGroupedByRole(serverPermissionRequest)) {
                logger.AddNode("Role");
                logger.AddAttribute("Name", GetRoleName(rolePermissions));
                string criteria = GetCriteria(rolePermissions, type, serverPermissionRequest, logger);
                bool isGranted = IsGrantedByCriteria(criteria, serverPermissionRequest);
                logger.AddAttribute("IsGranted", isGranted.ToString());
                logger.ToParentLevel();
                results.Add(isGranted);
            }
            bool result = rolesMergingMode == RolesMergingMode.GrantedInAllRoles ? results.Count > 0 && results.All(p => p) : results.Any(p => p);
            logger.AddNode("PermissionRequestProcessor", true, Tuple.Create("IsGranted", result.ToString()));
            return result;
        }
        /// <summary>
        /// A diagnostic request names the object of its view's object space; like a permission
        /// request (PermissionRequestProcessorWrapper), it is evaluated on the real object, in the
        /// object space that object comes from.
        /// </summary>
        private static ServerPermissionRequest GetRealObjectRequest(DebuggableServerPermissionRequest request) {
            IObjectSpace objectSpace = request.ObjectSpace;
            if(objectSpace == null || request.TargetObject == null || request.TargetObject is IObjectRecord || objectSpace.IsNewObject(request.TargetObject)) {
                return request;
            }
            object realObject = new AdapterFacade(IsGrantedAdapter.GetAllAdapterProviders()).GetRealObject(request.TargetObject, objectSpace, out objectSpace);
            return new ServerPermissionRequest(request.ObjectType, request.AssociatedType, realObject, request.MemberName, request.Operation, new SecurityExpressionEvaluator(objectSpace)) { PermissionDictionary = request.PermissionDictionary };
        }
        /// <summary>
        /// The criteria do not depend on the target object, so they are computed once per role,
        /// type, associated type, operation and member (not for a request's own permission
        /// dictionary, nor while a diagnostic log is written).
        /// </summary>
        private string GetCriteria(IEnumerable<IOperationPermission> rolePermissions, Type type, ServerPermissionRequest request, ISecurityLogger logger) {
            var key = Tuple.Create(rolePermissions, type, request.AssociatedType, request.Operation, request.MemberName);
            bool useCache = request.PermissionDictionary == null && logger is EmptySecurityLogger;
            string criteria;
            if(useCache && criteriaCache.TryGetValue(key, out criteria)) {
                return criteria;
            }
            criteria = string.IsNullOrEmpty(request.MemberName)
                ? criteriaProcessor.GetObjectCriteria(type, request.AssociatedType, request.Operation, rolePermissions, logger)
                : criteriaProcessor.GetMemberCriteria(type, request.AssociatedType, request.Operation, request.MemberName, rolePermissions, logger);
            if(useCache) {
                criteriaCache[key] = criteria;
            }
            return criteria;
        }
        private static bool IsGrantedByCriteria(string criteria, ServerPermissionRequest request) {
            if(string.IsNullOrEmpty(criteria)) {
                return true;
            }
            if(criteria == CriteriaHelper.FalseCriteria || CriteriaHelper.IsDefaultCriteria(criteria)) {
                return false;
            }
            if(request.TargetObject == null) {
                return true;
            }
            return request.ExpressionEvaluatorProvider != null && request.ExpressionEvaluatorProvider.Fit(criteria, request.TargetObject);
        }
        /// <summary>
        /// A request that carries its own permission dictionary is evaluated on it, grouped by
        /// role name; otherwise on the permissions this processor was made with.
        /// </summary>
        private IEnumerable<IEnumerable<IOperationPermission>> GetPermissionsGroupedByRole(ServerPermissionRequest request) {
            if(request.PermissionDictionary != null) {
                return PermissionsExtractor.GetPermissionsGroupedByRole(request.PermissionDictionary.GetPermissions<IOperationPermission>());
            }
            return permissionsGroupedByRole;
        }
        private static string GetRoleName(IEnumerable<IOperationPermission> rolePermissions) {
            IOperationStatePermission permission = rolePermissions.OfType<IOperationStatePermission>().FirstOrDefault();
            return permission != null ? permission.RoleName : null;
        }
        public virtual IList<string> GetObjectCriteria(Type type) {
            return MergeCriteria(permissionsGroupedByRole.Select(p => criteriaProcessor.GetObjectCriteria(type, null, SecurityOperations.Read, p)));
        }
        public virtual IList<string> GetMemberCriteria(Type type, string memberName) {
            return MergeCriteria(permissionsGroupedByRole.Select(p => criteriaProcessor.GetMemberCriteria(type, null, SecurityOperations.Read, memberName, p)));
        }
        /// <summary>
        /// Joins the roles' criteria (Or for any role, And for all roles). No restriction gives an
        /// empty list; no role at all gives "1 = 0".
        /// </summary>
        private IList<string> MergeCriteria(IEnumerable<string> roleCriteria) {
            string result = CriteriaHelper.DefaultCriteria;
            foreach(string criteria in roleCriteria) {
                string current = CriteriaHelper.IsDefaultCriteria(criteria) ? CriteriaHelper.FalseCriteria : criteria;
                result = rolesMergingMode == RolesMergingMode.GrantedInAllRoles ? result.And(current) : result.Or(current);
            }
            if(CriteriaHelper.IsDefaultCriteria(result)) {
                result = CriteriaHelper.FalseCriteria;
            }
            return string.IsNullOrEmpty(result) ? new string[0] : new string[] { result };
        }
    }
}
