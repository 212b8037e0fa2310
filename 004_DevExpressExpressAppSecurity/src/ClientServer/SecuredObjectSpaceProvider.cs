/*
 * Makes every unit of work the XPO provider requests a secured one. A plain unit of work is
 * created first. A secured session object layer is then built over it, with rules from a
 * select-data security object that reads through a separate object space on that same plain unit
 * of work. The result is a new unit of work over the secured layer, which carries the plain one as
 * a disposable. Nonsecured object spaces skip the wrapping by building on CreateDirectUnitOfWork.
 * Criteria patcher requests from each layer go first to this provider's event, then to a default
 * CriteriaPatcher.
 */
using System;
using System.ComponentModel;
using System.Data;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Security.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Utils;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public class SecuredObjectSpaceProvider : XPObjectSpaceProvider, INonsecuredObjectSpaceProvider {
        /// <summary>
        /// Read each time a secured layer is built, so changing it affects only layers created
        /// afterwards.
        /// </summary>
        private bool allowICommandChannelDoWithSecurityContext;
        /// <summary>
        /// Assigned once by Initialize from every constructor and guarded against null, so
        /// GetSecuredObjectLayer can use it without a check.
        /// </summary>
        private ISelectDataSecurityProvider selectDataSecurityProvider;
        public event EventHandler<CustomSecurityCriteriaPatcherEventArgs> CustomSecurityCriteriaPatcher;
        private void Initialize(ISelectDataSecurityProvider selectDataSecurityProvider) {
            Guard.ArgumentNotNull(selectDataSecurityProvider, "selectDataSecurityProvider");
            this.selectDataSecurityProvider = selectDataSecurityProvider;
        }
        private SessionObjectLayer GetSecuredObjectLayer(UnitOfWork unitOfWork) {
            // The handler returns the given unit of work, so this object space reads through the
            // plain, unsecured session rather than a secured one.
            IObjectSpace directObjectSpace = CreateObjectSpace(TypesInfo, XpoTypeInfoSource, delegate () {
                return unitOfWork;
            });
            // Ties the helper object space's lifetime to the unit of work: it is disposed when the
            // unit of work is.
            unitOfWork.Disposed += new EventHandler(delegate (Object s, EventArgs e) {
                directObjectSpace.Dispose();
            });
            // Rules are evaluated with data read through directObjectSpace, which avoids applying
            // security to its own permission lookups.
            SecurityRuleProvider securityRuleProvider = new SecurityRuleProvider(XPDictionary, selectDataSecurityProvider.CreateSelectDataSecurity(directObjectSpace));
            SecuredSessionObjectLayer securedSessionObjectLayer = new SecuredSessionObjectLayer(allowICommandChannelDoWithSecurityContext, unitOfWork, true, null, securityRuleProvider, null);
            // Each new layer routes its patcher requests through this provider's handler, so one
            // subscription on the provider covers all layers.
            securedSessionObjectLayer.CustomSecurityCriteriaPatcher += new EventHandler<CustomSecurityCriteriaPatcherEventArgs>(this.CurrentObjectLayer_CustomSecurityCriteriaPatcher);
            return securedSessionObjectLayer;
        }
        public IObjectSpace CreateNonsecuredObjectSpace() {
            // The factory builds the space on CreateDirectUnitOfWork instead of the overridden
            // CreateUnitOfWork, so no secured layer is added.
            return CreateObjectSpace(CreateNonsecuredObjectSpaceCore);
        }
        private IObjectSpace CreateNonsecuredObjectSpaceCore() {
            return CreateObjectSpaceCore(CreateDirectUnitOfWork);
        }
        private UnitOfWork CreateSecuredUnitOfWork(UnitOfWork unitOfWork) {
            SessionObjectLayer securedObjectLayer = GetSecuredObjectLayer(unitOfWork);
            return CreateSecuredUnitOfWork(securedObjectLayer, unitOfWork);
        }
        private UnitOfWork CreateSecuredUnitOfWork(IObjectLayer securedObjectLayer, UnitOfWork directUnitOfWork) {
            // The plain unit of work is handed over as an object to dispose together with the
            // secured unit of work.
            return new UnitOfWork(securedObjectLayer, new IDisposable[] { directUnitOfWork });
        }
        /// <summary>
        /// Override point for the inner, unsecured unit of work, used both under secured units and
        /// for nonsecured object spaces.
        /// </summary>
        protected virtual UnitOfWork CreateDirectUnitOfWork(IDataLayer dataLayer) {
            return base.CreateUnitOfWork(dataLayer);
        }
        /// <summary>
        /// Every unit of work the base class asks for passes through here and comes back wrapped.
        /// </summary>
        protected override UnitOfWork CreateUnitOfWork(IDataLayer dataLayer) {
            UnitOfWork directUnitOfWork = CreateDirectUnitOfWork(dataLayer);
            return CreateSecuredUnitOfWork(directUnitOfWork);
        }
        /// <summary>
        /// Instant feedback sources get the same wrapping as regular units of work.
        /// </summary>
        protected override UnitOfWork CreateInstantFeedbackUnitOfWork() {
            UnitOfWork directUnitOfWork = base.CreateInstantFeedbackUnitOfWork();
            return CreateSecuredUnitOfWork(directUnitOfWork);
        }
        /// <summary>
        /// Override point for the helper object space; the default wrapper clears its session on
        /// disposal.
        /// </summary>
        protected virtual IObjectSpace CreateObjectSpace(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, CreateUnitOfWorkHandler createUnitOfWorkHandler) {
            return new ObjectSpaceWrapper(typesInfo, xpoTypeInfoSource, createUnitOfWorkHandler);
        }
        /// <summary>
        /// Each constructor calls Initialize, so a null select-data security provider is rejected
        /// at construction.
        /// </summary>
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, IXpoDataStoreProvider dataStoreProvider, ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, bool threadSafe) : base(dataStoreProvider, typesInfo, xpoTypeInfoSource, threadSafe, false) {
            Initialize(selectDataSecurityProvider);
        }
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, IXpoDataStoreProvider dataStoreProvider, bool threadSafe) : base(dataStoreProvider, threadSafe, false) {
            Initialize(selectDataSecurityProvider);
        }
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, String databaseConnectionString, IDbConnection connection, bool threadSafe) : base(databaseConnectionString, connection, threadSafe, false) {
            Initialize(selectDataSecurityProvider);
        }
        /// <summary>
        /// The overloads without a threadSafe argument pass true.
        /// </summary>
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, IXpoDataStoreProvider dataStoreProvider, ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource) : this(selectDataSecurityProvider, dataStoreProvider, typesInfo, xpoTypeInfoSource, true) {
        }
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, IXpoDataStoreProvider dataStoreProvider) : this(selectDataSecurityProvider, dataStoreProvider, true) {
        }
        public SecuredObjectSpaceProvider(ISelectDataSecurityProvider selectDataSecurityProvider, String databaseConnectionString, IDbConnection connection) : this(selectDataSecurityProvider, databaseConnectionString, connection, true) {
        }
        public bool AllowICommandChannelDoWithSecurityContext {
            get { return allowICommandChannelDoWithSecurityContext; }
            set { allowICommandChannelDoWithSecurityContext = value; }
        }
        /// <summary>
        /// Outside subscribers see the request first, with the provider as sender. If none sets
        /// Handled, a CriteriaPatcher is built from the class info and security context and the
        /// request is marked handled, so a patcher is always assigned.
        /// </summary>
        private void CurrentObjectLayer_CustomSecurityCriteriaPatcher(Object sender, CustomSecurityCriteriaPatcherEventArgs e) {
            if(CustomSecurityCriteriaPatcher != null) {
                CustomSecurityCriteriaPatcher(this, e);
            }
            if(!e.Handled) {
                e.CustomSecurityCriteriaPatcher = new CriteriaPatcher(e.ClassInfo, e.SecurityContext);
                e.Handled = true;
            }
        }
        [DefaultValue(false)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool AllowReloadPermissions { get; set; } = false;
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected virtual UnitOfWork CreateExtensionUnitOfWork(IDataLayer dataLayer) {
            return CreateUnitOfWork(dataLayer);
        }
    }
}
