/*
 * Contract for a component whose permission dictionary can be both read and replaced.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;


namespace DevExpress.ExpressApp.Security.Adapters {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DXHelpExclude(true)]
    public interface ISupportPermissions {
        IPermissionDictionary PermissionDictionary { get; set; }
    }
}
