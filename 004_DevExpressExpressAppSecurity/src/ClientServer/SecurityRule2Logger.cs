/*
 * Wraps each security-rule check of SecurityRule2 in tracing. Each override reports the operation
 * name and its named arguments to the injected logger, calls the base implementation unchanged,
 * then reports the returned result and returns it. If the base throws, the formatted exception
 * report is written to the logger at System level and the same exception is rethrown, so callers
 * see the base behaviour unchanged. The only state the overrides share is the logger, and the base
 * class does all of the permission and criteria work.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
namespace DevExpress.ExpressApp.Security.ClientServer {
    /// <summary>
    /// Can stand in wherever a SecurityRule2 is expected, because it changes no decision of the
    /// base class and only adds log entries around each one.
    /// </summary>
    public class SecurityRule2Logger : SecurityRule2 {
        /// <summary>
        /// Receives every begin, end and exception report; it is set once in the constructor and
        /// never reassigned in this class.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// The dictionary and the select-data security go straight to the base rule; only the
        /// logger is kept here.
        /// </summary>
        public SecurityRule2Logger(XPDictionary dic, ISelectDataSecurity security, ILogger logger): base(dic, security) {
            this.logger = logger;
        }
        /// <summary>
        /// Logs the context, class and member, then returns the base result; the criteria the base
        /// writes to expression reaches the caller as is, but only the bool result is given to the
        /// logger.
        /// </summary>
        public override bool GetMemberExpression(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, out CriteriaOperator expression) {
            try {
                SecurityLogHelper.ReportOperationBegin("GetMemberExpression", logger, new Arg("context", context), new Arg("classInfo", classInfo), new Arg("memberInfo", memberInfo));
                // The base call assigns the out parameter before this method returns, so no
                // default is set here; if the base throws, the catch rethrows and no expression
                // reaches the caller.
                bool result = base.GetMemberExpression(context, classInfo, memberInfo, out expression);
                // Runs only when the base call returned normally, so a begin entry with no
                // matching end entry marks a call that threw.
                SecurityLogHelper.ReportOperationEnd("GetMemberExpression", result, logger);
                return result;
            } catch(Exception e) {
                // Formats the exception with the default report formatter and logs it at
                // LogLevel.System; every handler in this class passes 0 as the last argument.
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                // A bare throw rethrows the original exception with its stack trace, so logging
                // neither swallows nor replaces the failure.
                throw;
            }
        }
        /// <summary>
        /// Uses the same pattern for the class-level select filter: it logs the context and class,
        /// and the base call fills criteria.
        /// </summary>
        public override bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria) {
            try {
                SecurityLogHelper.ReportOperationBegin("GetSelectFilterCriteria", logger, new Arg("context", context), new Arg("classInfo", classInfo));
                bool result = base.GetSelectFilterCriteria(context, classInfo, out criteria);
                SecurityLogHelper.ReportOperationEnd("GetSelectFilterCriteria", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Member-level select expression, logged with its arguments in parameter order, like the
        /// other overrides.
        /// </summary>
        public override bool GetSelectMemberExpression(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, out CriteriaOperator expression) {
            try {
                SecurityLogHelper.ReportOperationBegin("GetSelectMemberExpression", logger, new Arg("context", context), new Arg("classInfo", classInfo), new Arg("memberInfo", memberInfo));
                bool result = base.GetSelectMemberExpression(context, classInfo, memberInfo, out expression);
                SecurityLogHelper.ReportOperationEnd("GetSelectMemberExpression", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Logs all five inputs, both the current value and the value on load, before the base
        /// decides whether this member is skipped on save.
        /// </summary>
        public override bool IsDoNotSaveMember(SecurityContext securityContext, object theObject, XPMemberInfo memberInfo, object value, object valueOnLoad) {
            try {
                SecurityLogHelper.ReportOperationBegin("IsDoNotSaveMember", logger, new Arg("securityContext", securityContext), new Arg("theObject", theObject), new Arg("memberInfo", memberInfo), new Arg("value", value), new Arg("valueOnLoad", valueOnLoad));
                bool result = base.IsDoNotSaveMember(securityContext, theObject, memberInfo, value, valueOnLoad);
                SecurityLogHelper.ReportOperationEnd("IsDoNotSaveMember", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// An internal override can be reached only from inside this assembly; it wraps the base
        /// grant check and logs the operation name and the parent-session flag.
        /// </summary>
        internal override bool IsGranted(SecurityContext context, object targetObject, string memberName, string operation, bool isParentSession) {
            try {
                SecurityLogHelper.ReportOperationBegin("IsGranted", logger, new Arg("context", context), new Arg("targetObject", targetObject), new Arg("memberName", memberName), new Arg("operation", operation), new Arg("isParentSession", isParentSession));
                bool result = base.IsGranted(context, targetObject, memberName, operation, isParentSession);
                SecurityLogHelper.ReportOperationEnd("IsGranted", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Only theObject is logged; leftObject and rightObject come back from the base call and
        /// are not logged.
        /// </summary>
        internal override bool IsIntermediateObject(object theObject, out object leftObject, out object rightObject) {
            try {
                SecurityLogHelper.ReportOperationBegin("IsIntermediateObject", logger, new Arg("theObject", theObject));
                bool result = base.IsIntermediateObject(theObject, out leftObject, out rightObject);
                SecurityLogHelper.ReportOperationEnd("IsIntermediateObject", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Type-only checks log just the type argument.
        /// </summary>
        internal override bool IsIntermediateObjectType(Type type) {
            try {
                SecurityLogHelper.ReportOperationBegin("IsIntermediateObjectType", logger, new Arg("type", type));
                bool result = base.IsIntermediateObjectType(type);
                SecurityLogHelper.ReportOperationEnd("IsIntermediateObjectType", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        internal override bool IsSharedPartType(Type type) {
            try {
                SecurityLogHelper.ReportOperationBegin("IsSharedPartType", logger, new Arg("type", type));
                bool result = base.IsSharedPartType(type);
                SecurityLogHelper.ReportOperationEnd("IsSharedPartType", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Has two outputs, the returned bool and isGranted from the base; only the returned bool
        /// goes to ReportOperationEnd, so the logged result is not the isGranted value.
        /// </summary>
        internal override bool TryGetIsGrantedForIntermediateObject(SecurityContext context, object targetObject, string operation, bool isParentSession, out bool isGranted) {
            try {
                SecurityLogHelper.ReportOperationBegin("TryGetIsGrantedForIntermediateObject", logger, new Arg("context", context), new Arg("targetObject", targetObject), new Arg("operation", operation), new Arg("isParentSession", isParentSession));
                bool result = base.TryGetIsGrantedForIntermediateObject(context, targetObject, operation, isParentSession, out isGranted);
                SecurityLogHelper.ReportOperationEnd("TryGetIsGrantedForIntermediateObject", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Same two outputs as the intermediate-object variant, with the member name added to the
        /// begin report.
        /// </summary>
        internal override bool TryGetIsGrantedForSharedPart(SecurityContext context, object targetObject, string memberName, string operation, bool isParentSession, out bool isGranted) {
            try {
                SecurityLogHelper.ReportOperationBegin("TryGetIsGrantedForSharedPart", logger, new Arg("context", context), new Arg("targetObject", targetObject), new Arg("memberName", memberName), new Arg("operation", operation), new Arg("isParentSession", isParentSession));
                bool result = base.TryGetIsGrantedForSharedPart(context, targetObject, memberName, operation, isParentSession, out isGranted);
                SecurityLogHelper.ReportOperationEnd("TryGetIsGrantedForSharedPart", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Save-time member check, wrapped in the same way as the others.
        /// </summary>
        public override bool ValidateMemberOnSave(SecurityContext context, XPMemberInfo memberInfo, object targetObject) {
            try {
                SecurityLogHelper.ReportOperationBegin("ValidateMemberOnSave", logger, new Arg("context", context), new Arg("targetObject", targetObject));
                bool result = base.ValidateMemberOnSave(context, memberInfo, targetObject);
                SecurityLogHelper.ReportOperationEnd("ValidateMemberOnSave", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Delete check on the object as it was loaded, logged with its class.
        /// </summary>
        public override bool ValidateObjectOnDelete(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad) {
            try {
                SecurityLogHelper.ReportOperationBegin("ValidateObjectOnDelete", logger, new Arg("context", context), new Arg("classInfo", classInfo), new Arg("realObjectOnLoad", realObjectOnLoad));
                bool result = base.ValidateObjectOnDelete(context, classInfo, realObjectOnLoad);
                SecurityLogHelper.ReportOperationEnd("ValidateObjectOnDelete", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Object-level save check; the logged arguments are the context and the target.
        /// </summary>
        public override bool ValidateObjectOnSave(SecurityContext context, object targetObject) {
            try {
                SecurityLogHelper.ReportOperationBegin("ValidateObjectOnSave", logger, new Arg("context", context), new Arg("targetObject", targetObject));
                bool result = base.ValidateObjectOnSave(context, targetObject);
                SecurityLogHelper.ReportOperationEnd("ValidateObjectOnSave", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
        /// <summary>
        /// Select-time check on a loaded object; this is the last override and it follows the same
        /// begin, base, end and rethrow order.
        /// </summary>
        public override bool ValidateObjectOnSelect(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad) {
            try {
                SecurityLogHelper.ReportOperationBegin("ValidateObjectOnSelect", logger, new Arg("context", context), new Arg("classInfo", classInfo), new Arg("realObjectOnLoad", realObjectOnLoad));
                bool result = base.ValidateObjectOnSelect(context, classInfo, realObjectOnLoad);
                SecurityLogHelper.ReportOperationEnd("ValidateObjectOnSelect", result, logger);
                return result;
            } catch(Exception e) {
                logger.Log(Tracing.FormatExceptionReportDefault(e), LogLevel.System,0);
                throw;
            }
        }
    }
}
