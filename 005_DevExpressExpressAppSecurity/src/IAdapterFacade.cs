/*
 * Declares what an adapter facade offers for one kind of object space. It tells whether it handles
 * the space and gives its scope key, unit of work and real space. It loads and prefetches a
 * permissions provider, resolves real objects and checks deletion. It also tries to read a cached
 * member grant result.
 */
using DevExpress.ExpressApp.Security.Adapters;
using System;

namespace DevExpress.ExpressApp.Security {
    [System.ComponentModel.DXHelpExcludeAttribute(true), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IAdapterFacade {
        bool CanHandle(DevExpress.ExpressApp.IObjectSpace objectSpace);
        DevExpress.ExpressApp.IObjectSpace GetRealObjectSpace(DevExpress.ExpressApp.IObjectSpace objectSpace);
        int GetScopeKey(DevExpress.ExpressApp.IObjectSpace objectSpace);
        object GetUnitOfWork(DevExpress.ExpressApp.IObjectSpace objectSpace);

        object GetPermissionsProvider(DevExpress.ExpressApp.IObjectSpace objectSpace, Type providerType, object providerId);
        /// <summary>
        /// Returns the resolved object and, through realObjectSpace, the space it was resolved in.
        /// </summary>
        object GetRealObject(object targetObject, DevExpress.ExpressApp.IObjectSpace objectSpace, out DevExpress.ExpressApp.IObjectSpace realObjectSpace);
        void PrefetchPermissionsProvider(object permissionsProvider);

        bool IsDeletedObject(DevExpress.ExpressApp.IObjectSpace objectSpace, Type type, object targetObject);

        bool TryGetIsGrantedCache(object targetObject, string memberName, out bool resultIsGranted);        
    }
}
