/*
 * Hosts the secured XAF data server over WCF, building each service object from a data layer and a
 * server security object supplied by delegates. The constructors chain down to two base forms. One
 * builds a single ThreadSafeDataLayer from a connection string or a data store provider; the other
 * takes a data layer delegate directly. Both end in Initialize, which stores the settings and
 * registers a WcfServiceBehavior whose instance provider calls GetInstance. GetInstanceCore then
 * chooses between the logging server and the plain server.
 */
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;
using System.ServiceModel;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class WcfXafServiceHost : ServiceHost {

        /// <summary>
        /// Passed both to WcfServiceBehavior and to every server object that GetInstanceCore
        /// creates.
        /// </summary>
        private InstanceContextMode contextMode;
        /// <summary>
        /// Always false when the host is built from a connection string or a data store provider.
        /// </summary>
        private bool allowICommandChannelDoWithSecurityContext;

        private Func<IDataLayer> dataLayerProvider;
        private Func<IDataServerSecurity> dataServerSecurityProvider;

        /// <summary>
        /// Defaults to PerSession mode.
        /// </summary>
        public WcfXafServiceHost(string connectionString, Func<IDataServerSecurity> dataServerSecurity)
          : this(connectionString, dataServerSecurity, InstanceContextMode.PerSession) {
        }
        /// <summary>
        /// Uses the XPDictionary from XpoTypesInfoHelper's XPO type info source when no dictionary
        /// is given.
        /// </summary>
        public WcfXafServiceHost(string connectionString, Func<IDataServerSecurity> dataServerSecurity, InstanceContextMode contextMode)
          : this(connectionString, XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary, dataServerSecurity, contextMode) {
        }
        /// <summary>
        /// Builds the data store provider from the connection string, with a null IDbConnection and
        /// the flag true passed on as they are.
        /// </summary>
        public WcfXafServiceHost(string connectionString, XPDictionary dictionary, Func<IDataServerSecurity> dataServerSecurity, InstanceContextMode contextMode) :
            this(XPObjectSpaceProvider.GetDataStoreProvider(connectionString, (System.Data.IDbConnection)null, true), dictionary, dataServerSecurity, contextMode) {

        }
        public WcfXafServiceHost(IXpoDataStoreProvider dataStoreProvider, XPDictionary dictionary, Func<IDataServerSecurity> dataServerSecurity, InstanceContextMode contextMode)
          : this(dataStoreProvider, dictionary, dataServerSecurity, contextMode, typeof(WcfSecuredServer)) {
        }
        public WcfXafServiceHost(IXpoDataStoreProvider dataStoreProvider, XPDictionary dictionary, Func<IDataServerSecurity> dataServerSecurity, InstanceContextMode contextMode, Type serviceType)
            : base(serviceType) {
            IDisposable[] disposableObjects;
            // The working store and data layer are created once, when the host is constructed. The
            // lambda below returns this same ThreadSafeDataLayer to every service object.
            var threadSafeDataLayer = new ThreadSafeDataLayer(dictionary, dataStoreProvider.CreateWorkingStore(out disposableObjects));
            Func<IDataLayer> dataLayerProvider = () => threadSafeDataLayer;
            // This path always passes false for allowICommandChannelDoWithSecurityContext.
            this.Initialize(dataLayerProvider, dataServerSecurity, false, contextMode);
        }
        public WcfXafServiceHost(Func<IDataLayer> dataLayerProvider, Func<IDataServerSecurity> dataServerSecurityProvider, bool allowICommandChannelDoWithSecurityContext)
          : this(dataLayerProvider, dataServerSecurityProvider, allowICommandChannelDoWithSecurityContext, InstanceContextMode.PerSession, typeof(WcfSecuredServer)) {
        }
        public WcfXafServiceHost(Func<IDataLayer> dataLayerProvider, Func<IDataServerSecurity> dataServerSecurityProvider, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode)
          : this(dataLayerProvider, dataServerSecurityProvider, allowICommandChannelDoWithSecurityContext, contextMode, typeof(WcfSecuredServer)) {
        }
        /// <summary>
        /// Only this constructor accepts base addresses; the data-store constructors call
        /// ServiceHost without any.
        /// </summary>
        public WcfXafServiceHost(Func<IDataLayer> dataLayerProvider, Func<IDataServerSecurity> dataServerSecurityProvider, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses) {
            this.Initialize(dataLayerProvider, dataServerSecurityProvider, allowICommandChannelDoWithSecurityContext, contextMode);
        }

        void Initialize(Func<IDataLayer> dataLayerProvider, Func<IDataServerSecurity> dataServerSecurityProvider, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode) {
            this.contextMode = contextMode;
            this.allowICommandChannelDoWithSecurityContext = allowICommandChannelDoWithSecurityContext;
            this.dataLayerProvider = dataLayerProvider;
            this.dataServerSecurityProvider = dataServerSecurityProvider;
            // GetInstance runs only later, when WCF needs a service object, so the fields set
            // above are already in place by then.
            this.Description.Behaviors.Add(new WcfServiceBehavior(this.GetInstance, contextMode));
        }
        protected override void OnOpening() {
            base.OnOpening();
            // Runs after base.OnOpening and applies
            // SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior to each endpoint
            // contract in the description.
            foreach (var endpoint in this.Description.Endpoints) {
                SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior(endpoint.Contract);
            }
        }
        object GetInstance(InstanceContext instanceContext, System.ServiceModel.Channels.Message message) {
            // Both delegates are called once for each new service object. How often that happens
            // follows the instance context mode, for example once per session under PerSession.
            IDataLayer dataLayer = dataLayerProvider();
            IDataServerSecurity serverSecurity = dataServerSecurityProvider();
            return GetInstanceCore(instanceContext, message, dataLayer, serverSecurity, allowICommandChannelDoWithSecurityContext, contextMode);
        }
        /// <summary>
        /// Protected virtual, so a derived host can return another server type. By default it
        /// returns a WcfSecuredServerLogger using the shared Logger.Instance when
        /// LoggerHelper.CheckModeAndRegistryLogger returns true, and a plain WcfSecuredServer
        /// otherwise.
        /// </summary>
        protected virtual object GetInstanceCore(InstanceContext instanceContext, System.ServiceModel.Channels.Message message, IDataLayer dataLayer, IDataServerSecurity serverSecurity, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode) {
            if(LoggerHelper.CheckModeAndRegistryLogger()) {
                return new WcfSecuredServerLogger(dataLayer, serverSecurity, allowICommandChannelDoWithSecurityContext, contextMode, DevExpress.ExpressApp.MiddleTier.Logger.Instance);
            }
            return new WcfSecuredServer(dataLayer, serverSecurity, allowICommandChannelDoWithSecurityContext, contextMode);
        }
    }
}
