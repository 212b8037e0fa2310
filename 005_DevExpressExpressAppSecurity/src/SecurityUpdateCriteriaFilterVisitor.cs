/*
 * Rewrites a criteria so that property paths written against an object become paths through a
 * member named by the caller. For example, with the name "Owner", "Age > 5" becomes "Owner.Age >
 * 5" and "This" becomes "Owner". Inside an aggregate or join, only "^." references are rebased,
 * because the inner operands refer to the collection or joined object.
 */
using System;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Security.Utils;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Security.ClientServer;

namespace DevExpress.ExpressApp.Security {
    public class SecurityUpdateCriteriaFilterVisitor : ClientCriteriaVisitorBase {
        /// <summary>
        /// Set by each Update call and read by every Visit override, so an instance rewrites for
        /// one name at a time.
        /// </summary>
        string name;
        /// <summary>
        /// True while the visitor is inside an aggregate or join body, where plain operands are
        /// left alone.
        /// </summary>
        bool processParentRelatingOperator;
        protected override CriteriaOperator Visit(OperandProperty operand) {
            if(processParentRelatingOperator) {
                if(operand.PropertyName.StartsWith("^.")) {
                    // Example: "^.Id" inside an aggregate with the name "Owner" becomes
                    // "^.Owner.Id", which still points to the outer object.
                    operand.PropertyName = operand.PropertyName.Insert(2, name + ".");
                }
                return operand;
            }
            if(operand != null) {
                // Changes the visited operand's PropertyName in place rather than building a new
                // operand.
                string propertyName = operand.PropertyName.Insert(0, name + ".");
                if(operand.PropertyName == "This") {
                    propertyName = name;
                }
                operand.PropertyName = propertyName;
            }
            return base.Visit(operand);
        }
        protected override CriteriaOperator Visit(AggregateOperand theOperand, bool processCollectionProperty) {
            if(processParentRelatingOperator) {
                // A nested aggregate is returned unchanged, and the flag stays set for the
                // enclosing one.
                return theOperand;
            }
            if(theOperand != null) {
                // Example: "Items[Price > 1]" with the name "Owner" gets "Owner.Items" here, while
                // "Price" is kept.
                theOperand.CollectionProperty.PropertyName = theOperand.CollectionProperty.PropertyName.Insert(0, name + ".");
                processParentRelatingOperator = true;
            }
            var ret = base.Visit(theOperand, processCollectionProperty);
            // Reset after the body is visited so that operands after the aggregate are prefixed
            // again.
            processParentRelatingOperator = false;
            return ret;
        }
        public virtual string Update(string criteriaOperator, string name) {
            this.name = name;
            // The text is parsed, rewritten and then turned back into a string by the security
            // criteria helpers.
            var parsedCriteria = SecurityCriteriaLexer.Parse(criteriaOperator);
            var criteria = parsedCriteria.Accept(this);
            return SecurityCriteriaToStringProcessor.GetString(criteria);
        }
        public virtual CriteriaOperator Update(CriteriaOperator criteriaOperator, string name) {
            this.name = name;
            return criteriaOperator.Accept(this);
        }
        protected override CriteriaOperator Visit(JoinOperand theOperand) {
            if(processParentRelatingOperator) {
                return theOperand;
            }
            processParentRelatingOperator = true;
            var ret = base.Visit(theOperand);
            processParentRelatingOperator = false;
            return ret;
        }
    }
}
