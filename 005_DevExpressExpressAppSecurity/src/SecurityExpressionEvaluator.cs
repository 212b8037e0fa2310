using System;
using System.Collections.Concurrent;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Evaluates permission criteria on objects of one object space. Parsed criteria are kept per
    /// criteria string for the whole process.
    /// </summary>
    public class SecurityExpressionEvaluator : ISecurityExpressionEvaluator {
        private static readonly ConcurrentDictionary<string, CriteriaOperator> parsedCriteria = new ConcurrentDictionary<string, CriteriaOperator>();
        public SecurityExpressionEvaluator(IObjectSpace objectSpace) {
            ObjectSpace = objectSpace;
        }
        public IObjectSpace ObjectSpace { get; private set; }
        /// <summary>
        /// An empty criteria fits every object. A null object fits no criteria.
        /// </summary>
        public bool Fit(string criteriaString, object targetObject) {
            if(string.IsNullOrEmpty(criteriaString)) {
                return true;
            }
            if(targetObject == null) {
                return false;
            }
            CriteriaOperator criteria = parsedCriteria.GetOrAdd(criteriaString, p => CriteriaOperator.Parse(p));
            return new ExpressionEvaluator(criteria).Fit(targetObject);
        }
    }
}
