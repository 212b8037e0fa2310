/*
 * Adds a direct check of one operation on a type, member and object, using a given evaluator and
 * permission dictionary.
 */
using System;
namespace DevExpress.ExpressApp.Security {
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public interface ISelectDataSecurity2 : IRequestSecurity, ISecurityCriteriaProvider3 {
        bool IsGranted(Type type, string operation, string member, object targetObject, ISecurityExpressionEvaluator securityExpressionEvaluator, IPermissionDictionary permissionDictionary);
    }
}
