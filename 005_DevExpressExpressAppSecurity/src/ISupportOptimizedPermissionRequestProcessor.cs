/*
 * Reports whether the optimized permission request processor should be used.
 */
namespace DevExpress.ExpressApp.Security {
    /// <exclude/>
    public interface ISupportOptimizedPermissionRequestProcessor {
        bool UseOptimizedPermissionRequestProcessor { get; }
    }
}
