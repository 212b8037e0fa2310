/*
 * Gives the middle-tier server XPO object spaces whose units of work read and write through a
 * given IMiddleTierSerializableObjectLayer instead of a database connection. Type information
 * comes from the global XafTypesInfo instance. Object space creation goes through
 * ObjectSpaceFactory with the two virtual hooks below, so a subclass can change the unit of work
 * or the object space type. Schema updates are not supported.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using System;
using System.ComponentModel;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class MiddleTierServerObjectSpaceProvider : IObjectSpaceProvider {
        private IMiddleTierSerializableObjectLayer securedObjectLayer;
        public SchemaUpdateMode SchemaUpdateMode { get; set; } = SchemaUpdateMode.None;
        public MiddleTierServerObjectSpaceProvider(IMiddleTierSerializableObjectLayer securedObjectLayer) {
            Guard.ArgumentNotNull(securedObjectLayer, "securedObjectLayer");
            // Type info is initialized before any object space can be requested, since EntityStore
            // reads the XPO entity store from it.
            XpoTypesInfoHelper.ForceInitialize();
            this.securedObjectLayer = securedObjectLayer;
        }

        protected virtual UnitOfWork CreateUnitOfWork(IObjectLayer objectLayer) {
            return new UnitOfWork(objectLayer);
        }
        protected virtual XPObjectSpace CreateObjectSpaceCore(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, CreateUnitOfWorkHandler createUnitOfWork) {
            return new XPObjectSpace(typesInfo, xpoTypeInfoSource, createUnitOfWork);
        }
        public virtual IObjectSpace CreateObjectSpace() {
            return ObjectSpaceFactory.CreateObjectSpace(TypesInfo, (XpoTypeInfoSource)EntityStore, 
                securedObjectLayer, CreateUnitOfWork, CreateObjectSpaceCore);
        }

        public ITypesInfo TypesInfo {
            get { return XafTypesInfo.Instance; }
        }

        public IEntityStore EntityStore {
            // CreateObjectSpace casts this store to XpoTypeInfoSource.
            get { return ((DevExpress.ExpressApp.DC.TypesInfo)XafTypesInfo.Instance).FindEntityStore(typeof(XpoTypeInfoSource)); }
        }

        public Type ModuleInfoType {
            get { return typeof(DevExpress.ExpressApp.Xpo.Updating.ModuleInfo); }
        }

        public CheckCompatibilityType? CheckCompatibilityType { get; set; }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string ConnectionString {
            // There is no connection string here; the getter always returns an empty string and
            // the setter discards the value.
            get { return ""; } set { }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) {
            // Only a non-updating request is served, as a plain object space.
            if(allowUpdateSchema) {
                throw new NotSupportedException();
            }
            return CreateObjectSpace();
        }
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public void UpdateSchema() {
            throw new NotSupportedException();
        }
    }
}
