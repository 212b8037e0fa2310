/*
 * Contract for building a permission dictionary for one user from an object space, the user's type
 * and identifier.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;


namespace DevExpress.ExpressApp.Security.Adapters {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DXHelpExclude(true)]
    public interface ISupportCreatePermissions {
        IPermissionDictionary CreatePermissionDictionary(IObjectSpace objectSpace, Type userType, Object userID);
    }
}
