/*
 * Tests whether an object fits a criteria string.
 */
namespace DevExpress.ExpressApp.Security {
    public interface ISecurityExpressionEvaluator {
        bool Fit(string criteriaString, object targetObject);
    }
}
