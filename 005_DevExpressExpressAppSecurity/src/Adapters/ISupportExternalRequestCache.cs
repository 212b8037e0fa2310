/*
 * Contract for handing an implementer an external cache that maps string keys to Boolean results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace DevExpress.ExpressApp.Security.Adapters {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DXHelpExclude(true)]
    public interface ISupportExternalRequestCache {
        void SetRequestCache(IDictionary<string, Boolean> requestCache);
    }
}
