/*
 * Wraps the base permission request processor so that the three public evaluation calls are traced
 * through the supplied ILogger. Each override reports the call name and its arguments before
 * delegating to the base class. It reports the returned value only after the base call succeeds.
 * If the base call throws, the override logs a formatted exception report at Error level with
 * event code 600. It then rethrows the same exception, so callers see the base behaviour
 * unchanged.
 */
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.Persistent.Base;
using System.Collections.Generic;
using System;
namespace DevExpress.ExpressApp.Security {
    public class PermissionRequestProcessorLogger : PermissionRequestProcessor {
        private ILogger logger;
        public PermissionRequestProcessorLogger(IEnumerable<IEnumerable<IOperationPermission>> permissionsProvider, SelectCriteriaProcessor criteriaProcessor, ILogger logger) : base(permissionsProvider, criteriaProcessor) {
            this.logger = logger;
        }
        /// <summary>
        /// This overload also forwards the RolesMergingMode to the base, which controls how
        /// permissions from several roles are combined.
        /// </summary>
        public PermissionRequestProcessorLogger(System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<IOperationPermission>> permissionsProvider, SelectCriteriaProcessor criteriaProcessor, RolesMergingMode rolesMergingMode, ILogger logger) : base(permissionsProvider, criteriaProcessor, rolesMergingMode) {
            this.logger = logger;
        }
        protected override bool IsGrantedCore(ServerPermissionRequest serverPermissionRequest) {
            // The request and each of its main properties are logged as separate arguments, so the
            // trace shows which type, member, operation and object were checked.
            SecurityLogHelper.ReportOperationBegin("IsGrantedCore", logger, new Arg("serverPermissionRequest", serverPermissionRequest), new Arg("serverPermissionRequest.MemberName", serverPermissionRequest.MemberName), new Arg("serverPermissionRequest.ObjectType", serverPermissionRequest.ObjectType), new Arg("serverPermissionRequest.Operation", serverPermissionRequest.Operation), new Arg("serverPermissionRequest.TargetObject", serverPermissionRequest.TargetObject), new Arg("serverPermissionRequest.ObjectSpace", serverPermissionRequest.ObjectSpace), new Arg("serverPermissionRequest.PermissionDictionary", serverPermissionRequest.PermissionDictionary));
            bool result;
            try {
                result = base.IsGrantedCore(serverPermissionRequest);
                // The end report runs inside the try, so a failed call produces an error entry
                // instead of an end entry.
                SecurityLogHelper.ReportOperationEnd("IsGrantedCore", result, logger);
            }
            catch (Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.Error, 600);
                // A bare throw rethrows the original exception object, keeping its stack trace
                // intact for callers.
                throw;
            }
            return result;
        }
        public override IList<string> GetObjectCriteria(System.Type type) {
            SecurityLogHelper.ReportOperationBegin("GetObjectCriteria", logger, new Arg("type", type));
            IList<string> result;
            try {
                // The criteria list comes from the base unchanged; the override only logs it.
                result = base.GetObjectCriteria(type);
                SecurityLogHelper.ReportOperationEnd("GetObjectCriteria", result, logger);
            }
            catch (Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.Error, 600);
                throw;
            }
            return result;
        }
        public override IList<string> GetMemberCriteria(System.Type type, string memberName) {
            SecurityLogHelper.ReportOperationBegin("GetMemberCriteria", logger, new Arg("type", type), new Arg("memberName", memberName));
            IList<string> result;
            try {
                // Both the type and the member name are logged, because member criteria depend on
                // the pair.
                result = base.GetMemberCriteria(type, memberName);
                SecurityLogHelper.ReportOperationEnd("GetMemberCriteria", result, logger);
            }
            catch (Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.Error, 600);
                throw;
            }
            return result;
        }
    }
}
