/*
 * Contract that takes a permissions provider for prefetching and checks whether a given target
 * object can be handled.
 */
using System;
using System.ComponentModel;


namespace DevExpress.ExpressApp.Security.Adapters {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DXHelpExclude(true)]
    public interface ISupportPrefetchPermissionsProvider {
        void PrefetchPermissionsProvider(Object PermissionsProvider);
        bool CanHandle(Object targetObject);
    }
}
