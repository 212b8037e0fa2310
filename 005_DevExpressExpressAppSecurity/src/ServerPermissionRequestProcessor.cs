/*
 * Decides whether one permission request is granted, and builds read filters, from a dictionary of
 * operation permissions. IsGranted casts the request and passes it to IsGrantedCore, which lets
 * unsecured types and administrators through, then tries member permissions, type permissions and
 * finally criteria-based object permissions, stopping at the first grant. GetObjectCriteria and
 * GetMemberCriteria turn the same dictionary into criteria strings for reading. The two logger
 * subclasses wrap the core methods of this processor and of the policy processor, writing a begin
 * entry and an end entry around each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Processor for users whose permissions are plain grants (IOperationPermissionProvider): an
    /// operation is granted by a type permission, by an object permission whose criteria fits the
    /// target, or, for a member, by a member permission that lists it.
    /// </summary>
    public class ServerPermissionRequestProcessor : IPermissionRequestProcessor, ISecurityCriteriaProvider2 {
        /// <summary>
        /// Used when a request carries no dictionary of its own, and always used by the criteria
        /// methods.
        /// </summary>
        private readonly IPermissionDictionary permissionDictionary;
        /// <summary>
        /// The parsed criteria that no object fits ("1 = 0").
        /// </summary>
        public static DevExpress.Data.Filtering.CriteriaOperator FalseCriteriaOperator {
            get { return CriteriaHelper.CriteriaOperatorFalseCriteria; }
        }
        public ServerPermissionRequestProcessor(IPermissionDictionary permissionDictionary) {
            // A null dictionary is rejected here, so the fallback in IsGrantedCore always has a
            // dictionary to use.
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            this.permissionDictionary = permissionDictionary;
        }
        public static bool UseAutoAssociationPermission { get; set; }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            // The cast means any request that is not a ServerPermissionRequest fails with
            // InvalidCastException.
            return IsGrantedCore((ServerPermissionRequest)permissionRequest);
        }
        protected virtual bool IsGrantedCore(ServerPermissionRequest request) {
            Type type = PermissionRequestProcessor.GetTypeToProcess(request.ObjectType, request.TargetObject);
            // A dictionary carried by the request takes precedence over the one given to the
            // constructor.
            IPermissionDictionary dictionary = request.PermissionDictionary ?? permissionDictionary;
            if(!SecurityStrategy.IsSecuredType(type) || dictionary.FindFirst<IsAdministratorPermission>() != null) {
                return true;
            }
            // Member checks run only when a member is named. If they fail, the type and object
            // checks below still run, so a type-level grant covers every member.
            if(!string.IsNullOrEmpty(request.MemberName)) {
                if(dictionary.GetPermissions<MemberOperationPermission>(type, request.Operation, CompareTypeMode.IsAssignable).Any(p => ContainsMember(p.MemberName, request.MemberName))) {
                    return true;
                }
                // A member criteria permission needs both conditions: the member must be listed
                // and its criteria must fit the target.
                if(dictionary.GetPermissions<MemberCriteriaOperationPermission>(type, request.Operation, CompareTypeMode.IsAssignable).Any(p => ContainsMember(p.MemberName, request.MemberName) && Fit(p.Criteria, request))) {
                    return true;
                }
            }
            // A type permission grants the operation whatever the target object is.
            if(dictionary.GetPermissions<TypeOperationPermission>(type, request.Operation, CompareTypeMode.IsAssignable).Any()) {
                return true;
            }
            // Returns false when no object permission exists for the type and operation, or when
            // none of them fits.
            return dictionary.GetPermissions<ObjectOperationPermission>(type, request.Operation, CompareTypeMode.IsAssignable).Any(p => Fit(p.Criteria, request));
        }
        private static bool ContainsMember(string members, string memberName) {
            // Entries are trimmed, so spaces around delimiters do not matter. Empty entries are
            // dropped, and the comparison is exact and case-sensitive.
            return members.Split(ServerPermissionPolicyRequestProcessor.Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Contains(memberName);
        }
        private static bool Fit(string criteria, ServerPermissionRequest request) {
            // The criteria is evaluated only when both a target object and an evaluator are
            // present. Otherwise the permission counts as fitting.
            return request.TargetObject == null || request.ExpressionEvaluatorProvider == null || request.ExpressionEvaluatorProvider.Fit(criteria, request.TargetObject);
        }
        /// <summary>
        /// Read filter: none when the type is granted, the object permissions' criteria joined by
        /// Or, or "1 = 0" when nothing grants reading.
        /// </summary>
        public virtual IList<string> GetObjectCriteria(Type type) {
            // Same shortcut as IsGrantedCore, but only the constructor's dictionary is consulted,
            // because no request is available here.
            if(!SecurityStrategy.IsSecuredType(type) || permissionDictionary.FindFirst<IsAdministratorPermission>() != null
                || permissionDictionary.GetPermissions<TypeOperationPermission>(type, SecurityOperations.Read, CompareTypeMode.IsAssignable).Any()) {
                return new string[0];
            }
            // Starting from the false criteria means that with no object permissions the result is
            // a filter matching nothing, rather than no filter.
            string result = CriteriaHelper.FalseCriteria;
            foreach(ObjectOperationPermission permission in permissionDictionary.GetPermissions<ObjectOperationPermission>(type, SecurityOperations.Read, CompareTypeMode.IsAssignable)) {
                result = result.Or(permission.Criteria);
            }
            // An empty combined string is returned as an empty list, meaning no filter.
            return string.IsNullOrEmpty(result) ? new string[0] : new string[] { result };
        }
        /// <summary>
        /// The member name is not used, so a member's read filter is the same as its type's.
        /// </summary>
        public virtual IList<string> GetMemberCriteria(Type type, string memberName) {
            return GetObjectCriteria(type);
        }
    }
    public class ServerPermissionRequestProcessorLogger : ServerPermissionRequestProcessor {
        private readonly ILogger logger;
        public ServerPermissionRequestProcessorLogger(IPermissionDictionary permissionDictionary, ILogger logger) : base(permissionDictionary) {
            this.logger = logger;
        }
        /// <summary>
        /// Logs the type, operation, member and target before the check and the result after it. On
        /// failure, an error entry with code 600 is written, and throw; rethrows the original
        /// exception.
        /// </summary>
        protected override bool IsGrantedCore(ServerPermissionRequest request) {
            SecurityLogHelper.ReportOperationBegin("IsGrantedCore", logger, new Arg("ObjectType", request.ObjectType), new Arg("Operation", request.Operation), new Arg("MemberName", request.MemberName), new Arg("TargetObject", request.TargetObject));
            try {
                bool result = base.IsGrantedCore(request);
                SecurityLogHelper.ReportOperationEnd("IsGrantedCore", result, logger);
                return result;
            }
            catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.Error, 600);
                throw;
            }
        }
    }
    public class ServerPermissionPolicyRequestProcessorLogger : ServerPermissionPolicyRequestProcessor {
        private readonly ILogger logger;
        public ServerPermissionPolicyRequestProcessorLogger(IEnumerable<IOperationPermission> permissions, AssociationPermissionsMode associationPermissionsMode, ILogger logger)
            : base(permissions, associationPermissionsMode) {
            this.logger = logger;
        }
        /// <summary>
        /// Wraps the policy processor's three-argument check with the same begin, end and error
        /// logging.
        /// </summary>
        protected override bool IsGrantedCore(ServerPermissionRequest permissionRequest, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            SecurityLogHelper.ReportOperationBegin("IsGrantedCore", logger, new Arg("ObjectType", permissionRequest.ObjectType), new Arg("Operation", permissionRequest.Operation), new Arg("MemberName", permissionRequest.MemberName), new Arg("TargetObject", permissionRequest.TargetObject));
            try {
                bool result = base.IsGrantedCore(permissionRequest, permissionDictionary, needToCheckBackReference);
                SecurityLogHelper.ReportOperationEnd("IsGrantedCore", result, logger);
                return result;
            }
            catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.Error, 600);
                throw;
            }
        }
        /// <summary>
        /// The criteria overrides have no try block, so an exception from the base method leaves a
        /// begin entry without an end entry or an error entry.
        /// </summary>
        protected override IList<string> GetSelectObjectCriteriaCore(Type type, IPermissionDictionary permissionDictionary) {
            SecurityLogHelper.ReportOperationBegin("GetSelectObjectCriteriaCore", logger, new Arg("type", type));
            IList<string> result = base.GetSelectObjectCriteriaCore(type, permissionDictionary);
            SecurityLogHelper.ReportOperationEnd("GetSelectObjectCriteriaCore", result, logger);
            return result;
        }
        protected override IList<string> GetSelectMemberCriteriaCore(Type type, IPermissionDictionary permissionDictionary, string memberName) {
            SecurityLogHelper.ReportOperationBegin("GetSelectMemberCriteriaCore", logger, new Arg("type", type), new Arg("memberName", memberName));
            IList<string> result = base.GetSelectMemberCriteriaCore(type, permissionDictionary, memberName);
            SecurityLogHelper.ReportOperationEnd("GetSelectMemberCriteriaCore", result, logger);
            return result;
        }
    }
}
