using DevExpress.Data.Filtering;

namespace DevExpress.ExpressApp.Security.Utils {
    /// <summary>
    /// Reads a criteria string of the permission records into an operator tree.
    /// </summary>
    public static class SecurityCriteriaLexer {
        public static CriteriaOperator Parse(string criteria) {
            return CriteriaOperator.Parse(criteria);
        }
    }
    /// <summary>
    /// Writes an operator tree back as a criteria string.
    /// </summary>
    public static class SecurityCriteriaToStringProcessor {
        public static string GetString(CriteriaOperator criteria) {
            return CriteriaOperator.ToString(criteria);
        }
    }
}
