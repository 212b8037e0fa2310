/*
 * Writes one diagnostic node for each step of object, member and association criteria evaluation,
 * with the permission containers' values as string attributes. Each writer checks for
 * EmptySecurityLogger first and returns, so no attribute strings are built on the ordinary path.
 * Unlike the Role node in PermissionRequestProcessor, these nodes are added with true and are not
 * followed by ToParentLevel. Every Criteria attribute goes through UpdateTrueOrFalseCriteria, so
 * allow-all and deny-all read as words rather than criteria text.
 */
using System;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Writes the steps of criteria evaluation to a diagnostic logger. Nothing is computed for the
    /// empty logger.
    /// </summary>
    public static class SecurityLogExtension {
        /// <summary>
        /// A null criteria means no restriction and becomes "True"; CriteriaHelper.FalseCriteria
        /// becomes "False"; any other text, such as "Age &gt; 5", is returned unchanged.
        /// </summary>
        public static string UpdateTrueOrFalseCriteria(string criteria) {
            if(criteria == null) {
                return "True";
            }
            return criteria == CriteriaHelper.FalseCriteria ? "False" : criteria;
        }
        /// <summary>
        /// permissionsContainer and its TargetType must be non-null, because FullName is read
        /// without a check.
        /// </summary>
        public static void WriteObjectCriteria(this ISecurityLogger logger, ObjectPermissionsContainer permissionsContainer, string criteria) {
            if(logger is EmptySecurityLogger) {
                return;
            }
            logger.AddNode("ObjectCriteria", true, Pair("TargetType", permissionsContainer.TargetType.FullName), Pair("Operation", permissionsContainer.Operation),
                Pair("IsTypeGrantedResult", permissionsContainer.IsTypeGrantedResult), Pair("IsTypeGrantedByPolicy", permissionsContainer.IsTypeGrantedByPolicy),
                Pair("AllowObjectCriteria", permissionsContainer.AllowObjectCriteria), Pair("DenyObjectCriteria", permissionsContainer.DenyObjectCriteria),
                Pair("Criteria", UpdateTrueOrFalseCriteria(criteria)));
        }
        public static void WriteMemberCriteria(this ISecurityLogger logger, MemberPermissionsContainer permissionsContainer, string criteria) {
            if(logger is EmptySecurityLogger) {
                return;
            }
            logger.AddNode("MemberCriteria", true, Pair("MemberName", permissionsContainer.MemberName), Pair("IsMemberGrantedResult", permissionsContainer.IsMemberGrantedResult),
                Pair("AllowMemberCriteria", permissionsContainer.AllowMemberCriteria), Pair("DenyMemberCriteria", permissionsContainer.DenyMemberCriteria),
                Pair("Criteria", UpdateTrueOrFalseCriteria(criteria)));
        }
        /// <summary>
        /// Logs the member criteria after they were combined with type permissions, so it records
        /// the type result next to the member result instead of the allow and deny criteria.
        /// </summary>
        public static void WriteMemberCriteriaWithObjectAndTypePermissions(this ISecurityLogger logger, MemberPermissionsContainer permissionsContainer, string criteria) {
            if(logger is EmptySecurityLogger) {
                return;
            }
            logger.AddNode("MemberCriteriaWithObjectAndTypePermissions", true, Pair("MemberName", permissionsContainer.MemberName),
                Pair("IsTypeGrantedResult", permissionsContainer.IsTypeGrantedResult), Pair("IsMemberGrantedResult", permissionsContainer.IsMemberGrantedResult),
                Pair("Criteria", UpdateTrueOrFalseCriteria(criteria)));
        }
        /// <summary>
        /// associationContainer may be null, and then the AssociatedType and AssociatedMemberName
        /// attributes are logged with null values.
        /// </summary>
        public static void WriteAssociationMemberCriteriaLog(this ISecurityLogger logger, MemberPermissionsContainer permissionsContainer, MemberPermissionsContainer associationContainer, string memberCriteria, string associationMemberCriteria, string criteria) {
            if(logger is EmptySecurityLogger) {
                return;
            }
            logger.AddNode("AssociationMemberCriteria", true, Pair("MemberName", permissionsContainer.MemberName),
                Pair("AssociatedType", associationContainer != null ? associationContainer.TargetType.FullName : null),
                Pair("AssociatedMemberName", associationContainer != null ? associationContainer.MemberName : null),
                Pair("MemberCriteria", memberCriteria), Pair("AssociationMemberCriteria", associationMemberCriteria),
                Pair("Criteria", UpdateTrueOrFalseCriteria(criteria)));
        }
        /// <summary>
        /// Values are turned to text with ToString, so booleans appear as "True" or "False"; a null
        /// value stays null instead of becoming an empty string.
        /// </summary>
        private static Tuple<string, string> Pair(string name, object value) {
            return Tuple.Create(name, value != null ? value.ToString() : null);
        }
    }
}
