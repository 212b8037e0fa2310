/*
 * Builds XPObjectSpace instances whose units of work talk to the middle tier through a chain of
 * clients. A fresh factory is made for each object space, and every unit of work it creates gets a
 * new security objects cache. That cache is kept in a field, so the sessions for instant-feedback
 * sources reuse the cache of the latest unit of work.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using System;

namespace DevExpress.ExpressApp.Security.ClientServer {
    internal sealed class ObjectSpaceFactory {
        private Func<IObjectLayer, UnitOfWork> createUnitOfWork;
        /// <summary>
        /// Set by the parameterless CreateUnitOfWork and read by
        /// AsyncServerModeSourceResolveSession.
        /// </summary>
        private MiddleTierSecurityObjectsCache securityObjectsCache;
        private IMiddleTierSerializableObjectLayer securedObjectLayer;
        private XpoTypeInfoSource xpoTypeInfoSource;
        public ObjectSpaceFactory(XpoTypeInfoSource xpoTypeInfoSource, IMiddleTierSerializableObjectLayer securedObjectLayer, Func<IObjectLayer, UnitOfWork> createUnitOfWork) {
            this.createUnitOfWork = createUnitOfWork;
            this.securedObjectLayer = securedObjectLayer;
            this.xpoTypeInfoSource = xpoTypeInfoSource;
        }
        public static XPObjectSpace CreateObjectSpace(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, IMiddleTierSerializableObjectLayer securedObjectLayer, Func<IObjectLayer, UnitOfWork> createUnitOfWork, Func<ITypesInfo, XpoTypeInfoSource, CreateUnitOfWorkHandler, XPObjectSpace> createObjectSpaceCore) {
            ObjectSpaceFactory factory = new ObjectSpaceFactory(xpoTypeInfoSource, securedObjectLayer, createUnitOfWork);
            // The object space receives the parameterless CreateUnitOfWork as its handler, so each
            // unit of work it requests starts a new cache.
            XPObjectSpace result = createObjectSpaceCore(typesInfo, xpoTypeInfoSource, factory.CreateUnitOfWork);
            result.InstantFeedbackSourceResolveSession = factory.AsyncServerModeSourceResolveSession;
            result.InstantFeedbackSourceDismissSession = factory.AsyncServerModeSourceDismissSession;
            return result;
        }
        private void AsyncServerModeSourceResolveSession(ResolveSessionEventArgs args) {
            args.Session = CreateUnitOfWork(securityObjectsCache);
        }
        private void AsyncServerModeSourceDismissSession(ResolveSessionEventArgs args) {
            // Sessions created for instant-feedback sources are disposed when the source dismisses
            // them.
            if(args.Session as IDisposable is var disposable && disposable != null) {
                disposable.Dispose();
            }
        }
        private UnitOfWork CreateUnitOfWork(MiddleTierSecurityObjectsCache securityObjectCache) {
            var securityObjectLayerClient = new MiddleTierSerializableObjectLayerClient(securedObjectLayer, securityObjectCache);
            // The middle-tier client sits under a SerializableObjectLayerClient built on the XPO
            // dictionary of the type info source, and that client is the layer the unit of work is
            // created on.
            var objectLayerClient = new SerializableObjectLayerClient(securityObjectLayerClient, xpoTypeInfoSource.XPDictionary);
            return createUnitOfWork(objectLayerClient);
        }
        private UnitOfWork CreateUnitOfWork() {
            securityObjectsCache = new MiddleTierSecurityObjectsCache();
            return CreateUnitOfWork(securityObjectsCache);
        }
    }
}
