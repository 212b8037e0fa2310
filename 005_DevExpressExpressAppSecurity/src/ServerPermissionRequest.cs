/*
 * Describes a request for one operation on an object type, target object or member, together with
 * the evaluator and optional permission dictionary used to check it. Constructors that take only a
 * target object use the target's runtime type as ObjectType, so they need a non-null target.
 * GetHashObject builds an identity key once and reuses it.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Security {
    public class ServerPermissionRequest : OperationPermissionRequestBase, IObjectTypePermissionRequest {
        public ServerPermissionRequest(object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluatorProvider)
            : this(GetObjectType(targetObject), targetObject, memberName, operation, expressionEvaluatorProvider) {
        }
        /// <summary>
        /// Same as the first constructor, except that the permission dictionary is also stored.
        /// </summary>
        public ServerPermissionRequest(object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluatorProvider, IPermissionDictionary permissionDictionary)
            : this(GetObjectType(targetObject), targetObject, memberName, operation, expressionEvaluatorProvider, permissionDictionary) {
        }
        public ServerPermissionRequest(Type objectType, object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluatorProvider)
            : this(objectType, targetObject, memberName, operation, expressionEvaluatorProvider, null) {
        }
        public ServerPermissionRequest(Type objectType, object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluatorProvider, IPermissionDictionary permissionDictionary)
            : base(operation) {

            MemberName = memberName;
            TargetObject = targetObject;
            ObjectType = objectType;
            ExpressionEvaluatorProvider = expressionEvaluatorProvider;
            PermissionDictionary = permissionDictionary;
        }
        /// <summary>
        /// Chains to the five-argument form, so PermissionDictionary stays null here.
        /// </summary>
        public ServerPermissionRequest(Type objectType, Type associatedType, object targetObject, string memberName, string operation, ISecurityExpressionEvaluator expressionEvaluatorProvider)
            : this(objectType, targetObject, memberName, operation, expressionEvaluatorProvider) {
            AssociatedType = associatedType;
        }
        object hashCodeObject;
        public override object GetHashObject() {
            // Built on the first call and cached afterwards. The key includes GetType(),
            // ObjectType, Operation, TargetObject and MemberName. AssociatedType, the evaluator
            // and PermissionDictionary are not part of it, so requests that differ only in those
            // give equal tuples.
            if (hashCodeObject == null) {
                hashCodeObject = new Tuple<Type, Type, string, object, string>(GetType(), ObjectType, Operation, TargetObject, MemberName);
            }
            return hashCodeObject;
        }
        static Type GetObjectType(object targetObject) {
            Guard.ArgumentNotNull(targetObject, "targetObject");
            // Example: a target of type Order yields ObjectType Order, even when the declared
            // variable type is a base class.
            return targetObject.GetType();
        }
        public Type ObjectType { get; private set; }
        public Type AssociatedType { get; private set; }
        public string MemberName { get; private set; }
        public ISecurityExpressionEvaluator ExpressionEvaluatorProvider { get; private set; }
        public object TargetObject { get; private set; }
        public IObjectSpace ObjectSpace {
            get {
                // Only a SecurityExpressionEvaluator exposes an object space. Any other evaluator,
                // or a null one, yields null.
                if(ExpressionEvaluatorProvider is SecurityExpressionEvaluator) {
                    return ((SecurityExpressionEvaluator)ExpressionEvaluatorProvider).ObjectSpace;
                }
                return null;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public IPermissionDictionary PermissionDictionary { get; set; }
    }
}
