/*
 * Decides, for the classes of an XPO dictionary, whether objects and members may be read, written,
 * created or deleted. It also builds the criteria that filter selected rows and blank out member
 * values the user may not read. Each question goes to the ISelectDataSecurity given at
 * construction, either as a permission request for one object or member, or as criteria strings
 * that are OR-combined and parsed through the SecurityContext. Intermediate (link) objects are
 * judged by both linked objects, and shared parts by their Entity. Parsed criteria and member
 * eligibility are cached per instance, and the expression evaluator is created on the first
 * permission check and then reused.
 */
namespace DevExpress.ExpressApp.Security.ClientServer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using DevExpress.Data.Filtering;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.DC.ClassGeneration;
    using DevExpress.Xpo;
    using DevExpress.Xpo.Helpers;
    using DevExpress.Xpo.Metadata;
    using DevExpress.Xpo.Metadata.Helpers;
    using DevExpress.ExpressApp.Utils;
    using Guard = DevExpress.ExpressApp.Utils.Guard;

    public class SecurityRule2 : ISecurityRule2 {
        /// <summary>
        /// Every class of the dictionary passed to the constructor, copied into an array once, so
        /// classes added to the dictionary later are not included.
        /// </summary>
        readonly XPClassInfo[] supportedObjectTypes;
        /// <summary>
        /// Parsed criteria keyed by the OR-combined criteria string, so an identical permission set
        /// is parsed only once per instance.
        /// </summary>
        readonly Dictionary<string, CriteriaOperator> criteriaDictionary = new Dictionary<string, CriteriaOperator>();
        /// <summary>
        /// Results of CanGetMemberExpression keyed by class and then by member; filled lazily and
        /// never cleared.
        /// </summary>
        readonly Dictionary<XPClassInfo, Dictionary<XPMemberInfo, bool>> canGetMemberExpressionDictionary = new Dictionary<XPClassInfo, Dictionary<XPMemberInfo, bool>>();
        readonly ISelectDataSecurity security;
        /// <summary>
        /// Null until the first IsGrantedCore call, which builds it from that call's context; later
        /// calls reuse it whatever context they pass.
        /// </summary>
        ISecurityExpressionEvaluator expressionEvaluator;
        public XPClassInfo[] SupportedObjectTypes {
            get { return supportedObjectTypes; }
        }
        public SecurityRule2(XPDictionary dic, ISelectDataSecurity security) {
            supportedObjectTypes = dic.Classes.Cast<XPClassInfo>().ToArray();
            // A null security falls back to AnonymousSelectDataSecurity, so no later call has to
            // null-check it.
            this.security = security ?? new AnonymousSelectDataSecurity();
        }
        /// <summary>
        /// Asks the security object about one object, or one member when memberName is non-null.
        /// The request is built from targetObject's runtime type, so targetObject must not be null.
        /// </summary>
        bool IsGrantedCore(SecurityContext context, object targetObject, string memberName, string operation) {
            if (expressionEvaluator == null) {
                expressionEvaluator = new SimpleSecurityExpressionEvaluator(context);
            }
            IPermissionRequest permissionRequest = new NoCacheablePermissionRequest(new ServerPermissionRequest(targetObject.GetType(), targetObject, memberName, operation, expressionEvaluator, null));
            return security.IsGranted(permissionRequest);
        }
        /// <summary>
        /// True for members whose name starts with "Alias_" and whose type is a constructed
        /// IPersistentInterfaceData&lt;&gt; interface; such members get no member checks or
        /// expressions below.
        /// </summary>
        bool IsReferenceToPersistentInterfaceData(XPMemberInfo memberInfo) {
            return memberInfo.Name.StartsWith("Alias_") && IsPersistentInterfaceDataType(memberInfo.MemberType);
        }
        bool IsPersistentInterfaceDataType(Type type) {
            return type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IPersistentInterfaceData<>);
        }
        /// <summary>
        /// Folds all criteria strings together with CriteriaHelper.Or, starting from the literal
        /// "default", and parses the result on the parent session. Returns null for an empty list
        /// or an empty combined string; a combined string seen before returns the cached operator
        /// instead of being parsed again.
        /// </summary>
        CriteriaOperator ParseCriteriaList(SecurityContext context, IList<string> criteriaList) {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(criteriaList, "criteriaList");
            CriteriaOperator result = null;
            if (criteriaList.Count > 0) {
                string criteria = "default";
                foreach (string oneOfObjectPermissionsCriteria in criteriaList) {
                    criteria = CriteriaHelper.Or(criteria, oneOfObjectPermissionsCriteria);
                }
                if (!string.IsNullOrEmpty(criteria) && !criteriaDictionary.TryGetValue(criteria, out result)) {
                    result = context.ParseCriteriaOnParentSession(criteria);
                    criteriaDictionary.Add(criteria, result);
                }
            }
            return result;
        }
        /// <summary>
        /// True when member criteria may be applied: the class has a CLR type and is neither an
        /// intermediate object nor a shared part, the member's type is not a shared part, and the
        /// member is not an Alias_ reference to persistent interface data. Computed once per class
        /// and member, then cached.
        /// </summary>
        protected bool CanGetMemberExpression(XPClassInfo classInfo, XPMemberInfo memberInfo) {
            bool result = false;
            Dictionary<XPMemberInfo, bool> innerDictionary;
            if (!canGetMemberExpressionDictionary.TryGetValue(classInfo, out innerDictionary)) {
                innerDictionary = new Dictionary<XPMemberInfo, bool>();
                canGetMemberExpressionDictionary.Add(classInfo, innerDictionary);
            }
            if (!innerDictionary.TryGetValue(memberInfo, out result)) {
                result = (classInfo.ClassType != null) && !IsIntermediateObjectType(classInfo.ClassType) && !IsSharedPartType(classInfo.ClassType) && !IsSharedPartType(memberInfo.MemberType) && !IsReferenceToPersistentInterfaceData(memberInfo);
                innerDictionary.Add(memberInfo, result);
            }
            return result;
        }
        internal virtual bool IsIntermediateObjectType(Type type) {
            return typeof(IntermediateObject).IsAssignableFrom(type) || typeof(IDCIntermediateObject).IsAssignableFrom(type);
        }
        internal virtual bool IsSharedPartType(Type type) {
            return typeof(ISharedPart).IsAssignableFrom(type);
        }
        /// <summary>
        /// Shared parts are checked against their Entity; every other object is checked as itself.
        /// </summary>
        internal virtual bool IsGranted(SecurityContext context, object targetObject, string memberName, string operation, bool isParentSession) {
            bool isGranted;
            if(!TryGetIsGrantedForSharedPart(context, targetObject, memberName, operation, isParentSession, out isGranted)) {
                isGranted = IsGrantedCore(context, targetObject, memberName, operation);
            }
            return isGranted;
        }
        internal virtual bool TryGetIsGrantedForSharedPart(SecurityContext context, object targetObject, string memberName, string operation, bool isParentSession, out bool isGranted) {
            ISharedPart sharedPart = targetObject as ISharedPart;
            if (sharedPart != null) {
                isGranted = IsGrantedCore(context, sharedPart.Entity, memberName, operation);
                return true;
            }
            isGranted = false;
            return false;
        }
        /// <summary>
        /// Recognizes both IntermediateObject and IDCIntermediateObject and returns their two
        /// linked objects; both outs are null for any other object.
        /// </summary>
        internal virtual bool IsIntermediateObject(object theObject, out object leftObject, out object rightObject) {
            IntermediateObject intermediateObject = theObject as IntermediateObject;
            if (intermediateObject != null) {
                leftObject = intermediateObject.LeftIntermediateObjectField;
                rightObject = intermediateObject.RightIntermediateObjectField;
                return true;
            }
            IDCIntermediateObject dcIntermediateObject = theObject as IDCIntermediateObject;
            if (dcIntermediateObject != null) {
                leftObject = dcIntermediateObject.LeftObject;
                rightObject = dcIntermediateObject.RightObject;
                return true;
            }
            leftObject = null;
            rightObject = null;
            return false;
        }
        /// <summary>
        /// An intermediate object is granted only when the operation is granted at object level on
        /// both of its ends. For any other object this returns false with isGranted false, telling
        /// the caller to check the object itself.
        /// </summary>
        internal virtual bool TryGetIsGrantedForIntermediateObject(SecurityContext context, object targetObject, string operation, bool isParentSession, out bool isGranted) {
            object leftIntermediateObjectField;
            object rightIntermediateObjectField;
            if (IsIntermediateObject(targetObject, out leftIntermediateObjectField, out rightIntermediateObjectField)) {
                isGranted = IsGranted(context, leftIntermediateObjectField, null, operation, isParentSession) &&
                    IsGranted(context, rightIntermediateObjectField, null, operation, isParentSession);
                return true;
            }
            isGranted = false;
            return false;
        }
        /// <summary>
        /// Returns null when the security object reports no member criteria, which callers treat as
        /// no restriction on that member.
        /// </summary>
        protected virtual CriteriaOperator GetMemberCriteriaCore(SecurityContext context, Type type, string memberName) {
            CriteriaOperator result = null;
            IList<string> criteriaList = security.GetMemberCriteria(type, memberName);
            if (criteriaList != null && criteriaList.Count > 0) {
                result = ParseCriteriaList(context, criteriaList);
            }
            return result;
        }
        /// <summary>
        /// Intermediate objects need Write on both ends. Objects with a session map their state to
        /// an operation: new gives Create, marked deleted gives Delete, otherwise Write. Delete is
        /// checked alone. Objects without ISessionProvider pass only when they are non-null and
        /// their type is not secured by SecurityStrategy.
        /// </summary>
        public virtual bool ValidateObjectOnSave(SecurityContext context, object targetObject) {
            bool isGranted;
            if(!TryGetIsGrantedForIntermediateObject(context, targetObject, "Write", true, out isGranted)) {
                ISessionProvider sessionProvider = targetObject as ISessionProvider;
                if (sessionProvider != null) {
                    string operation;
                    if (sessionProvider.Session.IsNewObject(targetObject)) {
                        operation = "Create";
                    } else {
                        operation = sessionProvider.Session.IsObjectMarkedDeleted(targetObject) ? "Delete" : "Write";
                    }
                    isGranted = IsGranted(context, targetObject, null, operation, true);
                    // Reassigning operation lets the next branch run too, so a new object needs
                    // Create, Write and Read; e.g. Create and Write granted without Read fails.
                    if (operation == "Create" && isGranted) {
                        operation = "Write";
                        isGranted = IsGranted(context, targetObject, null, operation, true);
                    }
                    if (operation == "Write" && isGranted) {
                        isGranted = IsGranted(context, targetObject, null, "Read", true);
                    }
                } else {
                    isGranted = (targetObject != null) && !SecurityStrategy.IsSecuredType(targetObject.GetType());
                }
            }
            return isGranted;
        }
        /// <summary>
        /// Plain members compare by Equals. References compare by identity, or by equal key values
        /// when the referenced class has a key property and both sides are non-null.
        /// </summary>
        bool AreEqual(XPMemberInfo memberInfo, object left, object right) {
            if (memberInfo.ReferenceType == null) {
                return object.Equals(left, right);
            }
            else {
                if (left == right) {
                    return true;
                }
                else {
                    return (memberInfo.ReferenceType.KeyProperty != null) && (left != null) && (right != null) &&
                        object.Equals(memberInfo.ReferenceType.KeyProperty.GetValue(right), memberInfo.ReferenceType.KeyProperty.GetValue(left));
                }
            }
        }
        /// <summary>
        /// When the security object implements ISupportOptimizedPermissionRequestProcessor with the
        /// optimized processor enabled, every loaded object passes without a per-object check.
        /// Otherwise intermediate objects need Read on both ends and all others need Read
        /// themselves.
        /// </summary>
        public virtual bool ValidateObjectOnSelect(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad) {
            Guard.ArgumentNotNull(realObjectOnLoad, "realObjectOnLoad");
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(classInfo, "classInfo");
            bool result;
            ISupportOptimizedPermissionRequestProcessor performanceStrategy = security as ISupportOptimizedPermissionRequestProcessor;
            if (performanceStrategy != null && performanceStrategy.UseOptimizedPermissionRequestProcessor) {
                result = true;
            }
            else if (!TryGetIsGrantedForIntermediateObject(context, realObjectOnLoad, "Read", true, out result)) {
                result = IsGranted(context, realObjectOnLoad, null, "Read", true);
            }
            return result;
        }
        /// <summary>
        /// Returns true with parsed object criteria only for a class that has a CLR type, is
        /// neither an intermediate object nor a shared part, and has at least one criteria string;
        /// otherwise returns false with null criteria.
        /// </summary>
        public virtual bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria) {
            Guard.ArgumentNotNull(classInfo, "classInfo");
            criteria = null;
            if (classInfo.ClassType == null) {
                return false;
            }
            if (IsIntermediateObjectType(classInfo.ClassType) || IsSharedPartType(classInfo.ClassType)) {
                return false;
            }
            IList<string> criteriaList = security.GetObjectCriteria(classInfo.ClassType);
            if (criteriaList == null || criteriaList.Count == 0) {
                return false;
            }
            criteria = ParseCriteriaList(context, criteriaList);
            return true;
        }
        /// <summary>
        /// Returns true to leave a member out of the save. An unreadable member is skipped only
        /// when its value is null or its type's default (per DefaultValuesHelper) and nothing was
        /// loaded, i.e. the hidden value was never set. A readable but unwritable member is skipped
        /// when its value equals the loaded one per AreEqual.
        /// </summary>
        public virtual bool IsDoNotSaveMember(SecurityContext securityContext, object theObject, XPMemberInfo memberInfo, object value, object valueOnLoad) {
            Guard.ArgumentNotNull(theObject, "theObject");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            if (!IsGranted(securityContext, theObject, memberInfo.Name, "Read", true)) {
                if (((value == null) || value.Equals(DefaultValuesHelper.GetDefaultValue(XafTypesInfo.Instance.FindTypeInfo(memberInfo.MemberType)))) && (valueOnLoad == null)) {
                    return true;
                }
            }
            else if (!IsGranted(securityContext, theObject, memberInfo.Name, "Write", true) && AreEqual(memberInfo, value, valueOnLoad)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Shared-part plumbing passes without a check: members typed as shared parts, the
        /// "_Instance" member and persistent-interface-data "_Data" members of a shared part, and
        /// Alias_ references to persistent interface data. Members of intermediate objects pass as
        /// well, since those objects are checked at object level. Every other member needs Write on
        /// that member.
        /// </summary>
        public virtual bool ValidateMemberOnSave(SecurityContext context, XPMemberInfo memberInfo, object targetObject) {
            Guard.ArgumentNotNull(targetObject, "targetObject");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            if (IsSharedPartType(memberInfo.MemberType)
                    || (memberInfo.Name == "_Instance" && IsSharedPartType(targetObject.GetType()))
                    || ((memberInfo.Name).EndsWith("_Data")
                        && IsSharedPartType(targetObject.GetType()) && IsPersistentInterfaceDataType(memberInfo.MemberType))
                    || IsReferenceToPersistentInterfaceData(memberInfo)) {
                return true;
            }
            object leftIntermediateObjectField;
            object rightIntermediateObjectField;
            if (IsIntermediateObject(targetObject, out leftIntermediateObjectField, out rightIntermediateObjectField)) {
                return true;
            }
            return IsGranted(context, targetObject, memberInfo.Name, "Write", true);
        }
        /// <summary>
        /// Deleting an intermediate object is checked as Write on both of its ends rather than as
        /// Delete; other objects need Delete.
        /// </summary>
        public virtual bool ValidateObjectOnDelete(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad) {
            bool isGranted;
            if (!TryGetIsGrantedForIntermediateObject(context, realObjectOnLoad, "Write", true, out isGranted)) {
                isGranted = IsGranted(context, realObjectOnLoad, null, "Delete", true);
            }
            return isGranted;
        }
        /// <summary>
        /// Returns false, leaving the member selected unchanged, when member expressions do not
        /// apply or no member criteria exist. Criteria equal to
        /// ServerPermissionRequestProcessor.FalseCriteriaOperator become a constant null. Any other
        /// criteria C become Iif(C, Member, null), so with C = [Owner] = 'A' on Salary, the column
        /// holds Salary for rows owned by A and null for all other rows.
        /// </summary>
        public virtual bool GetSelectMemberExpression(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, out CriteriaOperator expression) {
            Guard.ArgumentNotNull(classInfo, "classInfo");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            bool result = false;
            expression = null;
            if (CanGetMemberExpression(classInfo, memberInfo)) {
                expression = GetMemberCriteriaCore(context, classInfo.ClassType, memberInfo.Name);
                if (expression != null) {
                    result = true;
                    if (CriteriaOperator.CriterionEquals(expression, ServerPermissionRequestProcessor.FalseCriteriaOperator)) {
                        expression = new OperandValue(null);
                    }
                    else {
                        expression = new FunctionOperator(FunctionOperatorType.Iif, expression, new OperandProperty(memberInfo.Name), new OperandValue(null));
                    }
                }
            }
            return result;
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DXHelpExclude(true)]
        public virtual bool GetMemberExpression(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, out CriteriaOperator expression) {
            Guard.ArgumentNotNull(classInfo, "classInfo");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            expression = null;
            if (classInfo.ClassType == null) {
                return false;
            }
            if (IsIntermediateObjectType(classInfo.ClassType) || IsSharedPartType(classInfo.ClassType) || IsSharedPartType(memberInfo.MemberType) || IsReferenceToPersistentInterfaceData(memberInfo)) {
                return false;
            }
            IList<string> memberCriteriaList = security.GetMemberCriteria(classInfo.ClassType, memberInfo.Name);
            if (!(memberCriteriaList != null && memberCriteriaList.Count > 0)) {
                expression = null;
                return false;
            }
            CriteriaOperator memberCriteria = ParseCriteriaList(context, memberCriteriaList);
            if (CriteriaOperator.CriterionEquals(memberCriteria, ServerPermissionRequestProcessor.FalseCriteriaOperator)) {
                expression = new OperandValue(null);
            }
            else {
                expression = memberCriteria;
            }
            return true;
        }
    }
}
