/*
 * Rewrites a criteria tree so every property that refers to the top-level object gets a persistent
 * prefix. For example, with prefix "Owner.", "Name" becomes "Owner.Name" and a this-property
 * becomes "Owner". Inside aggregates and joins, the depth is tracked, so only references that
 * climb back to the top level with "^." are prefixed, and they get extra "^." where prefixing
 * lengthened the collection path.
 */
using System;
using System.Text;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
namespace DevExpress.ExpressApp.Security.Xpo {
	internal class TopLevelPropertiesPrefixer : ClientCriteriaVisitorBase {
		#region ClientCriteriaVisitorBase Members
		protected override CriteriaOperator Visit(OperandProperty theOperand) {
			// Only a prefix ending in a dot can stand in for a this-property by dropping that dot.
			bool hasDotSuffixer = Prefix != null && Prefix.Length > 0 && Prefix[Prefix.Length - 1] == '.';
			if(inAggregateOperand == 0) {
				if(hasDotSuffixer && EvaluatorProperty.GetIsThisProperty(theOperand.PropertyName)) {
					return new OperandProperty(Prefix.Remove(Prefix.Length - 1));
				}
				return new OperandProperty(Prefix + theOperand.PropertyName);
			}
			// Inside an aggregate, the leading "^." parts are counted and stripped. The property
			// reaches the top level only when that count, plus the extra levels added by
			// prefixing, equals the current depth.
			int levelsDown = 0;
			string calcedOperandName = theOperand.PropertyName;
			while(calcedOperandName.StartsWith("^.")) {
				levelsDown++;
				calcedOperandName = calcedOperandName.Substring(2);
			}
			int compareLevelsDown = levelsDown + patchedLevels;
			// Example: collection "Orders" prefixed to "Owner.Orders" gives depth 2 and
			// patchedLevels 1, if split-part counts are 1 and 2. Then "^.Name" has levelsDown 1,
			// compares 2 = 2, and becomes "^.^.Owner.Name".
			if(inAggregateOperand == compareLevelsDown) {
				StringBuilder propName = new StringBuilder();
				for(int i = 0; i < compareLevelsDown; ++i) {
					propName.Append("^.");
				}
				if(hasDotSuffixer && EvaluatorProperty.GetIsThisProperty(calcedOperandName)) {
					propName.Append(Prefix, 0, Prefix.Length - 1);
				}
				else {
					propName.Append(Prefix);
					propName.Append(calcedOperandName);
				}
				return new OperandProperty(propName.ToString());
			}
			// References to the collection element or to an intermediate level keep their original
			// form.
			return theOperand;
		}
        protected override CriteriaOperator Visit(AggregateOperand theOperand, bool processCollectionProperty) {
            // The collection property is evaluated at the current depth, so a top-level collection
            // receives the prefix.
            OperandProperty patchedCollectionProperty = (OperandProperty)Process(theOperand.CollectionProperty);
            int originalDepth = MemberInfoCollection.GetSplitPartsCount(theOperand.CollectionProperty.PropertyName);
            int patchedDepth = MemberInfoCollection.GetSplitPartsCount(patchedCollectionProperty.PropertyName);
            // Depth grows by the parts in the patched path, and patchedLevels by the parts
            // prefixing added. Both are restored in finally, so siblings and exceptions leave the
            // counters unchanged.
            inAggregateOperand += patchedDepth;
            patchedLevels += (patchedDepth - originalDepth);
            CriteriaOperator condition;
            CriteriaOperator aggregatedExpression;
            try {
                condition = Process(theOperand.Condition);
                aggregatedExpression = Process(theOperand.AggregatedExpression);
            }
            finally {
                patchedLevels -= (patchedDepth - originalDepth);
                inAggregateOperand -= patchedDepth;
            }
            // If nothing changed, the original instance is returned, so unchanged subtrees keep
            // their identity.
            if(ReferenceEquals(patchedCollectionProperty, theOperand.CollectionProperty) &&
                ReferenceEquals(condition, theOperand.Condition) &&
                ReferenceEquals(aggregatedExpression, theOperand.AggregatedExpression)) {
                return theOperand;
            }
            return new AggregateOperand(patchedCollectionProperty, aggregatedExpression, theOperand.AggregateType, condition);
        }
		protected override CriteriaOperator Visit(JoinOperand theOperand) {
			// A join opens one new level, so its inner properties need "^." to reach the top
			// level.
			inAggregateOperand++;
			try {
				return base.Visit(theOperand);
			}
			finally {
				inAggregateOperand--;
			}
		}
		#endregion
		private static CriteriaOperator GetPrefixed(string prefix, CriteriaOperator criteriaOperator) {
			TopLevelPropertiesPrefixer result = new TopLevelPropertiesPrefixer(prefix);
			return result.Process(criteriaOperator);
		}
		private TopLevelPropertiesPrefixer(string prefix) { Prefix = prefix; }
		protected readonly string Prefix;
		/// <summary>
		/// Each call uses a new visitor, so both counters start at zero.
		/// </summary>
		public static CriteriaOperator PatchAliasPrefix(string persistentPrefix, CriteriaOperator criteriaOperator) {
			return GetPrefixed(persistentPrefix, criteriaOperator);
		}
		/// <summary>
		/// Current nesting depth, counted in collection path parts for aggregates and as one per
		/// join.
		/// </summary>
		private int inAggregateOperand;
		/// <summary>
		/// How many path parts prefixing added to the enclosing aggregate collection paths.
		/// </summary>
		private int patchedLevels;
	}
}
