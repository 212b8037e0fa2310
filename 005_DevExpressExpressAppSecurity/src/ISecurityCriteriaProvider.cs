/*
 * Both interfaces return lists of criteria strings for a type, either for the whole object or for
 * one member. ISecurityCriteriaProvider3 adds an IPermissionDictionary parameter to each method.
 */
using System;
using System.Collections.Generic;
namespace DevExpress.ExpressApp.Security {
    public interface ISecurityCriteriaProvider2 {
        IList<string> GetObjectCriteria(Type type);
        IList<string> GetMemberCriteria(Type type, string memberName);
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public interface ISecurityCriteriaProvider3 {
        IList<string> GetObjectCriteria(Type type, IPermissionDictionary permissionDictionary);
        IList<string> GetMemberCriteria(Type type, string memberName, IPermissionDictionary permissionDictionary);
    }
}
