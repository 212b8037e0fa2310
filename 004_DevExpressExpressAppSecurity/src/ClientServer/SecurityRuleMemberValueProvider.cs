/*
 * Returns a loaded object's member value, or null when member criteria deny that member for that
 * object. GetMemberValue evaluates the member criteria from SecurityRule2 against the object
 * through context.Fit and caches the outcome per object and member name; TryGetIsGrantedCache only
 * reads that cache.
 */
namespace DevExpress.ExpressApp.Security.ClientServer {
    using System.Collections.Generic;
    using DevExpress.Data.Filtering;
    using DevExpress.ExpressApp.Utils;
    using DevExpress.Xpo;
    using DevExpress.Xpo.Metadata;

    public class SecurityRuleMemberValueProvider : SecurityRule2, IMemberValueProvider {
        /// <summary>
        /// Grant results keyed by target object, then by member name; entries are added on first
        /// read and kept for the life of this instance.
        /// </summary>
        readonly Dictionary<object, Dictionary<string, bool>> isGrantedMembersCache = new Dictionary<object, Dictionary<string, bool>>();
        public SecurityRuleMemberValueProvider(XPDictionary dic, ISelectDataSecurity security)
            : base(dic, security) {
        }
        /// <summary>
        /// Returns false for a null object, an empty member name, or a pair that GetMemberValue has
        /// not evaluated yet; it never evaluates criteria itself.
        /// </summary>
        internal bool TryGetIsGrantedCache(object targetObject, string memberName, out bool resultIsGranted) {
            bool result = false;
            resultIsGranted = false;
            Dictionary<string, bool> innerDictionary;
            if (targetObject != null && !string.IsNullOrEmpty(memberName)) {
                if (isGrantedMembersCache.TryGetValue(targetObject, out innerDictionary)) {
                    result = innerDictionary.TryGetValue(memberName, out resultIsGranted);
                }
            }
            return result;
        }
        public virtual object GetMemberValue(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, object targetObject) {
            Guard.ArgumentNotNull(classInfo, "classInfo");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            Guard.ArgumentNotNull(targetObject, "targetObject");
            bool isGranted;
            Dictionary<string, bool> innerDictionary;
            if (!isGrantedMembersCache.TryGetValue(targetObject, out innerDictionary)) {
                innerDictionary = new Dictionary<string, bool>();
                isGrantedMembersCache.Add(targetObject, innerDictionary);
            }
            if (!innerDictionary.TryGetValue(memberInfo.Name, out isGranted)) {
                // Members are readable by default: they stay granted when member expressions do
                // not apply or no member criteria exist.
                isGranted = true;
                if (CanGetMemberExpression(classInfo, memberInfo)) {
                    CriteriaOperator memberCriteria = GetMemberCriteriaCore(context, classInfo.ClassType, memberInfo.Name);
                    if (memberCriteria != null) {
                        isGranted = context.Fit(classInfo, memberCriteria, targetObject);
                    }
                }
                innerDictionary.Add(memberInfo.Name, isGranted);
            }
            if (!isGranted) {
                return null;
            }
            return memberInfo.GetValue(targetObject);
        }
    }
}
