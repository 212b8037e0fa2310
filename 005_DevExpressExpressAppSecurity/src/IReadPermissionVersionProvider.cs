/*
 * Works on read-permission version maps from string to int. It completes an initial map and
 * compares an initial and a current map for a list of target types.
 */
using System.Collections.Generic;
using System.ComponentModel;


namespace DevExpress.ExpressApp.Security {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IReadPermissionVersionProvider {
        System.Collections.Generic.Dictionary<string, int> CompleteVersion(System.Collections.Generic.Dictionary<string, int> initial);
        bool CompareReadPermissionVersion(System.Collections.Generic.List<string> targetTypes, System.Collections.Generic.Dictionary<string, int> initial, System.Collections.Generic.Dictionary<string, int> current);        
    }
}
