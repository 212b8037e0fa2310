/*
 * Exposes a single read-only Criteria string.
 */
namespace DevExpress.ExpressApp.Security {
    /// <exclude/>
    public interface ICriteriaContainer {
        string Criteria { get;}
    }
}
