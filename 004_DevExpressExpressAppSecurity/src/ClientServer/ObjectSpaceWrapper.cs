/*
 * An XPO object space that clears its session before the base disposal runs, so that disposal no
 * longer refers to the unit of work it was built on.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
namespace DevExpress.ExpressApp.Security.ClientServer {
    internal class ObjectSpaceWrapper : XPObjectSpace {
        public ObjectSpaceWrapper(ITypesInfo typesInfo, XpoTypeInfoSource xpoTypeInfoSource, CreateUnitOfWorkHandler createUnitOfWorkDelegate) : base(typesInfo, xpoTypeInfoSource, createUnitOfWorkDelegate) { }
        public override void Dispose() {
            // Must stay before base.Dispose so the session is already detached when the base
            // cleanup runs.
            SetSession(null);
            base.Dispose();
        }
    }
}
