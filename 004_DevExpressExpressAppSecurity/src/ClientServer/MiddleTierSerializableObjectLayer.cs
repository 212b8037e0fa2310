/*
 * Serves the server side of a middle-tier data channel by running each client request against one
 * lazily built secured object layer. Most load requests return their result together with the
 * layer's security objects data. The first call resolves an ISelectDataSecurity from the provider
 * and wraps the given session in a SecuredSessionObjectLayer, a UnitOfWork over it and a
 * SerializableSecuredObjectLayer; later calls reuse that chain. Commits pass the client's cached
 * security objects along, and when Committing has subscribers the commit runs inside an object
 * space wrapper. Dispose releases the secured unit of work and then the original session.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class MiddleTierSerializableObjectLayer : IMiddleTierSerializableObjectLayer, IDisposable {
        private readonly bool allowICommandChannelDoWithSecurityContext;
        private readonly Session session;
        private readonly Func<ISelectDataSecurity> selectDataSecurityProvider;
        /// <summary>
        /// Built on first use by CreateSerializableObjectLayerCore and reused by every later
        /// request; its ParentSession is the secured UnitOfWork that CommitObjects and Dispose rely
        /// on.
        /// </summary>
        private SerializableSecuredObjectLayer serializableSecuredObjectLayer;

        /// <summary>
        /// Resolved from selectDataSecurityProvider on first use; while it stays null, the provider
        /// is asked again on the next request.
        /// </summary>
        private ISelectDataSecurity selectDataSecurity;
        /// <summary>
        /// Writes the stubs through the secured layer first and only then commits the unit of work,
        /// so the changes the layer applied reach the session beneath it.
        /// </summary>
        private static CommitObjectStubsResult[] InternalCommitChanges(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, UnitOfWork session, SerializableObjectLayer objectLayer) {
            CommitObjectStubsResult[] result = objectLayer.CommitObjects(dictionary, objectsForDelete, objectsForSave, lockingOption);
            session.CommitChanges();
            return result;
        }
        /// <summary>
        /// Passes securityObjectsData through unchanged; the parameterless overload passes null for
        /// every request other than a commit.
        /// </summary>
        private SerializableSecuredObjectLayer GetSerializableObjectLayer(IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
            selectDataSecurity = selectDataSecurity ?? selectDataSecurityProvider();
            return CreateSerializableObjectLayerCore(session, selectDataSecurity, allowICommandChannelDoWithSecurityContext, securityObjectsData);
        }
        /// <summary>
        /// Virtual so a subclass can build a different layer chain. The chain is built once, with
        /// the security given on that first call; later calls with other security reuse it.
        /// </summary>
        protected virtual SerializableSecuredObjectLayer CreateSerializableObjectLayerCore(Session session, ISelectDataSecurity securedDataServer, bool allowICommandChannelDoWithSecurityContext, IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
            ISelectDataSecurity serverSelectDataSecurity = securedDataServer ?? new AnonymousSelectDataSecurity();
            if (serializableSecuredObjectLayer == null) {
                var securityRuleProvider = new SecurityRuleProvider(session.Dictionary, serverSelectDataSecurity);
                var securedSessionObjectLayer = new SecuredSessionObjectLayer(allowICommandChannelDoWithSecurityContext, session, true, null, securityRuleProvider, null);
                var securedSession = new UnitOfWork(securedSessionObjectLayer);
                serializableSecuredObjectLayer = new SerializableSecuredObjectLayer(securedSession, true, securityObjectsData, serverSelectDataSecurity);
            }
            // Overwritten on every call, so commit data from one CommitObjects call does not carry
            // into later reads, which set it to null.
            serializableSecuredObjectLayer.permissionsToCommit = securityObjectsData;
            return serializableSecuredObjectLayer;
        }
        public MiddleTierSerializableObjectLayer(Session session, Func<ISelectDataSecurity> selectDataSecurityProvider, bool allowICommandChannelDoWithSecurityContext) {
            Guard.ArgumentNotNull(session, "session");
            Guard.ArgumentNotNull(allowICommandChannelDoWithSecurityContext, "allowICommandChannelDoWithSecurityContext");
            this.session = session;
            this.selectDataSecurityProvider = selectDataSecurityProvider;
            this.allowICommandChannelDoWithSecurityContext = allowICommandChannelDoWithSecurityContext;
        }
        public SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            SerializableSecuredObjectLayer securityObjectLayer = GetSerializableObjectLayer();
            SerializableObjectLayerResult<XPObjectStubCollection[]> result = securityObjectLayer.LoadObjects(dictionary, queries);
            // Pairs the loaded stubs with the layer's security objects data, so the client can
            // cache both from one round trip.
            return new SerializableSecurityObjectResult() { SerializableObjectLayerResults = result, ObjectPermissions = securityObjectLayer.GetSecurityObjectsData() };
        }
        public SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            SerializableSecuredObjectLayer securityObjectLayer = GetSerializableObjectLayer();
            SerializableObjectLayerResult<XPObjectStubCollection[]> result = securityObjectLayer.GetObjectsByKey(dictionary, queries);
            return new SerializableSecurityObjectResult() { SerializableObjectLayerResults = result, ObjectPermissions = securityObjectLayer.GetSecurityObjectsData() };
        }
        public SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            SerializableSecuredObjectLayer securityObjectLayer = GetSerializableObjectLayer();
            SerializableObjectLayerResult<XPObjectStubCollection> result = securityObjectLayer.LoadCollectionObjects(dictionary, refPropertyName, ownerObject);
            // Unlike the other loads, the security data is requested for the collection property
            // named by refPropertyName.
            return new SerializableSecurityObjectResult() { SerializableObjectLayerResult = result, ObjectPermissions = securityObjectLayer.GetSecurityObjectsData(refPropertyName) };
        }
        public SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
            var securedObjectLayer = GetSerializableObjectLayer(securityObjectsData);
            // ParentSession is the UnitOfWork built over the secured session layer in
            // CreateSerializableObjectLayerCore.
            var session = (UnitOfWork)securedObjectLayer.ParentSession;
            CommitObjectStubsResult[] result;
            // Without subscribers the commit runs directly; the wrapper below is built only when
            // someone listens.
            if (Committing != null) {
                if(XafTypesInfo.Instance == null) {
                    throw new InvalidOperationException("XafTypesInfo.Instance is null.");
                }
                // The wrapper needs the XPO entity store from the global types info; both missing
                // cases fail before anything is written.
                XpoTypeInfoSource xpoTypeInfoSource = (XpoTypeInfoSource)((TypesInfo)XafTypesInfo.Instance).FindEntityStore(typeof(XpoTypeInfoSource));
                if(xpoTypeInfoSource == null) {
                    throw new InvalidOperationException("XafTypesInfo.PersistentEntityStore is null.");
                }
                using(var objectSpace = new ObjectSpaceWrapper(XafTypesInfo.Instance, xpoTypeInfoSource, () => session)) {
                    // The callback raises Committing with this layer as sender and checks for
                    // subscribers again at the moment it runs.
                    var eventArgs = new UnitOfWorkDataServiceOperationEventArgs(objectSpace, session, delegate (object sender, EventArgs args) {
                        if(Committing != null) {
                            Committing(this, (DataServiceOperationEventArgs)sender);
                        }
                    });
                    try {
                        result = InternalCommitChanges(dictionary, objectsForDelete, objectsForSave, lockingOption, session, securedObjectLayer);
                    } catch {
                        throw;
                    } finally {
                        // The event args are disposed whether the commit succeeds or throws,
                        // before the using block disposes the wrapper object space.
                        eventArgs.Dispose();
                    }
                }
            } else {
                result = InternalCommitChanges(dictionary, objectsForDelete, objectsForSave, lockingOption, session, securedObjectLayer);
            }
            // The permissions go back with the commit results; the client uses the result keys to
            // re-key them.
            return new SerializableSecurityObjectResult() { CommitObjectStubsResult = result, ObjectPermissions = securedObjectLayer.GetSecurityObjectsData() };
        }

        public event EventHandler<DataServiceOperationEventArgs> Committing;
        public object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
            return GetSerializableObjectLayer().SelectData(dictionary, query, properties, groupProperties, groupCriteria);
        }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
            return GetSerializableObjectLayer().LoadDelayedProperties(dictionary, theObject, props);
        }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
            return GetSerializableObjectLayer().LoadDelayedProperties(dictionary, objects, property);
        }
        protected SerializableSecuredObjectLayer GetSerializableObjectLayer() {
            return GetSerializableObjectLayer(null);
        }
        public bool CanLoadCollectionObjects() {
            return GetSerializableObjectLayer().CanLoadCollectionObjects;
        }
        /// <summary>
        /// Purging is not offered through this layer; every call throws.
        /// </summary>
        public PurgeResult Purge() {
            throw new InvalidOperationException();
        }
        public bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) {
            return GetSerializableObjectLayer().IsParentObjectToSave(dictionary, theObject);
        }
        public bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) {
            return GetSerializableObjectLayer().IsParentObjectToDelete(dictionary, theObject);
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() {
            return GetSerializableObjectLayer().GetParentObjectsToSave();
        }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() {
            return GetSerializableObjectLayer().GetParentObjectsToDelete();
        }
        public string[] GetParentTouchedClassInfos() {
            return GetSerializableObjectLayer().GetParentTouchedClassInfos();
        }
        public void CreateObjectType(string assemblyName, string typeName) {
            GetSerializableObjectLayer().CreateObjectType(assemblyName, typeName);
        }
        public object Do(string command, object args) {
            // Commands go through the secured layer's ICommandChannel, which was built with
            // allowICommandChannelDoWithSecurityContext.
            return ((ICommandChannel)GetSerializableObjectLayer()).Do(command, args);
        }
        /// <summary>
        /// Disposes the secured unit of work first, if the chain was ever built, and then the
        /// session handed to the constructor, so this object owns that session.
        /// </summary>
        public void Dispose() {
            if (serializableSecuredObjectLayer != null) {
                serializableSecuredObjectLayer.ParentSession.Dispose();
            }
            session.Dispose();
        }
    }
}
