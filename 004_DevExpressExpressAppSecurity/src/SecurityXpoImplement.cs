/*
 * Supplies XPO security rules and tests string criteria against objects for the security system.
 * SecurityRuleProvider builds one ISecurityRule and one ISecurityRule2 at construction and returns
 * those same instances for every class. It picks logging variants when logger mode is on, and
 * member-value-provider variants when the static flag is set. Both evaluators parse a criteria
 * string through a SecurityContext and then test a target object. XpoSecurityExpressionEvaluator
 * sends objects whose session uses a SecuredSessionObjectLayer through a temporary object space.
 * SimpleSecurityExpressionEvaluator caches parsed criteria per string.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC.Xpo;
namespace DevExpress.ExpressApp.Security {
    public class SecurityRuleProvider : ISecurityRuleProvider, ISecurityRuleProvider2 {
            [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true), Browsable(false)]
            public static bool EnabledSecurityRuleProvider2 = true;
        [EditorBrowsable(EditorBrowsableState.Never), DXHelpExclude(true), Browsable(false)]
        public static bool UseMemberValueProvider { get; set; } = true;
            public readonly ISecurityRule securityRule;
            public readonly ISecurityRule2 securityRule2;
            /// <summary>
            /// This constructor leaves securityRule2 null, so ISecurityRuleProvider2.GetRule
            /// returns null for providers built this way.
            /// </summary>
            public SecurityRuleProvider(ISecurityRule securityRule) {
                    this.securityRule = securityRule;
            }
            public SecurityRuleProvider(XPDictionary dic, ISelectDataSecurity security) {
                    // On the logging path, each rule gets its own FilterLogger set to the current
                    // SecurityStrategy.TraceLevel.
                    if(LoggerHelper.CheckModeAndRegistryLogger()) {
                            securityRule = new SecurityRuleLogger(dic, security, new FilterLogger(Logger.ConvertToLogLevel(SecurityStrategy.TraceLevel), Logger.Instance), null);
                            if(UseMemberValueProvider) {
                                securityRule2 = new SecurityRuleMemberValueProviderLogger(dic, security, new FilterLogger(Logger.ConvertToLogLevel(SecurityStrategy.TraceLevel), Logger.Instance));
                            } else {
                                securityRule2 = new SecurityRule2Logger(dic, security, new FilterLogger(Logger.ConvertToLogLevel(SecurityStrategy.TraceLevel), Logger.Instance));
                            }
                    }
                    else {
                            securityRule = new SecurityRule(dic, security, null);
                            if(UseMemberValueProvider) {
                                securityRule2 = new SecurityRuleMemberValueProvider(dic, security);
                            } else {
                                securityRule2 = new SecurityRule2(dic, security);
                            }
                    }
            }
            #region ISecurityRuleProvider Members
            /// <summary>
            /// classInfo is ignored, so every class shares the single rule built in the
            /// constructor.
            /// </summary>
            public ISecurityRule GetRule(XPClassInfo classInfo) {
                    return securityRule;
            }
            #endregion
            #region ISecurityRuleProvider2 Members
            ISecurityRule2 ISecurityRuleProvider2.GetRule(XPClassInfo classInfo) {
                    return securityRule2;
            }
            bool ISecurityRuleProvider2.Enabled {
                    get { return EnabledSecurityRuleProvider2; }
            }
            #endregion
    }
}
namespace DevExpress.ExpressApp.Security {
    public class XpoSecurityExpressionEvaluator : ISecurityExpressionEvaluator {
        private readonly SecurityContext context;
        /// <summary>
        /// This flag selects whether criteria are parsed with ParseCriteriaOnParentSession or with
        /// ParseCriteria.
        /// </summary>
        private bool isParentSession;
        public XpoSecurityExpressionEvaluator(SecurityContext context, bool isParentSession) {
            Guard.ArgumentNotNull(context, "context");
            this.context = context;
            this.isParentSession = isParentSession;
        }
        public bool Fit(string criteriaString, object targetObject) {
            Guard.ArgumentNotNull(targetObject, "targetObject");
            XPClassInfo info = context.GetClassInfo(targetObject);
            // The target's class must resolve through the context; otherwise Guard throws before
            // any parsing.
            Guard.ArgumentNotNull(info, "session.GetClassInfo(targetObject)");
            CriteriaOperator criteria = isParentSession ?
                context.ParseCriteriaOnParentSession(criteriaString) : context.ParseCriteria(criteriaString);
            // Only XPObject instances whose session's object layer is a SecuredSessionObjectLayer
            // take this branch; any other object goes to context.Fit at the end.
            if (targetObject != null && targetObject is XPObject && ((XPObject)targetObject).Session.ObjectLayer is SecuredSessionObjectLayer) {
                SecuredSessionObjectLayer directObjectLayer = ((XPObject)targetObject).Session.ObjectLayer as SecuredSessionObjectLayer;
                XpoTypeInfoSource typeInfoSource = XpoTypesInfoHelper.GetXpoTypeInfoSource();
                // Each UnitOfWork in the temporary space wraps a SimpleObjectLayer over the
                // secured layer's DataLayer, so evaluation does not go through the secured object
                // layer; the space is disposed when the using block ends.
                using (XPObjectSpace directObjectSpace = new XPObjectSpace(XafTypesInfo.Instance, typeInfoSource, () => { return new UnitOfWork(new SimpleObjectLayer(directObjectLayer.DataLayer)); })) {
                    ExpressionEvaluator evaluator = directObjectSpace.GetExpressionEvaluator(directObjectSpace.GetObjectType(targetObject), criteria);
                    directObjectSpace.CreateObject(targetObject.GetType());
                    return evaluator.Fit(targetObject);
                }
            }
            return context.Fit(info, criteria, targetObject);
        }
    }
    public class SimpleSecurityExpressionEvaluator : ISecurityExpressionEvaluator {
        private SecurityContext securityContext;
        /// <summary>
        /// Keyed by the exact criteria string, this cache gains one entry per distinct string and
        /// is never cleared.
        /// </summary>
        private IDictionary<string, CriteriaOperator> criteriaDictionary = new Dictionary<string, CriteriaOperator>();
        public SimpleSecurityExpressionEvaluator(SecurityContext securityContext) {
            Guard.ArgumentNotNull(securityContext, "securityContext");
            this.securityContext = securityContext;
        }
        public bool Fit(string criteriaString, object targetObject) {
            // A null or empty criteria string counts as a match without consulting the context, so
            // Fit("", obj) returns true.
            bool result = true;
            if (!String.IsNullOrEmpty(criteriaString)) {
                CriteriaOperator criteria;
                if (!criteriaDictionary.TryGetValue(criteriaString, out criteria)) {
                    // Criteria here are always parsed on the parent session; the isParentSession
                    // flag of the XPO evaluator does not apply.
                    criteria = securityContext.ParseCriteriaOnParentSession(criteriaString);
                    criteriaDictionary.Add(criteriaString, criteria);
                }
                // The class info is looked up on every call; only the parsed criteria are cached.
                XPClassInfo info = securityContext.GetClassInfo(targetObject);
                result = securityContext.Fit(info, criteria, targetObject);
            }
            return result;
        }
    }
}
