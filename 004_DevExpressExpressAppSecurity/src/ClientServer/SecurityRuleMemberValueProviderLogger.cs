/*
 * Adds the same begin, end and exception logging around
 * SecurityRuleMemberValueProvider.GetMemberValue. The context, class and member are reported, the
 * base computes the value, and that object is reported as the result and returned. Exceptions are
 * written to the logger and rethrown unchanged.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public class SecurityRuleMemberValueProviderLogger : SecurityRuleMemberValueProvider {
        private ILogger logger;
        public SecurityRuleMemberValueProviderLogger(XPDictionary dic, ISelectDataSecurity security, ILogger logger) : base(dic, security) {
            this.logger = logger;
        }
        public override object GetMemberValue(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, object targetObject) {
            try {
                SecurityLogHelper.ReportOperationBegin("GetMemberValue", logger, new Arg("context", context), new Arg("classInfo", classInfo), new Arg("memberInfo", memberInfo));
                object result = base.GetMemberValue(context, classInfo, memberInfo, targetObject);
                // The result here is the member value object itself, not a bool, so whatever the
                // base returns, null included, goes to the end report.
                SecurityLogHelper.ReportOperationEnd("GetMemberValue", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
    }
}
