/*
 * Applies security rules when a persistent object's collection property is loaded through this XPO
 * object layer. Before the base layer loads the collection, the owner is looked up in the
 * outermost session, and that session's collection for the property gets a select criteria from
 * the rule for the element type. The constructor builds one SecurityContext from the same rule
 * inputs it passes to the base class, and every filter request receives that context. A static
 * switch disables this filtering for every instance. A second class is an XPObjectSpace that
 * carries a settable delayed-permissions provider.
 */
using DevExpress.Xpo;
using System.Data;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;
using DevExpress.Data.Utils;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Xpo.Exceptions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public class SecuredSessionObjectLayer : SessionObjectLayer, IObjectLayer {
        bool allowICommandChannelDoWithSecurityContext;
        /// <summary>
        /// Static, so one assignment affects every instance. When false, LoadCollectionObjects
        /// leaves the collection criteria untouched and goes straight to the base load.
        /// </summary>
        static bool enableCollectionFiltering = true;
        ISecurityRuleProvider securityRuleProvider;
        SecurityContext securityContext;
        [System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.DXHelpExclude(true)]
        public bool TryGetIsGrantedCache(object targetObject, string memberName, out bool resultIsGranted)
        {
            bool res = false;
            resultIsGranted = false;
            // The result is false, with resultIsGranted false, unless the provider implements
            // ISecurityRuleProvider2, is enabled, and GetRule(null) returns a
            // SecurityRuleMemberValueProvider. In that case both values come from that provider's
            // cache lookup.
            ISecurityRuleProvider2 provider2 = SecurityRuleProvider as ISecurityRuleProvider2;
            if (provider2 != null && provider2.Enabled)
            {
                SecurityRuleMemberValueProvider srmValueProvider = provider2.GetRule(null) as SecurityRuleMemberValueProvider;
                if (srmValueProvider != null)
                {
                    res = srmValueProvider.TryGetIsGrantedCache(targetObject, memberName, out resultIsGranted);
                }
            }
            return res;
        }
        protected override bool AllowICommandChannelDoWithSecurityContext{
            get { return allowICommandChannelDoWithSecurityContext; }
        }
        public static bool EnableCollectionFiltering {
            get { return enableCollectionFiltering; }
            set { enableCollectionFiltering = value; }
        }
        public ISecurityRuleProvider SecurityRuleProvider{
            get { return securityRuleProvider; }
        }
        public SecuredSessionObjectLayer(bool allowICommandChannelDoWithSecurityContext, Session parentSession, bool throughCommitMode, IGenericSecurityRule genericSecurityRule, ISecurityRuleProvider securityRuleProvider, object securityCustomContext)
            : base(parentSession, throughCommitMode, genericSecurityRule, securityRuleProvider, securityCustomContext) {
            this.securityRuleProvider = securityRuleProvider;
            this.allowICommandChannelDoWithSecurityContext = allowICommandChannelDoWithSecurityContext;
            // Created once per layer and reused by every GetSelectFilterCriteria call in
            // LoadCollectionObjects.
            this.securityContext = new SecurityContext(this, genericSecurityRule, securityRuleProvider, securityCustomContext);
        }
        object[] IObjectLayer.LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject) {
            if (enableCollectionFiltering) {
                // Follows parent sessions through nested SessionObjectLayers. For example, if
                // session A's layer is a SessionObjectLayer whose parent is B, and B's layer is
                // not, the lookups below run in B.
                Session realSession = GetRealSession(session);
                XPClassInfo ownerClassInfo = realSession.GetClassInfo(ownerObject);
                if (ownerClassInfo != null && ownerClassInfo.IsPersistent) {
                    // The owner is fetched again by key in the outer session, so the criteria is
                    // set on that session's copy of the collection. If the key is not found there,
                    // the criteria step is skipped.
                    object realOwner = realSession.GetObjectByKey(ownerClassInfo, realSession.GetKeyValue(ownerObject));
                    if (realOwner != null) {
                        XPBaseCollection col = (XPBaseCollection)refProperty.GetValue(realOwner);
                        CriteriaOperator criteria = null;
                        // Both branches ask for the rule of the collection's element type. The
                        // ISecurityRuleProvider2 path is taken only when that provider reports
                        // Enabled.
                        ISecurityRuleProvider2 provider2 = securityRuleProvider as ISecurityRuleProvider2;
                        if (provider2 != null && provider2.Enabled) {
                            provider2.GetRule(refProperty.CollectionElementType).GetSelectFilterCriteria(securityContext, refProperty.CollectionElementType, out criteria);
                        } else {
                            securityRuleProvider.GetRule(refProperty.CollectionElementType).GetSelectFilterCriteria(securityContext, refProperty.CollectionElementType, out criteria);
                        }
                        // Set before the base load runs. A rule that returns no criteria leaves
                        // null here.
                        col.Criteria = criteria;
                    }
                }
            }
            return base.LoadCollectionObjects(session, refProperty, ownerObject);
        }
        /// <summary>
        /// Returns the session passed in when its object layer is not a SessionObjectLayer.
        /// Otherwise it recurses into the parent session.
        /// </summary>
        private static Session GetRealSession(Session session) {
            Session res = session;
            if(session.ObjectLayer is SessionObjectLayer) {
                res = GetRealSession(((SessionObjectLayer)session.ObjectLayer).ParentSession);
            }
            return res;
        }
    }
    public class SecuredObjectSpace : DevExpress.ExpressApp.Xpo.XPObjectSpace, ISupportableDelayedPermissions {
        /// <summary>
        /// The constructor does not set this property, so it stays null until a caller assigns it.
        /// </summary>
        public DelayedPermissionsProvider DelayedPermissionsProvider {
            get; set;
        }
        public SecuredObjectSpace(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, DevExpress.ExpressApp.Xpo.CreateUnitOfWorkHandler createUnitOfWorkDelegate)
            : base(typesInfo, xpoTypeInfoSource, createUnitOfWorkDelegate) {
        }
    }
}
