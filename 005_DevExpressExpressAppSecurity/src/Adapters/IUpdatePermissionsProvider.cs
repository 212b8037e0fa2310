/*
 * Contract returning an updated permissions provider for a given object space, type and
 * identifier.
 */
using System;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Security.Adapters {
    public interface IUpdatePermissionsProvider {
        Object GetUpdatedPermissionsProvider(IObjectSpace objectSpace, Type providerType, Object providerId);
    }
}
