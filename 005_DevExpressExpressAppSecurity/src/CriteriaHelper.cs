/*
 * String helpers that compose criteria text around two sentinels: "default", an operand that adds
 * no condition, and "1 = 0", which matches nothing. Or and And reduce these sentinels and null or
 * empty operands before wrapping both sides in parentheses.
 */
using DevExpress.Data.Filtering;
using System;

namespace DevExpress.ExpressApp.Security {
    public static class CriteriaHelper {
        public const string FalseCriteria = "1 = 0";
        public const string DefaultCriteria = "default";
        public static CriteriaOperator CriteriaOperatorFalseCriteria { get; private set; }
        /// <summary>
        /// The false literal is parsed into a CriteriaOperator once, when the class is first used.
        /// </summary>
        static CriteriaHelper() {
            CriteriaOperatorFalseCriteria = CriteriaOperator.Parse(FalseCriteria);
        }
        private static string ConcatStringWithBinaryOperator(string first, string second, string binaryOperator) {
            return string.Format("({0}) {1} ({2})", first, binaryOperator, second);
        }
        /// <summary>
        /// A "default" operand yields the other one. A false operand yields the other one, and a
        /// null or empty operand is itself returned. For example, Or("1 = 0", "A") gives "A" and
        /// Or("A", null) gives null.
        /// </summary>
        public static string Or(this string first, string second) {
            if (first == DefaultCriteria) {
                return second;
            }
            if (second == DefaultCriteria) {
                return first;
            }
            if ((first == FalseCriteria) || (String.IsNullOrEmpty(second))) {
                return second;
            }
            if ((second == FalseCriteria) || (String.IsNullOrEmpty(first))) {
                return first;
            }
            return ConcatStringWithBinaryOperator(first, second, "Or");
        }
        /// <summary>
        /// Null or empty input gives FalseCriteria, FalseCriteria gives null, and anything else is
        /// wrapped, for example "A" becomes "Not (A)".
        /// </summary>
        public static string Not(string criteria) {
            string result = FalseCriteria;
            if(!String.IsNullOrEmpty(criteria)) {
                result = criteria == FalseCriteria ? null : string.Format("Not ({0})", criteria);
            }
            return result;
        }
        /// <summary>
        /// "default" yields the other operand, and a false operand wins. A null or empty operand
        /// drops out, so And(null, "B") gives "B" and And("A", "1 = 0") gives "1 = 0".
        /// </summary>
        public static string And(this string first, string second) {
            if(first == DefaultCriteria) {
                return second;
            }
            if(second == DefaultCriteria) {
                return first;
            }
            if((first == FalseCriteria) || (String.IsNullOrEmpty(second))) {
                return first;
            }
            if((second == FalseCriteria) || (String.IsNullOrEmpty(first))) {
                return second;
            }
            return ConcatStringWithBinaryOperator(first, second, "And");
        }
        public static string Iif(string condition, string firstOperand, string secondOperand) {
            return string.Format("Iif({0}, {1}, {2})", condition, firstOperand, secondOperand);
        }
        public static string IsNull(string name) {
            return String.Format("{0} is Null", name);
        }
        public static string IsNotNull(string name) {
            return String.Format("{0} is Not Null", name);
        }
        public static bool IsDefaultCriteria(string criteria) {
            return criteria == DefaultCriteria;
        }
    }
}
