/*
 * Decides whether a set of role permissions allows an operation (Read, Write, Create, Delete or
 * Navigate) on a type, an object or a member. It also builds criteria strings that limit which
 * objects or member values may be read. Each check yields a three-state result by consulting
 * member-criteria, member, object and type permissions, from the most specific to the least
 * specific. Conflicts inside one role and between roles are settled by the static priority flags,
 * and a remaining NotContainPermissions becomes true or false through the roles' combined default
 * policy. Association and aggregation rules reach across to the other side of a relationship by
 * calling back into IsGrantedCoreResult with back-reference checking switched off, so nested
 * checks do not follow associations again. Every check reads the dictionary given to the
 * constructor, unless a request carries its own, together with static switches that apply to all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using Collections = System.Collections;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Apart from the permissionDictionary field, all state is static. The private helpers take the
    /// dictionary as a parameter, so a single request can substitute its own dictionary without
    /// touching the instance.
    /// </summary>
    public class ServerPermissionPolicyRequestProcessor : IPermissionRequestProcessor, ISecurityCriteriaProvider2 {
        public const string SelectAllString = "*";
        internal const int MaxMembersCount = 1000;
        /// <summary>
        /// These are the separators for the MemberName text of member and member-criteria
        /// permissions. Every split uses RemoveEmptyEntries and trims each part, so "Name;
        /// Age,,Email" names the three members Name, Age and Email. The array is public and
        /// mutable, and a change applies to every instance at once.
        /// </summary>
        public static Char[] Delimiters = new Char[] { ';', ',' };
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public static bool AllowPermissionPriorityInSameRole = false;
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public static bool AllowPermissionPriorityDifferentRole = true;
        private static bool useAutoAssociationPermission = true;
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [DXHelpExclude(true)]
        public static bool NeedToCheckBackReferenceForDeny = false;
        /// <summary>
        /// The association checks in this class read this field directly, not the
        /// AssociationPermissionsMode property. They therefore do not see the Manual value that the
        /// getter reports when UseAutoAssociationPermission is false.
        /// </summary>
        private static AssociationPermissionsMode associationPermissionsMode = AssociationPermissionsMode.Auto;
        /// <summary>
        /// When true, GetSelectObjectCriteriaCore appends IsExactType criteria taken from type
        /// permissions set on descendant types. It does this only if the result does not already
        /// hold the always-false criteria.
        /// </summary>
        public static bool CheckRightsOnDescendants = false;
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public static bool UseAutoAssociationPermission {
            get { return useAutoAssociationPermission; }
            set { useAutoAssociationPermission = value; }
        }
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [DXHelpExclude(true)]
        public static AssociationPermissionsMode AssociationPermissionsMode {
            // The getter reports Manual whenever UseAutoAssociationPermission is false, whatever
            // value is stored. The setter always stores the value, so turning
            // UseAutoAssociationPermission back on makes the stored mode visible again.
            get { return UseAutoAssociationPermission ? associationPermissionsMode : AssociationPermissionsMode.Manual; }
            set { associationPermissionsMode = value; }
        }
        /// <summary>
        /// GetPermissionPolicy uses this as a tie-breaker only when a user's roles carry different
        /// default policies. The order each setting gives is described on that method.
        /// </summary>
        public static SecurityPermissionPolicy PolicyPriority = SecurityPermissionPolicy.AllowAllByDefault;
        /// <summary>
        /// These are the permissions of the current user. They are used whenever a request does not
        /// bring a dictionary of its own.
        /// </summary>
        private IPermissionDictionary permissionDictionary;
        /// <summary>
        /// Marker meaning that no criteria were produced. The criteria builders start from it, and
        /// callers compare against it to tell whether any permission contributed. NeedToAddCriteria
        /// rejects it together with null and empty text.
        /// </summary>
        private static readonly string defaultCriteria = "default";
        /// <summary>
        /// Criteria that matches no object. It is used when a type or member is not readable and no
        /// permission opens any part of it.
        /// </summary>
        private static readonly string falseCriteria = "1 = 0";
        public static readonly string TrueCriteria = "1 = 1";
        public bool IsAdministrator {
            // True as soon as the dictionary holds one IsAdministratorPermission. None of the
            // checks below consult it.
            get { return permissionDictionary.FindFirst<IsAdministratorPermission>() != null; }
        }
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.ComponentModel.DefaultValue(true)]
        [Obsolete("This member is not used anymore.")]
        public static bool CanUseCache { get; set; }
        /// <summary>
        /// The constructors differ only in how the dictionary is built. PermissionsExtractor turns
        /// either a permission list or a user into an IPermissionDictionary.
        /// </summary>
        public ServerPermissionPolicyRequestProcessor(IEnumerable<IOperationPermission> permissions)
            : this(PermissionsExtractor.GetPermissionDictionary(permissions)) {
        }
        /// <summary>
        /// Passing a mode goes through the dictionary constructor that takes a mode, and that
        /// constructor stores the mode in a static field.
        /// </summary>
        public ServerPermissionPolicyRequestProcessor(IEnumerable<IOperationPermission> permissions, AssociationPermissionsMode associationPermissionMode)
            : this(PermissionsExtractor.GetPermissionDictionary(permissions), associationPermissionMode) {
        }
        public ServerPermissionPolicyRequestProcessor(IPermissionPolicyUser permissionsProvider, AssociationPermissionsMode associationPermissionsMode)
            : this(PermissionsExtractor.GetPermissionDictionary(permissionsProvider), associationPermissionsMode) {
        }
        public ServerPermissionPolicyRequestProcessor(IPermissionPolicyUser permissionsProvider)
            : this(PermissionsExtractor.GetPermissionDictionary(permissionsProvider)) {
        }
        public ServerPermissionPolicyRequestProcessor(IPermissionDictionary permissionDictionary) {
            this.permissionDictionary = permissionDictionary;
        }
        public ServerPermissionPolicyRequestProcessor(IPermissionDictionary permissionDictionary, AssociationPermissionsMode associationPermissionsMode)
            : this(permissionDictionary) {
            // This writes the static field rather than an instance field. The mode set here
            // therefore replaces the one used by every existing and later processor.
            ServerPermissionPolicyRequestProcessor.associationPermissionsMode = associationPermissionsMode;
        }
        /// <summary>
        /// This is an exact ordinal comparison with the marker; it does not test for empty text.
        /// </summary>
        private static bool IsDefaultCriteria(string criteria) {
            return criteria == defaultCriteria;
        }
        /// <summary>
        /// True only for real criteria text; null, empty text and the marker are all rejected.
        /// </summary>
        private static bool NeedToAddCriteria(string criteria) {
            return !IsDefaultCriteria(criteria) && !string.IsNullOrEmpty(criteria);
        }
        /// <summary>
        /// Returns null for types that the type system does not know.
        /// </summary>
        private static ITypeInfo FindTypeInfo(Type type) {
            return XafTypesInfo.Instance.FindTypeInfo(type);
        }
        /// <summary>
        /// Maps a CLR type to the type registered in XafTypesInfo, and keeps the given type when
        /// nothing is registered.
        /// </summary>
        private Type GetTypeToProcess(Type targetType) {
            ITypeInfo typeInfo = FindTypeInfo(targetType);
            return GetTypeFromTypeInfo(typeInfo, targetType);
        }
        private static Type GetTypeFromTypeInfo(ITypeInfo typeInfo, Type type) {
            Type result = type;
            if (typeInfo != null) {
                result = typeInfo.Type;
            }
            return result;
        }
        /// <summary>
        /// Always reports no decision: it returns false, with result set to false. As a result,
        /// many-to-many collections never decide the outcome in GetIsDeleteGranted.
        /// </summary>
        private bool TryGetCanDeleteObjectWithManyToManyCollection(out bool result) {
            result = false;
            return false; 
        }
        /// <summary>
        /// Only Read and Write can be set on members. Create, Delete and Navigate therefore never
        /// reach member or member-criteria permissions.
        /// </summary>
        private bool IsMemberOperation(string operation) {
            return operation == "Read" || operation == "Write";
        }
        /// <summary>
        /// True when at least one non-key persistent member is either absent from the dictionary or
        /// mapped to true. False when every such member is explicitly false, and also when the type
        /// is unknown or has no non-key persistent members. Example: members Name and Age with
        /// {Name: false, Age: false} give false, while {Name: false} alone gives true because Age
        /// has no entry.
        /// </summary>
        private bool IsGrantedObjectByMemberPermissionsCore(Type targetObjectType, Dictionary<string, bool> memberDictionary) {
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetObjectType);
            if (typeInfo != null) {
                // Key members are left out, so a type counts as fully denied even when its key has
                // no member permission.
                foreach (IMemberInfo persistentMember in PersistentMembersHelper.GetPersistentMembers(typeInfo).Where(p => !p.IsKey)) {
                    bool permission = false;
                    // A member with no entry returns true at once, because an unmentioned member
                    // is not counted as denied.
                    if (!memberDictionary.TryGetValue(persistentMember.Name, out permission)) {
                        return true;
                    }
                    if (permission) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Merges member permissions into one granted flag per member name, first inside each role
        /// and then across roles. Example with the default flags: role A grants "Name" and also
        /// denies "Name", so A settles on false; role B grants "Name;Age". Across the roles false
        /// OR true gives Name = true, and Age = true.
        /// </summary>
        private Dictionary<string, bool> CreateMemberDictionary(IEnumerable<MemberOperationStatePermission> memberPermissions) {
            Dictionary<string, Dictionary<string, bool>> roleDictionary = new Dictionary<string, Dictionary<string, bool>>();
            foreach (MemberOperationStatePermission memberPermission in memberPermissions) {
                Dictionary<string, bool> memberDictionary;
                if (!roleDictionary.TryGetValue(memberPermission.RoleName, out memberDictionary)) {
                    memberDictionary = new Dictionary<string, bool>();
                    roleDictionary.Add(memberPermission.RoleName, memberDictionary);
                }
                // One permission may list several members. Names are trimmed before being used as
                // keys, but lookups are case-sensitive.
                string[] memberNames = memberPermission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);
                foreach (string memberName in memberNames) {
                    bool memberPermissionState;
                    if (!memberDictionary.TryGetValue(memberName.Trim(), out memberPermissionState)) {
                        memberDictionary[memberName.Trim()] = memberPermission.IsGranted;
                    }
                    else {
                        // Only a disagreement changes the entry, which then becomes the same-role
                        // priority value. Later permissions in that role are compared against this
                        // new value.
                        if (memberPermissionState != memberPermission.IsGranted) {
                            memberDictionary[memberName.Trim()] = AllowPermissionPriorityInSameRole;
                        }
                    }
                }
            }
            Dictionary<string, bool> resultDictionary = new Dictionary<string, bool>();
            foreach (KeyValuePair<string, Dictionary<string, bool>> roleValue in roleDictionary) {
                foreach (KeyValuePair<string, bool> valueFromRole in roleValue.Value) {
                    bool permission;
                    if (!resultDictionary.TryGetValue(valueFromRole.Key, out permission)) {
                        resultDictionary.Add(valueFromRole.Key, valueFromRole.Value);
                    }
                    else {
                        // OR lets a single allowing role win, and AND lets a single denying role
                        // win. Both operations are commutative, so the outcome does not depend on
                        // the order in which the dictionary is enumerated.
                        if (AllowPermissionPriorityDifferentRole) {
                            permission |= valueFromRole.Value;
                        }
                        else {
                            permission &= valueFromRole.Value;
                        }
                        resultDictionary[valueFromRole.Key] = permission;
                    }
                }
            }
            return resultDictionary;
        }
        /// <summary>
        /// Performs the same two-stage merge as CreateMemberDictionary, applied to member-criteria
        /// permissions. Only the IsGranted flags of the listed members count here; the criteria
        /// themselves are ignored.
        /// </summary>
        private Dictionary<string, bool> CreateMemberCriteriaDictionary(IEnumerable<MemberCriteriaOperationStatePermission> memberPermissions) {
            Dictionary<string, Dictionary<string, bool>> roleDictionary = new Dictionary<string, Dictionary<string, bool>>();
            foreach (MemberCriteriaOperationStatePermission memberPermission in memberPermissions) {
                Dictionary<string, bool> memberDictionary;
                if (!roleDictionary.TryGetValue(memberPermission.RoleName, out memberDictionary)) {
                    memberDictionary = new Dictionary<string, bool>();
                    roleDictionary.Add(memberPermission.RoleName, memberDictionary);
                }
                string[] memberNames = memberPermission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);
                foreach (string memberName in memberNames) {
                    bool memberPermissionState;
                    if (!memberDictionary.TryGetValue(memberName.Trim(), out memberPermissionState)) {
                        memberDictionary.Add(memberName.Trim(), memberPermission.IsGranted);
                    }
                    else {
                        if (memberPermissionState != memberPermission.IsGranted) {
                            memberDictionary[memberName.Trim()] = AllowPermissionPriorityInSameRole;
                        }
                    }
                }
            }
            Dictionary<string, bool> resultDictionary = new Dictionary<string, bool>();
            foreach (KeyValuePair<string, Dictionary<string, bool>> roleValue in roleDictionary) {
                foreach (KeyValuePair<string, bool> valueFromRole in roleValue.Value) {
                    bool permission;
                    if (!resultDictionary.TryGetValue(valueFromRole.Key, out permission)) {
                        resultDictionary.Add(valueFromRole.Key, valueFromRole.Value);
                    }
                    else {
                        if (AllowPermissionPriorityDifferentRole) {
                            permission |= valueFromRole.Value;
                        }
                        else {
                            permission &= valueFromRole.Value;
                        }
                        resultDictionary[valueFromRole.Key] = permission;
                    }
                }
            }
            return resultDictionary;
        }
        /// <summary>
        /// True when the member is declared on a registered descendant of currentType rather than
        /// on currentType or one of its bases. Example: with Employee deriving from Person, a
        /// member declared on Employee gives true for currentType Person and false for currentType
        /// Employee.
        /// </summary>
        private bool MemberIsUpCasted(IMemberInfo memberInfo, Type currentType) {
            return (memberInfo != null) &&
                    (memberInfo.Owner != null) &&
                    (XafTypesInfo.Instance.FindTypeInfo(memberInfo.Owner.Type) != null) &&
                    !memberInfo.Owner.Type.IsAssignableFrom(currentType) &&
                    currentType.IsAssignableFrom(memberInfo.Owner.Type);

        }
        /// <summary>
        /// Gets the type-level state for the operation. Exact-type permissions are used first, and
        /// permissions on related types are used only when no exact ones exist.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedByTypePermissions(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            IEnumerable<TypeOperationStatePermission> typePermissions = GetPermissionsIsAssignable<TypeOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            return IsGrantedByTypePermissions(typePermissions);
        }
        /// <summary>
        /// An empty sequence gives NotContainPermissions, and a single shared IsGranted value gives
        /// Allow or Deny. Mixed values go to ProcessConflictTypesRole. The sequence is enumerated
        /// several times, so it is read again on each pass.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedByTypePermissions(IEnumerable<TypeOperationStatePermission> typePermissions) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (typePermissions.Count() != 0) {
                // Each permission is compared with the first one; any difference means the set
                // holds both grants and denials.
                if (typePermissions.Any(p => p.IsGranted != typePermissions.First().IsGranted)) {
                    result = ProcessConflictTypesRole(typePermissions);
                }
                else {
                    if (typePermissions.First().IsGranted) {
                        result = SecurityPermissionStateResult.Allow;
                    }
                    else {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the object-level state. Only ObjectOperationStatePermission entries whose Criteria
        /// the evaluator finds true for targetObject are counted. They are then settled like type
        /// permissions, but through ProcessConflict.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedByObjectPermissions(object targetObject, ISecurityExpressionEvaluator expressionEvaluatorProvider, string operation, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(targetObject, "targetObject");
            Guard.ArgumentNotNull(expressionEvaluatorProvider, "expressionEvaluatorProvider");
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            Type type;
            // For an IObjectRecord, permissions are looked up by the ObjectType it reports, not by
            // the record's own CLR type.
            if (targetObject is IObjectRecord) {
                type = ((IObjectRecord)targetObject).ObjectType;
            }
            else {
                type = targetObject.GetType();
            }
            List<ObjectOperationStatePermission> targetObjectPermissions = new List<ObjectOperationStatePermission>();
            IEnumerable<ObjectOperationStatePermission> objectPermissions = permissionDictionary.GetPermissions<ObjectOperationStatePermission>(type, operation);
            // Exact-type permissions hide inherited ones: permissions on related types are read
            // only when the exact type has none for this operation.
            if (objectPermissions.Count() == 0) {
                objectPermissions = GetPermissionsIsAssignable<ObjectOperationStatePermission>(type, operation, permissionDictionary);
            }
            foreach (ObjectOperationStatePermission permission in objectPermissions) {
                // Fit decides, for each permission, whether its criteria hold for this object. A
                // permission whose criteria fail is ignored rather than treated as Deny.
                if (expressionEvaluatorProvider.Fit(permission.Criteria, targetObject)) {
                    targetObjectPermissions.Add(permission);
                }
            }
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (targetObjectPermissions.Count != 0) {
                // Disagreement among the fitting permissions is resolved per role and then across
                // roles.
                if (targetObjectPermissions.Any(p => p.IsGranted != targetObjectPermissions[0].IsGranted)) {
                    result = ProcessConflict(targetObjectPermissions);
                }
                else {
                    if (targetObjectPermissions[0].IsGranted) {
                        result = SecurityPermissionStateResult.Allow;
                    }
                    else {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
            }
            return result;
        }
        private SecurityPermissionPolicy GetPermissionPolicy(IPermissionDictionary permissionDictionary) {
            // Collects the default policy of every role in the dictionary before combining them.
            var permissionPolicies = permissionDictionary.GetPermissions<PermissionPolicy>().Select(p => p.SecurityPermissionPolicy);
            return GetPermissionPolicy(permissionPolicies);
        }
        /// <summary>
        /// Returns DenyAllByDefault when there are no policies, and the shared policy when all
        /// roles agree. Otherwise PolicyPriority sets the order. AllowAllByDefault prefers Allow,
        /// then ReadOnly, then Deny. DenyAllByDefault prefers Deny, then ReadOnly, then Allow. Any
        /// other value prefers ReadOnly, then Deny, then Allow. Example: roles with AllowAll and
        /// ReadOnly under PolicyPriority DenyAllByDefault give ReadOnlyAllByDefault.
        /// </summary>
        private SecurityPermissionPolicy GetPermissionPolicy(IEnumerable<SecurityPermissionPolicy> permissionPolicies) {
            SecurityPermissionPolicy result = SecurityPermissionPolicy.DenyAllByDefault;
            if (permissionPolicies != null && permissionPolicies.Count() != 0) {
                if (permissionPolicies.All(p => p == permissionPolicies.First())) {
                    result = permissionPolicies.First();
                }
                else {
                    if (PolicyPriority == SecurityPermissionPolicy.AllowAllByDefault) {
                        if (permissionPolicies.Any(p => p == SecurityPermissionPolicy.AllowAllByDefault)) {
                            result = SecurityPermissionPolicy.AllowAllByDefault;
                        }
                        else if (permissionPolicies.Any(p => p == SecurityPermissionPolicy.ReadOnlyAllByDefault)) {
                            result = SecurityPermissionPolicy.ReadOnlyAllByDefault;
                        }
                        else {
                            result = SecurityPermissionPolicy.DenyAllByDefault;
                        }
                    } else if(PolicyPriority == SecurityPermissionPolicy.DenyAllByDefault) {
                        if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.DenyAllByDefault)) {
                            result = SecurityPermissionPolicy.DenyAllByDefault;
                        } else if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.ReadOnlyAllByDefault)) {
                            result = SecurityPermissionPolicy.ReadOnlyAllByDefault;
                        } else {
                            result = SecurityPermissionPolicy.AllowAllByDefault;
                        }
                    } else {
                        if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.ReadOnlyAllByDefault)) {
                            result = SecurityPermissionPolicy.ReadOnlyAllByDefault;
                        } else if(permissionPolicies.Any(p => p == SecurityPermissionPolicy.DenyAllByDefault)) {
                            result = SecurityPermissionPolicy.DenyAllByDefault;
                        } else {
                            result = SecurityPermissionPolicy.AllowAllByDefault;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Groups type permissions by the full name of their ObjectType, settles each group with
        /// ProcessConflict, and lets one allowing group win. Example: Person permissions resolve to
        /// Deny and Object permissions to Allow, so the result is Allow. A denying group only sets
        /// the result when nothing has been decided yet, and the loop stops at the first Allow.
        /// </summary>
        private SecurityPermissionStateResult ProcessConflictTypesRole(IEnumerable<TypeOperationStatePermission> permissionsPolicyState) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (permissionsPolicyState != null && permissionsPolicyState.Count() != 0) {
                // Grouping by type keeps a permission on a base type from being treated as a
                // conflict inside the group for a descendant type.
                var groupedPermissions = from p in permissionsPolicyState
                                         group p by p.ObjectType.FullName into g
                                         select g.ToArray<TypeOperationStatePermission>();
                foreach (IEnumerable<TypeOperationStatePermission> roleTypePermissions in groupedPermissions) {
                    SecurityPermissionStateResult isAllowedLocal = ProcessConflict(roleTypePermissions);
                    switch (isAllowedLocal) {
                        case SecurityPermissionStateResult.Allow:
                            result = SecurityPermissionStateResult.Allow;
                            break;
                        case SecurityPermissionStateResult.Deny:
                            if (result == SecurityPermissionStateResult.NotContainPermissions) {
                                result = isAllowedLocal;
                            }
                            break;
                        case SecurityPermissionStateResult.NotContainPermissions:
                            break;
                    }
                    if (result == SecurityPermissionStateResult.Allow) {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Settles conflicting permissions in two steps. Inside one role, mixed values collapse to
        /// AllowPermissionPriorityInSameRole. Then, if all roles agree, their shared value is used;
        /// otherwise AllowPermissionPriorityDifferentRole decides. Every caller in this class
        /// passes a non-empty sequence, so uniqueRoleList has at least one element. Example with
        /// the default flags: role A {true, false} becomes false and role B is {true}; the roles
        /// disagree, so the result is Allow.
        /// </summary>
        private SecurityPermissionStateResult ProcessConflict(IEnumerable<IOperationStatePermission> permissions) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (permissions != null) {
                Dictionary<string, List<bool>> dictionaryResultByDistinctRole = new Dictionary<string, List<bool>>();
                foreach (IOperationStatePermission permission in permissions) {
                    List<bool> groupByRole;
                    if (!dictionaryResultByDistinctRole.TryGetValue(permission.RoleName, out groupByRole)) {
                        groupByRole = new List<bool>();
                        dictionaryResultByDistinctRole.Add(permission.RoleName, groupByRole);
                    }
                    groupByRole.Add(permission.IsGranted);
                }
                foreach (KeyValuePair<string, List<bool>> item in dictionaryResultByDistinctRole) {
                    if (item.Value.Count > 1) {
                        // Replacing the list with a single value leaves every role holding one
                        // value at index 0, which the next step reads.
                        if (!item.Value.All(p => p == item.Value[0])) {
                            item.Value.Clear();
                            item.Value.Add(AllowPermissionPriorityInSameRole);
                        }
                    }
                }
                // This takes one settled value per role. Roles that were not in conflict may still
                // hold several equal values, and their first value stands for them.
                List<bool> uniqueRoleList = dictionaryResultByDistinctRole.Select(p => p.Value[0]).ToList();
                if (uniqueRoleList.All(p => p == uniqueRoleList[0])) {
                    result = uniqueRoleList[0] ? SecurityPermissionStateResult.Allow : SecurityPermissionStateResult.Deny;
                }
                else {
                    result = AllowPermissionPriorityDifferentRole ? SecurityPermissionStateResult.Allow : SecurityPermissionStateResult.Deny;
                }

            }
            return result;
        }
        /// <summary>
        /// Gets the member state from the member permissions that GetPermissionsIsAssignable
        /// returns for the type. The overload below does the filtering by member name.
        /// </summary>
        private SecurityPermissionStateResult IsOperationGrantedByMemberPermissions(Type targetObjectType, string memberName, string operation, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            IEnumerable<MemberOperationStatePermission> memberPermissions = GetPermissionsIsAssignable<MemberOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            return IsOperationGrantedByMemberPermissions(targetObjectType, memberName, operation, memberPermissions);
        }
        /// <summary>
        /// Non-member operations return NotContainPermissions before the argument guards run. An
        /// empty memberName is therefore rejected only for Read and Write.
        /// </summary>
        private SecurityPermissionStateResult IsOperationGrantedByMemberPermissions(Type targetObjectType, string memberName, string operation, IEnumerable<MemberOperationStatePermission> memberPermissions) {
            if (!IsMemberOperation(operation)) {
                return SecurityPermissionStateResult.NotContainPermissions;
            }
            Guard.ArgumentNotNull(targetObjectType, "targetObjectType");
            Guard.ArgumentNotNullOrEmpty(memberName, "memberName");
            List<MemberOperationStatePermission> targetMemberPermissions = new List<MemberOperationStatePermission>();
            foreach (MemberOperationStatePermission memberPermission in memberPermissions) {
                // Keeps the permissions whose MemberName list holds memberName exactly after
                // trimming. For example, "Name,Age" matches "Age" but not "age".
                if (ContainsMemberName(memberPermission.MemberName, memberName)) {
                    targetMemberPermissions.Add(memberPermission);
                }
            }
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (targetMemberPermissions.Count != 0) {
                if (targetMemberPermissions.Any(p => p.IsGranted != targetMemberPermissions[0].IsGranted)) {
                    result = ProcessConflict(targetMemberPermissions);
                }
                else {
                    if (targetMemberPermissions[0].IsGranted) {
                        result = SecurityPermissionStateResult.Allow;
                    }
                    else {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the member-criteria state for one object. With a memberName, fitting permissions
        /// that list that member are counted. With a null or empty memberName the object as a whole
        /// is checked. Under AllowAllByDefault a fitting permission causes Deny once criteria
        /// permissions deny every non-key member; under other policies every fitting permission is
        /// counted. An Allow is then confirmed through CheckMember against the associated member on
        /// the other side.
        /// </summary>
        private SecurityPermissionStateResult IsOperationGrantedByMemberCriteriaPermissions(object targetObject, string memberName, ISecurityExpressionEvaluator expressionEvaluatorProvider, string operation, IPermissionDictionary permissionDictionary) {
            if (!IsMemberOperation(operation)) {
                return SecurityPermissionStateResult.NotContainPermissions;
            }
            Guard.ArgumentNotNull(targetObject, "targetObject");
            Guard.ArgumentNotNull(expressionEvaluatorProvider, "expressionEvaluatorProvider");
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            Type type;
            if (targetObject is IObjectRecord) {
                type = (targetObject as IObjectRecord).ObjectType;
            }
            else {
                type = targetObject.GetType();
            }
            List<MemberCriteriaOperationStatePermission> targetMemberCriteriaPermissions = new List<MemberCriteriaOperationStatePermission>();
            IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions = permissionDictionary.GetPermissions<MemberCriteriaOperationStatePermission>(type, operation);
            // Uses the same lookup as for object permissions: exact type first, related types only
            // when the exact type has none.
            if (memberCriteriaPermissions.Count() == 0) {
                memberCriteriaPermissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(type, operation, permissionDictionary);
            }

            foreach (MemberCriteriaOperationStatePermission permission in memberCriteriaPermissions) {
                if (expressionEvaluatorProvider.Fit(permission.Criteria, targetObject)) {
                    if (!string.IsNullOrEmpty(memberName)) {
                        if (ContainsMemberName(permission.MemberName, memberName)) {
                            targetMemberCriteriaPermissions.Add(permission);
                        }
                    }
                    else {
                        // Under AllowAllByDefault, fitting permissions are not collected in this
                        // branch. Its only outcome is an early Deny when the criteria permissions
                        // for the type, taken without their criteria, leave no non-key member
                        // accessible.
                        if (GetPermissionPolicy(permissionDictionary) == SecurityPermissionPolicy.AllowAllByDefault) {
                            if (!IsGrantedObjectByMemberCriteriaPermissions(targetObject.GetType(), operation, permissionDictionary)) {
                                return SecurityPermissionStateResult.Deny;
                            }
                        }
                        else {
                            targetMemberCriteriaPermissions.Add(permission);
                        }
                    }
                }
            }

            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (targetMemberCriteriaPermissions.Count != 0) {
                if (targetMemberCriteriaPermissions.Any(p => p.IsGranted != targetMemberCriteriaPermissions[0].IsGranted)) {
                    result = ProcessConflict(targetMemberCriteriaPermissions);
                }
                else {
                    if (targetMemberCriteriaPermissions[0].IsGranted) {
                        result = SecurityPermissionStateResult.Allow;
                    }
                    else {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
                // In the object-level case, every member named by a granting permission is
                // checked. The first Deny from CheckMember becomes the result, and the two breaks
                // stop both loops.
                if (result == SecurityPermissionStateResult.Allow) {
                    if (memberName == null) {
                        foreach (MemberCriteriaOperationStatePermission item in targetMemberCriteriaPermissions.Where(p => p.IsGranted)) {
                            foreach (string member in item.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())) {
                                result = CheckMember(targetObject, member, expressionEvaluatorProvider, operation, permissionDictionary);
                                if (result == SecurityPermissionStateResult.Deny) {
                                    break;
                                }
                            }
                            if (result == SecurityPermissionStateResult.Deny) {
                                break;
                            }
                        }
                    }
                    else {
                        result = CheckMember(targetObject, memberName, expressionEvaluatorProvider, operation, permissionDictionary);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Starts from Allow and can only move to Deny through an association. For an association
        /// member, the member on the other side is checked on its owner type: at type level for a
        /// collection, and against the referenced object for a reference. Members that are unknown
        /// or are not associations stay Allow.
        /// </summary>
        private SecurityPermissionStateResult CheckMember(object targetObject, string memberName, ISecurityExpressionEvaluator expressionEvaluatorProvider,
            string operation, IPermissionDictionary permissionDictionary) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.Allow;
            ITypeInfo ti = FindTypeInfo(targetObject.GetType());
            IMemberInfo mi = null;
            if (ti != null) {
                mi = ti.FindMember(memberName);
            }
            if (result == SecurityPermissionStateResult.Allow && mi != null && mi.IsAssociation) {
                Type associatedType = GetTypeToProcess(mi.AssociatedMemberInfo.Owner.Type);
                if (mi.IsList) {
                    // For a collection no single object is involved, so the other side is checked
                    // without an object.
                    if (IsMemberGrantedState(associatedType, mi.AssociatedMemberInfo, null, operation, permissionDictionary, expressionEvaluatorProvider) == SecurityPermissionStateResult.Deny) {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
                else {
                    // For a reference, the current value is passed so that object and member
                    // criteria on the other side can be evaluated.
                    if (IsMemberGrantedState(associatedType, mi.AssociatedMemberInfo, mi.GetValue(targetObject), operation, permissionDictionary, expressionEvaluatorProvider) == SecurityPermissionStateResult.Deny) {
                        result = SecurityPermissionStateResult.Deny;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A null dictionary falls back to the instance dictionary before the guard, so the guard
        /// fails only when that is null as well. Returns true when any related permission grants;
        /// no criteria are evaluated.
        /// </summary>
        private bool IsAnyPermissionGranted<T>(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) where T : ITypeOperationPermission, IStatePermission {
            if (permissionDictionary == null) {
                permissionDictionary = this.permissionDictionary;
            }
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            IEnumerable<T> permissions = GetPermissionsIsAssignable<T>(targetObjectType, operation, permissionDictionary);
            return permissions.Any(p => p.IsGranted);
        }
        private bool IsAnyObjectPermissionGranted(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            return IsAnyPermissionGranted<ObjectOperationStatePermission>(targetObjectType, operation, permissionDictionary);
        }
        /// <summary>
        /// True when some granting member permission names a member that is unknown, is not an
        /// association, or whose member on the other side is not denied at type level. Only Read
        /// and Write count. The break leaves only the inner loop, but result stays true once it is
        /// set.
        /// </summary>
        private bool IsAnyMemberPermissionGranted(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            if (permissionDictionary == null) {
                permissionDictionary = this.permissionDictionary;
            }
            if (!IsMemberOperation(operation)) {
                return false;
            }
            bool result = false;
            ITypeInfo typeInfo = FindTypeInfo(targetObjectType);
            IEnumerable<MemberOperationStatePermission> permissions = GetPermissionsIsAssignable<MemberOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            foreach (MemberOperationStatePermission permission in permissions) {
                string[] members = permission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                foreach (string member in members) {
                    if (permission.IsGranted) {
                        IMemberInfo memberInfo = typeInfo.FindMember(member);
                        // A granted association member counts only when its back reference is not
                        // denied, so a grant on one side can be cancelled by the other side.
                        if (memberInfo == null || !memberInfo.IsAssociation || IsMemberGrantedState(memberInfo.AssociatedMemberInfo.Owner.Type, memberInfo.AssociatedMemberInfo, null, operation, permissionDictionary, null) != SecurityPermissionStateResult.Deny) {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Applies the rule of IsAnyMemberPermissionGranted to member-criteria permissions. The
        /// criteria are not evaluated, so any granting entry counts. Unlike that method, this one
        /// does not replace a null dictionary.
        /// </summary>
        private bool IsAnyMemberCriteriaPermissionGranted(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            if (!IsMemberOperation(operation)) {
                return false;
            }
            bool result = false;
            ITypeInfo typeInfo = FindTypeInfo(targetObjectType);
            IEnumerable<MemberCriteriaOperationStatePermission> permissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            foreach (MemberCriteriaOperationStatePermission permission in permissions) {
                string[] members = permission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                foreach (string member in members) {
                    if (permission.IsGranted) {
                        IMemberInfo memberInfo = typeInfo.FindMember(member);
                        if (memberInfo == null || !memberInfo.IsAssociation || IsMemberGrantedState(memberInfo.AssociatedMemberInfo.Owner.Type, memberInfo.AssociatedMemberInfo, null, operation, permissionDictionary, null) != SecurityPermissionStateResult.Deny) {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Checks one named member: true when a granting member-criteria permission lists it,
        /// regardless of whether its criteria would hold for any object.
        /// </summary>
        private bool IsAnyMemberCriteriaPermissionGranted(Type targetObjectType, string memberName, string operation, IPermissionDictionary permissionDictionary) {
            if (permissionDictionary == null) {
                permissionDictionary = this.permissionDictionary;
            }
            if (!IsMemberOperation(operation)) {
                return false;
            }
            IEnumerable<MemberCriteriaOperationStatePermission> permissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            List<MemberCriteriaOperationStatePermission> targetMemberPermissions = new List<MemberCriteriaOperationStatePermission>();
            foreach (MemberCriteriaOperationStatePermission permission in permissions) {
                if (ContainsMemberName(permission.MemberName, memberName)) {
                    targetMemberPermissions.Add(permission);
                }
            }
            return targetMemberPermissions.Any(p => p.IsGranted);
        }
        /// <summary>
        /// Non-member operations count as granted. Otherwise the result is true unless
        /// member-criteria permissions deny every non-key persistent member of the type; the
        /// criteria are ignored.
        /// </summary>
        private bool IsGrantedObjectByMemberCriteriaPermissions(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            if (!IsMemberOperation(operation)) {
                return true;
            }
            IEnumerable<MemberCriteriaOperationStatePermission> memberPermissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            Dictionary<string, bool> memberDictionary = CreateMemberCriteriaDictionary(memberPermissions);
            return IsGrantedObjectByMemberPermissionsCore(targetObjectType, memberDictionary);
        }
        /// <summary>
        /// Applies the same rule as the method above to plain member permissions.
        /// </summary>
        private bool IsGrantedObjectByMemberPermissions(Type targetObjectType, string operation, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            if (!IsMemberOperation(operation)) {
                return true;
            }
            IEnumerable<MemberOperationStatePermission> memberPermissions = GetPermissionsIsAssignable<MemberOperationStatePermission>(targetObjectType, operation, permissionDictionary);
            Dictionary<string, bool> memberDictionary = CreateMemberDictionary(memberPermissions);
            return IsGrantedObjectByMemberPermissionsCore(targetObjectType, memberDictionary);
        }

        /// <summary>
        /// Applies the delete rule to an object that the earlier checks already allow. Each
        /// non-null reference association must allow Write on the member on the other side, checked
        /// against the referenced object with the policy applied and back-reference checking off.
        /// The first failure gives Deny. A null reference, or a null targetObject, skips the check.
        /// </summary>
        private SecurityPermissionStateResult GetIsDeleteGranted(object targetObject, Type targetType, ISecurityExpressionEvaluator expressionEvaluatorProvider, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            ITypeInfo ti = FindTypeInfo(targetType);
            foreach (IMemberInfo mi in PersistentMembersHelper.GetPersistentMembers(ti)) {
                if (mi.IsAssociation) {
                    if (!mi.IsList) {
                        if (targetObject == null || mi.GetValue(targetObject) == null) {
                            continue;
                        }
                        // Example: deleting an order whose customer reference is set checks Write
                        // on the customer's side of that association, evaluated on that customer
                        // object.
                        ServerPermissionRequest request = new ServerPermissionRequest(mi.AssociatedMemberInfo.Owner.Type, mi.GetValue(targetObject), mi.AssociatedMemberInfo.Name, "Write", expressionEvaluatorProvider);
                        if (IsGrantedCore(request, permissionDictionary, false)) {
                            continue;
                        }
                        return SecurityPermissionStateResult.Deny;
                    }
                    else {
                        bool result;
                        // Collections that are not many-to-many are not checked at all.
                        if (mi.IsManyToMany && TryGetCanDeleteObjectWithManyToManyCollection(out result)) {
                            return result ? SecurityPermissionStateResult.Allow : SecurityPermissionStateResult.Deny;
                        }
                    }
                }
            }
            return SecurityPermissionStateResult.Allow;
        }
        /// <summary>
        /// Checks a single member. Non-member operations are denied outright. A member declared on
        /// an unrelated type throws, while one declared on a descendant goes to
        /// IsGrantedCoreUpCasted. The member's own state comes from IsMemberGrantedState, and
        /// reference targets and associations are consulted only when needToCheckBackReference is
        /// set.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedSimplePath(string operation, Type targetType, object targetObject, IMemberInfo memberInfo, ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            if (!IsMemberOperation(operation)) {
                return SecurityPermissionStateResult.Deny;
            }
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            Guard.ArgumentNotNull(targetType, "targetType");

            if (!memberInfo.Owner.Type.IsAssignableFrom(targetType)) {
                if (MemberIsUpCasted(memberInfo, targetType)) {
                    return IsGrantedCoreUpCasted(operation, targetObject, expressionEvaluator, permissionDictionary, memberInfo);
                }
                throw new ArgumentException(targetType.FullName + ", " + memberInfo.Owner.Type.FullName, "targetType, mi.Owner.Type");
            }

            SecurityPermissionStateResult memberGrantedState = IsMemberGrantedState(targetType, memberInfo, targetObject, operation, permissionDictionary, expressionEvaluator);
            if (needToCheckBackReference) {
                // Reading a non-association reference to a secured type also requires the
                // referenced object to be readable. For example, reading an order's manager fails
                // when that manager object is not readable, whatever the member permissions say.
                if (!memberInfo.IsAssociation && IsSecuredType(memberInfo.MemberType) && operation == "Read") {
                    if (!IsGrantedReferenceProperty(operation, targetObject, memberInfo, permissionDictionary, expressionEvaluator)) {
                        return SecurityPermissionStateResult.Deny;
                    }
                }
                // In the automatic modes, the association result can refine the member state. If
                // the state is still undecided, the aggregated-owner rule is tried.
                if (associationPermissionsMode != AssociationPermissionsMode.Manual) {
                    ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetType);
                    memberGrantedState = IsMemberGrantedByMemberGrantedState(operation, typeInfo, targetObject, memberInfo, permissionDictionary, expressionEvaluator, needToCheckBackReference, memberGrantedState);
                    if (memberGrantedState == SecurityPermissionStateResult.NotContainPermissions) {
                        SecurityPermissionStateResult result = IsTypeGrantedByAggregated(typeInfo, operation, targetObject, expressionEvaluator, permissionDictionary, needToCheckBackReference);
                        if (result != SecurityPermissionStateResult.NotContainPermissions) {
                            memberGrantedState = result;
                        }
                    }
                }
                else if (memberInfo.IsAssociation) {
                    if (IsGrantedByPolicy(memberGrantedState, operation, permissionDictionary)) {
                        bool isAllowed = IsGrantedByPolicy(IsAssociationMemberGrantedByAssociation(operation, targetObject, memberInfo, permissionDictionary, expressionEvaluator, needToCheckBackReference), operation, permissionDictionary);
                        if (isAllowed) {
                            memberGrantedState = SecurityPermissionStateResult.Allow;
                        }
                        else {
                            memberGrantedState = SecurityPermissionStateResult.Deny;
                        }
                    }
                    else {
                        memberGrantedState = SecurityPermissionStateResult.Deny;
                    }
                }
            }

            return memberGrantedState;
        }
        /// <summary>
        /// Walks a dotted member path one member at a time, requiring Read on every intermediate
        /// member and the requested operation on the last one. Each step is a full IsGrantedCore
        /// request with the policy applied and no back-reference check, and the first refusal gives
        /// Deny. Example: Write on "Customer.Name" for an order checks Read of Customer on the
        /// order, then Write of Name on that order's customer.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedComplexPath(string operation, Type targetType, object targetObject, ISecurityExpressionEvaluator expressionEvaluator, IList<IMemberInfo> memberPathList, IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            object targetObjectTemp = targetObject;

            Type prevMemberType = targetType;
            // With no target type, the path starts at the owner of its first member.
            if (prevMemberType == null) {
                prevMemberType = memberPathList[0].Owner.Type;
            }

            for (int i = 0; i < memberPathList.Count; i++) {
                IMemberInfo mi = memberPathList[i];
                Type type = prevMemberType;
                string op = i == memberPathList.Count - 1 ? operation : "Read";
                // A real object supplies its runtime type for the step; an IObjectRecord keeps the
                // declared type.
                if (targetObjectTemp != null && !(targetObjectTemp is IObjectRecord)) {
                    type = targetObjectTemp.GetType();
                }

                if (mi != null && MemberIsUpCasted(mi, type)) {
                    // Meeting an object whose type differs from the descendant that declares the
                    // member returns Allow for the whole path, so the remaining members are not
                    // checked.
                    if (mi != null && targetObjectTemp != null && targetObjectTemp.GetType() != mi.Owner.Type) {
                        return SecurityPermissionStateResult.Allow;
                    }
                    type = mi.Owner.Type;
                }

                ServerPermissionRequest request = new ServerPermissionRequest(type, targetObjectTemp, mi.Name, op, expressionEvaluator);
                if (!IsGrantedCore(request, permissionDictionary, false)) {
                    return SecurityPermissionStateResult.Deny;
                }
                // The walk continues with the member's value only when there is an object and the
                // member type is persistent. Otherwise the later steps are checked at type level
                // with a null object.
                if (targetObjectTemp != null && mi.MemberTypeInfo.IsPersistent) {
                    targetObjectTemp = mi.GetValue(targetObjectTemp);
                }
                else {
                    targetObjectTemp = null;
                }
                // The next step's fallback type is the declared type of this member, not the
                // runtime type of its value.
                prevMemberType = mi.MemberType;
            }
            return SecurityPermissionStateResult.Allow;
        }
        /// <summary>
        /// Scans the association members of a type and returns the first decided state. With
        /// tryToCheckWithoutAssociation, each member is first checked directly at member level
        /// without back references, and a direct Deny ends the scan at once. The state is then
        /// combined with the association rules. NotContainPermissions means that no association
        /// member decided anything.
        /// </summary>
        private SecurityPermissionStateResult IsAnyAssociationMemberGrantedByAssociation(string operation, ITypeInfo typeInfo, object targetObject, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference, bool tryToCheckWithoutAssociation) {
            if (typeInfo != null) {
                foreach (IMemberInfo member in PersistentMembersHelper.GetPersistentMembers(typeInfo)) {
                    if (member.IsAssociation) {
                        SecurityPermissionStateResult memberGrantedState = SecurityPermissionStateResult.NotContainPermissions;
                        if (tryToCheckWithoutAssociation) {
                            memberGrantedState = IsGrantedCoreResult(operation, typeInfo.Type, targetObject, member.Name, expressionEvaluator, permissionDictionary, false);
                        }
                        if (memberGrantedState == SecurityPermissionStateResult.Deny) {
                            return SecurityPermissionStateResult.Deny;
                        }
                        memberGrantedState = IsMemberGrantedByMemberGrantedState(operation, typeInfo, targetObject, member, 
                            permissionDictionary, expressionEvaluator, needToCheckBackReference, memberGrantedState);
                        if (memberGrantedState != SecurityPermissionStateResult.NotContainPermissions) {
                            return memberGrantedState;
                        }
                    }
                }
            }
            return SecurityPermissionStateResult.NotContainPermissions;
        }
        /// <summary>
        /// Performs the same scan as IsAnyAssociationMemberGrantedByAssociation, but the direct
        /// check uses only the type's member permissions instead of the full IsGrantedCoreResult
        /// chain.
        /// </summary>
        private SecurityPermissionStateResult IsAnyAssociationMemberGrantedByMemberPermissions(string operation, ITypeInfo typeInfo, object targetObject, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference, bool tryToCheckWithoutAssociation) {
            if (typeInfo != null) {
                foreach (IMemberInfo member in PersistentMembersHelper.GetPersistentMembers(typeInfo)) {
                    if (member.IsAssociation) {
                        SecurityPermissionStateResult memberGrantedState = SecurityPermissionStateResult.NotContainPermissions;
                        if (tryToCheckWithoutAssociation) {
                            memberGrantedState = IsOperationGrantedByMemberPermissions(typeInfo.Type, member.Name, operation, permissionDictionary);
                        }
                        if (memberGrantedState == SecurityPermissionStateResult.Deny) {
                            return SecurityPermissionStateResult.Deny;
                        }
                        memberGrantedState = IsMemberGrantedByMemberGrantedState(operation, typeInfo, targetObject, member, 
                            permissionDictionary, expressionEvaluator, needToCheckBackReference, memberGrantedState);
                        if (memberGrantedState != SecurityPermissionStateResult.NotContainPermissions) {
                            return memberGrantedState;
                        }
                    }
                }
            }
            return SecurityPermissionStateResult.NotContainPermissions;
        }
        /// <summary>
        /// For Read of the type's default member under DenyAllByDefault, any association member of
        /// the type can make the default member readable. Every other member is judged only by its
        /// own association.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedByAssociation(string operation, ITypeInfo typeInfo, object targetObject, IMemberInfo memberInfo, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference) {
            if (PersistentMembersHelper.IsDefaultMember(typeInfo, memberInfo) && operation == "Read" && GetPermissionPolicy(permissionDictionary) == SecurityPermissionPolicy.DenyAllByDefault) {
                    return IsAnyAssociationMemberGrantedByAssociation(operation, typeInfo, targetObject, permissionDictionary, expressionEvaluator, needToCheckBackReference, true);
            }
            return IsAssociationMemberGrantedByAssociation(operation, targetObject, memberInfo, permissionDictionary, expressionEvaluator, needToCheckBackReference);
        }
        /// <summary>
        /// Only association members with needToCheckBackReference produce a result; everything else
        /// gives NotContainPermissions. For a collection, the member on the other side is checked
        /// on its owner type without an object. For a reference, it is checked against the
        /// referenced object.
        /// </summary>
        private SecurityPermissionStateResult IsAssociationMemberGrantedByAssociation(string operation, object targetObject, IMemberInfo memberInfo, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference) {
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (needToCheckBackReference && memberInfo.IsAssociation) {
                IMemberInfo associatedMemberInfo = memberInfo.AssociatedMemberInfo;
                Type associatedType = associatedMemberInfo.Owner.Type;
                if (memberInfo.IsList) {
                    result = IsAssociationMemberGrantedBySimpleAssociation(operation, associatedType, associatedMemberInfo, permissionDictionary, expressionEvaluator);
                    // ExtendedAuto also checks the collection's items one by one. An allowing item
                    // raises a type-level result that is not Allow to Allow. Under
                    // DenyAllByDefault, a type-level Allow with no allowing item is reset to
                    // NotContainPermissions, so that the policy decides.
                    if (targetObject != null && associationPermissionsMode == AssociationPermissionsMode.ExtendedAuto) {
                        SecurityPermissionStateResult forCollectionResult = IsAssociationMemberGrantedByAssociationForCollection(operation, memberInfo, targetObject,
                            permissionDictionary, expressionEvaluator, associatedMemberInfo, associatedType);
                        if (result != SecurityPermissionStateResult.Allow && forCollectionResult == SecurityPermissionStateResult.Allow) {
                            result = SecurityPermissionStateResult.Allow;
                        }
                        else if (GetPermissionPolicy(permissionDictionary) == SecurityPermissionPolicy.DenyAllByDefault) {
                            if (result == SecurityPermissionStateResult.Allow && forCollectionResult == SecurityPermissionStateResult.NotContainPermissions) {
                                result = SecurityPermissionStateResult.NotContainPermissions;
                            }
                        }
                    }
                }
                else {
                    return IsAssociationMemberGrantedByAssociationForProperty(operation, targetObject, memberInfo, permissionDictionary, expressionEvaluator, associatedMemberInfo, associatedType);
                }
            }
            return result;
        }
        /// <summary>
        /// Checks the back-reference member at type level, with no object and no further
        /// back-reference checks.
        /// </summary>
        private SecurityPermissionStateResult IsAssociationMemberGrantedBySimpleAssociation(string operation, Type associatedType, IMemberInfo associatedMemberInfo, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator) {
            return IsGrantedCoreResult(operation, associatedType, null, associatedMemberInfo.Name, expressionEvaluator, permissionDictionary, false);
        }
        /// <summary>
        /// Reads the reference value and checks the back-reference member on that object; a null
        /// value makes this a type-level check.
        /// </summary>
        private SecurityPermissionStateResult IsAssociationMemberGrantedByAssociationForProperty(string operation, object targetObject, IMemberInfo memberInfo, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, IMemberInfo associatedMemberInfo, Type associatedType) {
            object memberValue = memberInfo.GetValue(targetObject);
            return IsGrantedCoreResult(operation, associatedType, memberValue, associatedMemberInfo.Name, expressionEvaluator, permissionDictionary, false);
        }
        /// <summary>
        /// Returns Allow as soon as one item allows the back-reference member. A value that is not
        /// an IList, an empty list, or a list with no allowing item all give NotContainPermissions,
        /// never Deny.
        /// </summary>
        private SecurityPermissionStateResult IsAssociationMemberGrantedByAssociationForCollection(string operation, IMemberInfo memberInfo, object targetObject, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, IMemberInfo associatedMemberInfo, Type associatedType) {
            Collections.IList associatedMembers = memberInfo.GetValue(targetObject) as Collections.IList;
            if (associatedMembers != null) {
                foreach (object item in associatedMembers) {
                    SecurityPermissionStateResult result = IsGrantedCoreResult(operation, associatedType, item, associatedMemberInfo.Name, expressionEvaluator, permissionDictionary, false);
                    if (result == SecurityPermissionStateResult.Allow) {
                        return SecurityPermissionStateResult.Allow;
                    }
                }
            }
            return SecurityPermissionStateResult.NotContainPermissions;
        }
        /// <summary>
        /// Resolves one member from the most to the least specific source, stopping at the first
        /// decided state. With an object, the order is member criteria evaluated on the object,
        /// then member, object and type permissions. Without an object, member permissions come
        /// first. Then any granting member-criteria permission that lists the member, or any
        /// granting object permission, gives Allow, since criteria cannot be evaluated without an
        /// object. Type permissions come last.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedState(Type targetType, IMemberInfo memberInfo, object targetObject, string operation, 
            IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            Guard.ArgumentNotNull(memberInfo, "memberInfo");
            Guard.ArgumentNotNull(targetType, "targetType");
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (targetObject != null) {
                result = IsOperationGrantedByMemberCriteriaPermissions(targetObject, memberInfo.Name, expressionEvaluator, operation, permissionDictionary);
                if (result == SecurityPermissionStateResult.NotContainPermissions) {
                    result = IsOperationGrantedByMemberPermissions(targetType, memberInfo.Name, operation, permissionDictionary);
                    if (result == SecurityPermissionStateResult.NotContainPermissions) {
                        result = IsGrantedByObjectPermissions(targetObject, expressionEvaluator, operation, permissionDictionary);
                        if (result == SecurityPermissionStateResult.NotContainPermissions) {
                            result = IsGrantedByTypePermissions(targetType, operation, permissionDictionary);
                        }
                    }
                }
            }
            else {
                result = IsOperationGrantedByMemberPermissions(targetType, memberInfo.Name, operation, permissionDictionary);
                if (result == SecurityPermissionStateResult.NotContainPermissions) {
                    bool isAnyCriteriaPermissionGranted = IsAnyMemberCriteriaPermissionGranted(targetType, memberInfo.Name, operation, permissionDictionary);
                    if (!isAnyCriteriaPermissionGranted) {
                        isAnyCriteriaPermissionGranted = IsAnyObjectPermissionGranted(targetType, operation, permissionDictionary);
                    }
                    if (isAnyCriteriaPermissionGranted) {
                        result = SecurityPermissionStateResult.Allow;
                    }
                    else {
                        result = IsGrantedByTypePermissions(targetType, operation, permissionDictionary);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Checks the referenced object as a whole, with no member name, on the member's declared
        /// type and with the policy applied.
        /// </summary>
        private bool IsGrantedReferenceProperty(string operation, object targetObject, IMemberInfo memberInfo, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator) {
            Type memberType = memberInfo.MemberType;
            object memberObject = memberInfo.GetValue(targetObject);

            ServerPermissionRequest request = new ServerPermissionRequest(memberType, memberObject, null, operation, expressionEvaluator);
            return IsGrantedCore(request, permissionDictionary, false);
        }
        /// <summary>
        /// Deny is final. Allow is withdrawn only when the association check returns Deny, and
        /// NotContainPermissions is left for IsMemberGrantedByAssociation to decide. Any other enum
        /// value throws.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedByMemberGrantedState(string operation, ITypeInfo typeInfo, object targetObject, IMemberInfo memberInfo, 
            IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference, SecurityPermissionStateResult memberGrantedState) {
            switch (memberGrantedState) {
                case SecurityPermissionStateResult.Deny:
                    return SecurityPermissionStateResult.Deny;
                case SecurityPermissionStateResult.Allow:
                    if (IsAssociationMemberGrantedByAssociation(operation, targetObject, memberInfo, permissionDictionary, expressionEvaluator, needToCheckBackReference) ==
                        SecurityPermissionStateResult.Deny) {
                        return SecurityPermissionStateResult.Deny;
                    }
                    return SecurityPermissionStateResult.Allow;
                case SecurityPermissionStateResult.NotContainPermissions:
                    return IsMemberGrantedByAssociation(operation, typeInfo, targetObject, memberInfo, permissionDictionary, expressionEvaluator, needToCheckBackReference);
                default:
                    throw new ArgumentException();
            }
        }
        /// <summary>
        /// Performs the central three-state evaluation. Unsupported operations are only logged and
        /// return Allow, and non-secured types also return Allow. A Navigate request that names a
        /// member throws, as does a type that cannot be resolved, while a member name that cannot
        /// be found gives Deny. The request is then routed by shape: a single member declared on a
        /// descendant, a member path, an object, or a bare type.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedCoreResult(string operation, Type objectType, object targetObject, string memberName,
            ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            Guard.ArgumentNotNull(permissionDictionary, "permissions");
            Guard.ArgumentNotNull(objectType, "permissionRequest.ObjectType");
            Guard.ArgumentNotNullOrEmpty(operation, "permissionRequest.Operation");
            // Any text outside the five listed operations is permitted rather than refused; only a
            // verbose trace records it.
            if (!IsSupportedOperation(operation)) {
                Tracing.Tracer.LogVerboseText(
                    string.Format("The operation is not supported. Operation: {0}.{1} Supported operations: {2}, {3}, {4}, {5}, {6}",
                        operation, Environment.NewLine, "Read", "Write", "Create",
                        "Delete", "Navigate")
                );
                return SecurityPermissionStateResult.Allow;
            }

            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            // Navigate applies to whole types only, so naming a member is an error rather than a
            // denial.
            if (operation == "Navigate" && !string.IsNullOrEmpty(memberName)) {
                throw new InvalidOperationException(ServerSecurityLogLocalizer.Active.GetLocalizedString(ServerSecurityLogMessagesId.MemberNavigate));
            }

            IList<IMemberInfo> memberPathList;
            // Through GetTypeToProcess this also throws InvalidCastException when the object is
            // not an instance of objectType.
            Type targetType = GetTypeToProcess(objectType, targetObject);
            if (targetType == null) {
                throw new InvalidOperationException(ServerSecurityLogLocalizer.Active.GetLocalizedString(ServerSecurityLogMessagesId.CannotObtainType));
            }
            if (!IsSecuredType(targetType)) {
                result = SecurityPermissionStateResult.Allow;
            }
            else {
                // On interface types an unknown member is not refused. TryExtractMemberPath
                // returns a null path, and the request is evaluated at object or type level.
                if (!TryExtractMemberPath(targetType, memberName, out memberPathList)) {
                    result = SecurityPermissionStateResult.Deny;
                }
                else {
                    if (memberPathList != null && memberPathList.Count == 1 && MemberIsUpCasted(memberPathList[0], targetType)) {
                        result = IsGrantedCoreUpCasted(operation, targetObject, expressionEvaluator, permissionDictionary, memberPathList[0]);
                    }
                    else {
                        if (memberPathList != null) {
                            result = IsMemberGrantedCore(operation, targetType, targetObject, expressionEvaluator, permissionDictionary, needToCheckBackReference, memberPathList);
                        }
                        else {
                            if (targetObject != null) {
                                result = IsObjectGrantedCore(targetType, operation, targetObject, permissionDictionary, expressionEvaluator, needToCheckBackReference);
                            }
                            else {
                                result = IsTypeGrantedCore(operation, targetType, expressionEvaluator, permissionDictionary, needToCheckBackReference);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "read" is unsupported and
        /// IsGrantedCoreResult therefore allows it.
        /// </summary>
        private bool IsSupportedOperation(string operation) {
            return (operation == "Read")
                    || (operation == "Write")
                    || (operation == "Create")
                    || (operation == "Delete")
                    || (operation == "Navigate");
        }
        /// <summary>
        /// Evaluates a type that another type aggregates, through its association members whose
        /// other side is aggregated. Type permissions on the type itself decide whenever they
        /// exist. Otherwise each member's own state is combined with the association rule: an Allow
        /// stops the loop, a Deny is kept but can be replaced by a later member, and undecided
        /// members are skipped. Types with no such members give NotContainPermissions.
        /// </summary>
        private SecurityPermissionStateResult IsTypeGrantedByAggregated(ITypeInfo typeInfo, string operation, object targetObject,
            ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (typeInfo != null) {
                foreach (IMemberInfo member in PersistentMembersHelper.GetPersistentMembers(typeInfo).Where(p => p.IsAssociation && p.AssociatedMemberInfo.IsAggregated)) {
                    // This lookup does not depend on the member, so it gives the same answer on
                    // every iteration unless the operation changes.
                    SecurityPermissionStateResult typeResult = IsGrantedByTypePermissions(GetPermissionsIsAssignable<TypeOperationStatePermission>(typeInfo.Type, operation, permissionDictionary));
                    // Create and Delete on the aggregated part are checked as Write on the
                    // association. Because the parameter is reassigned, later iterations,
                    // including their type lookup, also use Write.
                    if (operation == "Create" || operation == "Delete") {
                        operation = "Write";
                    }
                    if (typeResult == SecurityPermissionStateResult.NotContainPermissions) {
                        SecurityPermissionStateResult memberGrantedState = IsGrantedCoreResult(operation, typeInfo.Type, targetObject, member.Name, expressionEvaluator, permissionDictionary, false);
                        SecurityPermissionStateResult associationGrantedState = IsMemberGrantedByMemberGrantedState(operation, typeInfo, targetObject, member,
                            permissionDictionary, expressionEvaluator, needToCheckBackReference, memberGrantedState);
                        if (associationGrantedState == SecurityPermissionStateResult.NotContainPermissions) {
                            continue;
                        }
                        result = associationGrantedState;
                        if (result != SecurityPermissionStateResult.Allow) {
                            continue;
                        }
                        break;
                    }
                    // When type permissions exist, they decide only if no member has set the
                    // result yet.
                    if (result == SecurityPermissionStateResult.NotContainPermissions) {
                        result = typeResult;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Performs a type-level check with no object. For Read and Write, a granting member or
        /// member-criteria permission gives Allow, so the type counts as accessible when any part
        /// of it is. Granting object permissions come next, except for Create and Navigate,
        /// followed by type permissions. Only if the state is still undecided and back references
        /// are checked are the aggregation and association rules used.
        /// </summary>
        private SecurityPermissionStateResult IsTypeGrantedCore(string operation, Type targetType, ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (operation == "Read" || operation == "Write") {
                if (IsAnyMemberPermissionGranted(targetType, operation, permissionDictionary)) {
                    result = SecurityPermissionStateResult.Allow;
                }
                else if (IsAnyMemberCriteriaPermissionGranted(targetType, operation, permissionDictionary)) {
                    result = SecurityPermissionStateResult.Allow;
                }
            }
            // Create and Navigate ignore object permissions, whose criteria cannot apply to an
            // object that does not exist yet or to navigation.
            if ((result == SecurityPermissionStateResult.NotContainPermissions) && (operation != "Create") && (operation != "Navigate")) {
                if (IsAnyObjectPermissionGranted(targetType, operation, permissionDictionary)) {
                    result = SecurityPermissionStateResult.Allow;
                }
            }
            if (result == SecurityPermissionStateResult.NotContainPermissions) {
                result = IsGrantedByTypePermissions(targetType, operation, permissionDictionary);
            }
            if (result == SecurityPermissionStateResult.NotContainPermissions) {
                if (operation != "Navigate") {
                    if (associationPermissionsMode != AssociationPermissionsMode.Manual) {
                        ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetType);
                        if (needToCheckBackReference) {
                            SecurityPermissionStateResult forAggregateResult = IsTypeGrantedByAggregated(typeInfo, operation, null, expressionEvaluator, permissionDictionary, needToCheckBackReference);
                            if (forAggregateResult != SecurityPermissionStateResult.NotContainPermissions) {
                                result = forAggregateResult;
                            }
                            // A Deny from aggregation is final; otherwise any association member
                            // that allows Read or Write makes the type allowed.
                            if (result != SecurityPermissionStateResult.Deny) {
                                if (operation == "Read" || operation == "Write") {
                                    if (IsAnyAssociationMemberGrantedByAssociation(operation, typeInfo, null, permissionDictionary, expressionEvaluator, needToCheckBackReference, true) == SecurityPermissionStateResult.Allow) {
                                        result = SecurityPermissionStateResult.Allow;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Performs an object-level check. For Read and Write, a granting member permission gives
        /// Allow; otherwise member criteria are evaluated on the object. A Deny or undecided result
        /// is then re-evaluated by object permissions (skipped for Create) and by type permissions,
        /// so a Deny from criteria is not final. A Delete that ends as Allow must also pass
        /// GetIsDeleteGranted. Undecided results go on to aggregation and, under DenyAllByDefault,
        /// to association members.
        /// </summary>
        private SecurityPermissionStateResult IsObjectGrantedCore(Type targetType, string operation, object targetObject, IPermissionDictionary permissionDictionary, ISecurityExpressionEvaluator expressionEvaluator, bool needToCheckBackReference) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (operation == "Read" || operation == "Write") {
                if (IsAnyMemberPermissionGranted(targetType, operation, permissionDictionary)) {
                    result = SecurityPermissionStateResult.Allow;
                }
                else {
                    result = IsOperationGrantedByMemberCriteriaPermissions(targetObject, null, expressionEvaluator, operation, permissionDictionary);
                }
            }
            if (result == SecurityPermissionStateResult.NotContainPermissions || result == SecurityPermissionStateResult.Deny) {
                if (operation != "Create") {
                    // This replaces an earlier Deny as well, so an object permission whose
                    // criteria fit can allow an object that member criteria denied.
                    result = IsGrantedByObjectPermissions(targetObject, expressionEvaluator, operation, permissionDictionary);
                }
                if (result == SecurityPermissionStateResult.NotContainPermissions) {
                    result = IsGrantedByTypePermissions(targetType, operation, permissionDictionary);
                }
                if (result == SecurityPermissionStateResult.Allow && operation == "Delete") {
                    // This calls the protected overload, so a derived class can change the delete
                    // rule.
                    result = GetIsDeleteGranted(targetObject, targetType, expressionEvaluator);
                }
            }
            if (associationPermissionsMode != AssociationPermissionsMode.Manual && needToCheckBackReference && result == SecurityPermissionStateResult.NotContainPermissions) {
                if (operation != "Navigate") {
                    ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(targetType);
                    SecurityPermissionStateResult forAggregateResult = IsTypeGrantedByAggregated(typeInfo, operation, targetObject, expressionEvaluator, permissionDictionary, needToCheckBackReference);
                    switch (forAggregateResult) {
                        case SecurityPermissionStateResult.Allow:
                            result = SecurityPermissionStateResult.Allow;
                            break;
                        case SecurityPermissionStateResult.Deny:
                            result = SecurityPermissionStateResult.Deny;
                            break;
                        case SecurityPermissionStateResult.NotContainPermissions:
                            // Association members open an object only when the combined policy is
                            // DenyAllByDefault; under other policies the policy alone decides.
                            if (result == SecurityPermissionStateResult.NotContainPermissions && GetPermissionPolicy(permissionDictionary) == SecurityPermissionPolicy.DenyAllByDefault) {
                                if (operation == "Read" || operation == "Write") {
                                    result = IsAnyAssociationMemberGrantedByAssociation(operation, typeInfo, targetObject, permissionDictionary, expressionEvaluator, needToCheckBackReference, true);
                                }
                            }
                            break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Member checks accept only Read and Write; any other operation throws, with the operation
        /// and the first member name in the message.
        /// </summary>
        private SecurityPermissionStateResult IsMemberGrantedCore(string operation, Type targetType, object targetObject, 
            ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, bool needToCheckBackReference, IList<IMemberInfo> memberPathList) {
            if (operation != "Read" && operation != "Write") {
                throw new ArgumentException(operation + ", " + memberPathList[0].Name);
            }
            if (memberPathList.Count == 1) {
                return IsMemberGrantedSimplePath(operation, targetType, targetObject, memberPathList[0], expressionEvaluator, permissionDictionary, needToCheckBackReference);
            }
            else {
                return IsMemberGrantedComplexPath(operation, targetType, targetObject, expressionEvaluator, memberPathList, permissionDictionary);
            }
        }
        /// <summary>
        /// For a member declared on a descendant: when the object's runtime type is not exactly the
        /// declaring type, the request is allowed. Otherwise the check is repeated with the
        /// declaring type as the object type.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedCoreUpCasted(string operation, object targetObject, ISecurityExpressionEvaluator expressionEvaluator, IPermissionDictionary permissionDictionary, IMemberInfo memberInfo) {
            if (targetObject != null && targetObject.GetType() != memberInfo.Owner.Type) {
                return DevExpress.ExpressApp.Security.SecurityPermissionStateResult.Allow;
            }
            return IsGrantedCoreResult(operation, memberInfo.Owner.Type, targetObject, memberInfo.Name, expressionEvaluator, permissionDictionary, false);
        }
        /// <summary>
        /// Splits the list on the delimiters, trims each name and compares case-sensitively.
        /// </summary>
        private bool ContainsMemberName(string members, string memberName) {
            IEnumerable<string> memberNames = members.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
            return memberNames.Contains(memberName);
        }
        /// <summary>
        /// Builds the follow-up request for a member that points to other secured data. A
        /// non-association reference to a secured type yields a whole-object request on the
        /// referenced value, except for Write, which yields none. An association yields a request
        /// on the back-reference member of the other side, with a null object for collections, but
        /// only with needToCheckBackReference and for Read or Write. In every other case it returns
        /// false with a null request.
        /// </summary>
        protected virtual bool TryCreateReferenceMemberSubRequest(ServerPermissionRequest permissionRequest, IMemberInfo memberInfo, bool needToCheckBackReference, out ServerPermissionRequest request) {
            if (memberInfo != null) {
                request = null;
                if (!memberInfo.IsAssociation) {
                    if (!IsSecuredType(memberInfo.MemberType)) {
                        return false;
                    }
                    if (permissionRequest.Operation == "Write") {
                        request = null;
                        return false;
                    }
                    object targetObj = permissionRequest.TargetObject;
                    object memberValue = (targetObj != null) ? memberInfo.GetValue(targetObj) : null;
                    request = new ServerPermissionRequest(memberInfo.MemberType, memberValue, null, permissionRequest.Operation, permissionRequest.ExpressionEvaluatorProvider);
                    return true;
                }
                if ((memberInfo.IsAssociation) && needToCheckBackReference) {
                    if ((permissionRequest.Operation == "Write") || (permissionRequest.Operation == "Read")) {
                        object memberValue = memberInfo.IsList ? null : memberInfo.GetValue(permissionRequest.TargetObject);
                        request = new ServerPermissionRequest(memberInfo.AssociatedMemberInfo.Owner.Type, memberValue, memberInfo.AssociatedMemberInfo.Name, permissionRequest.Operation, permissionRequest.ExpressionEvaluatorProvider);
                        return true;
                    }
                }
            }
            request = null;
            return false;
        }
        /// <summary>
        /// A null or empty member name gives true with a null path, which callers treat as an
        /// object-level or type-level request. A known member gives its path from GetPath. An
        /// unknown member gives false, except on interface types, where it is accepted with a null
        /// path.
        /// </summary>
        protected virtual bool TryExtractMemberPath(Type targetType, string memberName, out IList<IMemberInfo> memberPath) {
            if (string.IsNullOrEmpty(memberName)) {
                memberPath = null;
                return true;
            }
            ITypeInfo ti = FindTypeInfo(targetType);
            IMemberInfo mi = ti.FindMember(memberName);
            if (mi != null) {
                memberPath = mi.GetPath();
                return true;
            }
            memberPath = null;
            if (ti.IsInterface) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each protected overload below passes the instance dictionary to the private method of
        /// the same name. The private checks above call the private overloads directly, except for
        /// GetIsDeleteGranted, so overriding the others does not change those checks.
        /// </summary>
        protected virtual SecurityPermissionStateResult IsOperationGrantedByTypePermissions(Type targetObjectType, string operation) {
            return IsGrantedByTypePermissions(targetObjectType, operation, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult IsOperationGrantedByObjectPermissions(object targetObject, ISecurityExpressionEvaluator expressionEvaluatorProvider, string operation) {
            return IsGrantedByObjectPermissions(targetObject, expressionEvaluatorProvider, operation, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult IsOperationGrantedByMemberPermissions(Type targetObjectType, string memberName, string operation) {
            return IsOperationGrantedByMemberPermissions(targetObjectType, memberName, operation, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult IsOperationGrantedByMemberCriteriaPermissions(object targetObject, string memberName, ISecurityExpressionEvaluator expressionEvaluatorProvider, string operation) {
            return IsOperationGrantedByMemberCriteriaPermissions(targetObject, memberName, expressionEvaluatorProvider, operation, permissionDictionary);
        }
        protected virtual bool IsAnyObjectPermissionGranted(Type targetObjectType, string operation) {
            return IsAnyObjectPermissionGranted(targetObjectType, operation, permissionDictionary);
        }
        protected virtual bool IsAnyMemberPermissionGranted(Type targetObjectType, string operation) {
            return IsAnyMemberPermissionGranted(targetObjectType, operation, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult GetIsDeleteGranted(object targetObject, Type targetType, ISecurityExpressionEvaluator expressionEvaluatorProvider) {
            return GetIsDeleteGranted(targetObject, targetType, expressionEvaluatorProvider, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult IsMemberGrantedSimplePath(ServerPermissionRequest permissionRequest, IMemberInfo memberInfo, Type targetType, bool needToCheckBackReference) {
            return IsMemberGrantedSimplePath(permissionRequest.Operation, targetType, permissionRequest.TargetObject, memberInfo,
                permissionRequest.ExpressionEvaluatorProvider, permissionDictionary, needToCheckBackReference);
        }
        protected virtual SecurityPermissionStateResult IsMemberGrantedComplexPath(ServerPermissionRequest permissionRequest, IList<IMemberInfo> memberPathList, Type targetType) {
            return IsMemberGrantedComplexPath(permissionRequest.Operation, targetType, permissionRequest.TargetObject,
                permissionRequest.ExpressionEvaluatorProvider, memberPathList, permissionDictionary);
        }
        protected virtual SecurityPermissionStateResult IsMemberGrantedComplexPath(ServerPermissionRequest permissionRequest, IList<IMemberInfo> memberPathList, Type targetType, IPermissionDictionary permissionDictionary) {
            return IsMemberGrantedComplexPath(permissionRequest.Operation, targetType, permissionRequest.TargetObject,
                permissionRequest.ExpressionEvaluatorProvider, memberPathList, permissionDictionary);
        }
        /// <summary>
        /// Throws InvalidOperationException for a type with no type info instead of returning
        /// false.
        /// </summary>
        protected virtual bool IsPersistentType(Type type) {
            Guard.ArgumentNotNull(type, "type");
            ITypeInfo typeInfo = FindTypeInfo(type);
            if (typeInfo == null) {
                throw new InvalidOperationException(string.Format(ServerSecurityLogLocalizer.Active.GetLocalizedString(ServerSecurityLogMessagesId.CannotFindTypeInfo, type.FullName)));
            }
            return typeInfo.IsPersistent;
        }
        /// <summary>
        /// Every check in this class treats a type that is not secured as fully allowed, or as
        /// unrestricted when building criteria.
        /// </summary>
        protected virtual bool IsSecuredType(Type type) {
            return SecurityStrategy.IsSecuredType(type);
        }
        /// <summary>
        /// Prefers the runtime type of a real object, so that permissions of the actual descendant
        /// apply. An IObjectRecord or a null object keeps targetType. An object that is not an
        /// instance of targetType throws InvalidCastException.
        /// </summary>
        protected virtual Type GetTypeToProcess(Type targetType, object targetObject) {
            Type objectType;
            if (targetObject != null && !(targetObject is IObjectRecord)) {
                objectType = targetObject.GetType();
                if (!targetType.IsAssignableFrom(objectType)) {
                    throw new InvalidCastException(ServerSecurityLogLocalizer.Active.GetLocalizedString(ServerSecurityLogMessagesId.IncompatibleTypes));
                }
            }
            else {
                objectType = targetType;
            }
            // The chosen type is then mapped to the type registered in the type system, when one
            // exists.
            return GetTypeToProcess(objectType);
        }
        /// <summary>
        /// Applies the policy to the three-state result, so NotContainPermissions becomes the
        /// policy's default for the operation.
        /// </summary>
        protected virtual bool IsGrantedCore(ServerPermissionRequest permissionRequest, IPermissionDictionary permissionDictionary, bool needToCheckBackReference) {
            SecurityPermissionStateResult result = IsGrantedCoreResult(permissionRequest.Operation, permissionRequest.ObjectType, permissionRequest.TargetObject, permissionRequest.MemberName,
                permissionRequest.ExpressionEvaluatorProvider, permissionDictionary, needToCheckBackReference);
            return IsGrantedByPolicy(result, permissionRequest.Operation, permissionDictionary);
        }
        /// <summary>
        /// Returns the raw state without applying the policy and always without back-reference
        /// checks, unlike IsGranted.
        /// </summary>
        public virtual SecurityPermissionStateResult IsGrantedResult(ServerPermissionRequest permissionRequest) {
            // A dictionary carried by the request replaces the instance dictionary for this call
            // only.
            IPermissionDictionary currentPermissionDictionary = (permissionRequest.PermissionDictionary == null) ? permissionDictionary : permissionRequest.PermissionDictionary;
            return IsGrantedCoreResult(permissionRequest.Operation, permissionRequest.ObjectType, permissionRequest.TargetObject, permissionRequest.MemberName,
                permissionRequest.ExpressionEvaluatorProvider, currentPermissionDictionary, false);
        }
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsGranted(Type type, string operation, object targetObject, string member, ISecurityExpressionEvaluator securityExpressionEvaluator,
            IPermissionDictionary permissionDictionary) {
            // Wraps the arguments in a ServerPermissionRequest that carries its own dictionary,
            // then continues through IsGranted.
            ServerPermissionRequest request = new ServerPermissionRequest(type, targetObject, member, operation, securityExpressionEvaluator, permissionDictionary);
            return IsGranted(request);
        }
        /// <summary>
        /// This is the only entry point that turns on back-reference checks, and its result has the
        /// policy applied.
        /// </summary>
        public bool IsGranted(ServerPermissionRequest permissionRequest) {
            return IsGrantedCore(permissionRequest, (permissionRequest.PermissionDictionary == null) ? permissionDictionary : permissionRequest.PermissionDictionary, true);
        }
        bool IPermissionRequestProcessor.IsGranted(IPermissionRequest permissionRequest) {
            // The cast throws InvalidCastException for any request that is not a
            // ServerPermissionRequest.
            return IsGranted((ServerPermissionRequest)permissionRequest);
        }
        private bool IsGrantedByPolicy(SecurityPermissionStateResult securityPermissionStateResult, string operation, IPermissionDictionary permissionDictionary) {
            var permissionPolicies = permissionDictionary.GetPermissions<PermissionPolicy>().Select(p => p.SecurityPermissionPolicy);
            return IsGrantedByPolicy(securityPermissionStateResult, operation, permissionPolicies);
        }
        /// <summary>
        /// Allow and Deny are final; only NotContainPermissions consults the combined policy.
        /// </summary>
        private bool IsGrantedByPolicy(SecurityPermissionStateResult securityPermissionStateResult, string operation, IEnumerable<SecurityPermissionPolicy> permissionPolicies) {
            bool result = false;
            switch (securityPermissionStateResult) {
                case SecurityPermissionStateResult.Allow:
                    result = true;
                    break;
                case SecurityPermissionStateResult.Deny:
                    result = false;
                    break;
                case SecurityPermissionStateResult.NotContainPermissions:
                    result = IsGrantedOperationByPolicy(operation, permissionPolicies);
                    break;
            }
            return result;
        }
        /// <summary>
        /// ReadOnlyAllByDefault permits only Read and Navigate. Example: with no permissions and a
        /// ReadOnly policy, Write gives false while Read gives true.
        /// </summary>
        private bool IsGrantedOperationByPolicy(string operation, IEnumerable<SecurityPermissionPolicy> permissionPolicies) {
            bool result = false;
            switch (GetPermissionPolicy(permissionPolicies)) {
                case SecurityPermissionPolicy.AllowAllByDefault:
                    result = true;
                    break;
                case SecurityPermissionPolicy.DenyAllByDefault:
                    result = false;
                    break;
                case SecurityPermissionPolicy.ReadOnlyAllByDefault:
                    if (operation == "Read" || operation == "Navigate") {
                        result = true;
                    }
                    else {
                        result = false;
                    }
                    break;
            }
            return result;
        }
        /// <summary>
        /// Returns the exact-type permissions for the operation. Only when there are none does it
        /// return those matched by CompareTypeMode.IsAssignableOrInstance. Example: with Read
        /// permissions on both Employee and Person, a Read check on Employee sees only the Employee
        /// one.
        /// </summary>
        private IEnumerable<T> GetPermissionsIsAssignable<T>(Type targetType, string operation, IPermissionDictionary permissionDictionary) where T : ITypeOperationPermission {
            IEnumerable<T> permissions = permissionDictionary.GetPermissions<T>(targetType, operation);
            if (permissions.Count() == 0) {
                permissions = permissionDictionary.GetPermissions<T>(targetType, operation, CompareTypeMode.IsAssignableOrInstance);
            }
            return permissions;
        }
        /// <summary>
        /// Tags each permission with its level so that GetMergedLocalCriteriaFromRole can separate
        /// object-level from member-level criteria. Object permissions come first.
        /// </summary>
        private List<SelectCriteriaPermission> GetSelectCriteriaPermissions(IEnumerable<MemberCriteriaOperationStatePermission> targetMemberCriteriaPermissions,
            IEnumerable<ObjectOperationStatePermission> targetObjectPermissions) {
            List<SelectCriteriaPermission> permissions = new List<SelectCriteriaPermission>();
            foreach (ObjectOperationStatePermission permission in targetObjectPermissions) {
                permissions.Add(new SelectCriteriaPermission(permission.Criteria, CriteriaLevel.Object, permission.RoleName, permission.IsGranted));
            }
            foreach (MemberCriteriaOperationStatePermission permission in targetMemberCriteriaPermissions) {
                permissions.Add(new SelectCriteriaPermission(permission.Criteria, CriteriaLevel.Member, permission.RoleName, permission.IsGranted));
            }
            return permissions;
        }
        /// <summary>
        /// Builds object criteria for the case where member permissions do not decide the result.
        /// Object permissions join only if at least one disagrees with the type-level outcome,
        /// because permissions that agree cannot change it.
        /// </summary>
        private string GetTypeCriteriaWithoutMemberPermissions(Type type, IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions,
            IEnumerable<ObjectOperationStatePermission> objectPermissions, IEnumerable<MemberOperationStatePermission> memberPermissions, bool grantedByType) {
            IEnumerable<ObjectOperationStatePermission> mergeObjectPermissions = null;
            IEnumerable<MemberCriteriaOperationStatePermission> mergeMemberPermissions = null;
            if (objectPermissions.Any(p => p.IsGranted != grantedByType)) {
                mergeObjectPermissions = objectPermissions;
            }
            // This member-criteria test reads the instance dictionary rather than a passed one. If
            // criteria permissions deny every member, only those covering all granted members are
            // used. Otherwise granting criteria permissions join when the type is not granted or
            // object permissions are being merged.
            if (!IsGrantedObjectByMemberCriteriaPermissions(type, "Read", permissionDictionary)) {
                mergeMemberPermissions = GetMemberCriteriaPermissionsWhichDenyObject(memberCriteriaPermissions, memberPermissions.Where(p => p.IsGranted));
            }
            else {
                if (memberCriteriaPermissions.Any(p => p.IsGranted)) {
                    if (!grantedByType || mergeObjectPermissions != null) {
                        mergeMemberPermissions = memberCriteriaPermissions;
                    }
                }
            }
            return GetCriteriaWithoutMemberPermissionsCore(grantedByType, mergeObjectPermissions, mergeMemberPermissions);
        }
        /// <summary>
        /// When both sets are present, they merge into one expression, and a single set becomes
        /// per-role criteria. When neither is present, the result is the always-false criteria if
        /// the type is not granted, or null if it is; null later counts as no restriction because
        /// NeedToAddCriteria rejects it.
        /// </summary>
        private string GetCriteriaWithoutMemberPermissionsCore(bool grantedByType, IEnumerable<ObjectOperationStatePermission> mergeObjectPermissions, IEnumerable<MemberCriteriaOperationStatePermission> mergeMemberPermissions) {
            if (mergeObjectPermissions != null && mergeMemberPermissions != null) {
                return MergeObjectAndMemberCriteriaPermissions(grantedByType, mergeObjectPermissions, mergeMemberPermissions);
            }
            if (mergeObjectPermissions != null) {
                return GetCriteriaByPermissions(grantedByType, mergeObjectPermissions);
            }
            else if (mergeMemberPermissions != null) {
                return GetCriteriaByPermissions(grantedByType, mergeMemberPermissions);
            }
            else {
                if (!grantedByType) {
                    return falseCriteria;
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps a criteria permission only when its member list contains every member named by
        /// every granting member permission. With no granting member permissions, every criteria
        /// permission is kept. Example: granting member permissions name "Name" and "Age"; a
        /// criteria permission on "Name;Age;Email" is kept, while one on "Name" alone is dropped.
        /// </summary>
        private IEnumerable<MemberCriteriaOperationStatePermission> GetMemberCriteriaPermissionsWhichDenyObject(IEnumerable<MemberCriteriaOperationStatePermission> denyMemberCriteriaPermissions, IEnumerable<MemberOperationStatePermission> allowMemberPermissions) {
            IList<MemberCriteriaOperationStatePermission> result = new List<MemberCriteriaOperationStatePermission>();
            foreach (MemberCriteriaOperationStatePermission memberCriteriaPermission in denyMemberCriteriaPermissions) {
                bool isContains = true;
                foreach (MemberOperationStatePermission memberPermission in allowMemberPermissions) {
                    IEnumerable<string> memberNames = memberPermission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
                    foreach (string memberName in memberNames) {
                        IEnumerable<string> caseMemberNames = memberCriteriaPermission.MemberName.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
                        if (!caseMemberNames.Contains(memberName)) {
                            isContains = false;
                        }
                    }
                }
                if (isContains) {
                    result.Add(memberCriteriaPermission);
                }
            }
            return result;
        }
        /// <summary>
        /// Groups the permissions by role, builds one expression per role and ORs the roles
        /// together, so any single granting role is enough.
        /// </summary>
        private string GetCriteriaByPermissions<T>(bool grantedTypeByPolicy, IEnumerable<T> criteriaPermission) where T : IOperationStatePermission, ICriteriaContainer {
            Dictionary<string, List<T>> dictionaryByRole = GetDictionaryByRole(criteriaPermission);
            return GetCriteriaFromDictionaryByRole(grantedTypeByPolicy, dictionaryByRole);
        }
        private Dictionary<string, List<T>> GetDictionaryByRole<T>(IEnumerable<T> criteriaPermissions) where T : IOperationStatePermission {
            Dictionary<string, List<T>> result = new Dictionary<string, List<T>>();
            foreach (T criteriaPermission in criteriaPermissions) {
                List<T> list;
                if (!result.TryGetValue(criteriaPermission.RoleName, out list)) {
                    list = new List<T>();
                    result.Add(criteriaPermission.RoleName, list);
                }
                list.Add(criteriaPermission);
            }
            return result;
        }
        /// <summary>
        /// Because it starts from the marker, an empty dictionary returns the marker, which callers
        /// treat as no criteria.
        /// </summary>
        private string GetCriteriaFromDictionaryByRole<T>(bool grantedTypeByPolicy, Dictionary<string, List<T>> dictionaryByRole) where T : IOperationStatePermission, ICriteriaContainer {
            string result = defaultCriteria;
            foreach (KeyValuePair<string, List<T>> item in dictionaryByRole) {
                result = result.Or(GetLocalCriteriaFromRole(grantedTypeByPolicy, item.Value));
            }
            return result;
        }
        /// <summary>
        /// When the type is already granted, a role's allow criteria add nothing, so its deny part
        /// alone is used if there is one. Otherwise the allow and deny parts are ANDed. Example:
        /// with the type not granted, allow "[Owner] = 1" and deny "[Closed]" give the allow
        /// expression ANDed with Not([Closed]).
        /// </summary>
        private string GetLocalCriteriaFromRole<T>(bool grantedByType, IEnumerable<T> criteriaPermissions) where T : IOperationStatePermission, ICriteriaContainer {
            string allowCriteria = GetLocalAllowCriteria(criteriaPermissions);
            string denyCriteria = GetLocalDenyCriteria(criteriaPermissions);
            string result = defaultCriteria;
            if (grantedByType) {
                if (denyCriteria == defaultCriteria) {
                    result = allowCriteria;
                }
                else {
                    result = denyCriteria;
                }
            }
            else {
                result = allowCriteria.And(denyCriteria);
            }
            return result;
        }
        /// <summary>
        /// Builds member-level criteria for one role. The default access comes from the type unless
        /// member permissions decide it. Object criteria count only when member permissions say
        /// nothing, so an explicit member permission takes precedence over object rules.
        /// </summary>
        private string GetMergedLocalCriteriaFromRole(bool isGrantedByType, SecurityPermissionStateResult isGrantedByMemberResult, IEnumerable<SelectCriteriaPermission> criteriaPermissions) {
            bool isGrantedByDefault = IsMemberGrantedByType(isGrantedByType, isGrantedByMemberResult);
            string objectAllowCriteria = defaultCriteria;
            string objectDenyCriteria = defaultCriteria;
            if (isGrantedByMemberResult == SecurityPermissionStateResult.NotContainPermissions) {
                objectAllowCriteria = GetLocalAllowCriteria(criteriaPermissions.Where(p => p.CriteriaLevel == CriteriaLevel.Object));
                objectDenyCriteria = GetLocalDenyCriteria(criteriaPermissions.Where(p => p.CriteriaLevel == CriteriaLevel.Object));
            }
            string memberAllowCriteria = GetLocalAllowCriteria(criteriaPermissions.Where(p => p.CriteriaLevel == CriteriaLevel.Member));
            string memberDenyCriteria = GetLocalDenyCriteria(criteriaPermissions.Where(p => p.CriteriaLevel == CriteriaLevel.Member));
            return GetMergedLocalCriteriaFromRoleCore(isGrantedByDefault, objectAllowCriteria, objectDenyCriteria, memberAllowCriteria, memberDenyCriteria);
        }

        /// <summary>
        /// A member Deny switches the default off and a member Allow switches it on;
        /// NotContainPermissions keeps the type's result.
        /// </summary>
        private bool IsMemberGrantedByType(bool isGrantedByType, SecurityPermissionStateResult isGrantedByMemberResult) {
            bool isGrantedByDefault = isGrantedByType;
            if (isGrantedByMemberResult != SecurityPermissionStateResult.NotContainPermissions) {
                isGrantedByDefault = (isGrantedByMemberResult == SecurityPermissionStateResult.Deny) ? false : true;
            }
            return isGrantedByDefault;
        }

        /// <summary>
        /// If access is on by default, the result is (objectDeny OR memberAllow) AND memberDeny,
        /// and with no object deny only the member deny applies. If access is off, the same shape
        /// is built from the object allow. With no object allow, only granting member criteria can
        /// open the member, and with none of those the marker is returned.
        /// </summary>
        private string GetMergedLocalCriteriaFromRoleCore(bool isGrantedByDefault, string objectAllowCriteria, string objectDenyCriteria, string memberAllowCriteria, string memberDenyCriteria) {
            string result = defaultCriteria;
            if (isGrantedByDefault) {
                if (objectDenyCriteria == defaultCriteria) {
                    result = memberDenyCriteria;
                }
                else {
                    result = objectDenyCriteria.Or(memberAllowCriteria).And(memberDenyCriteria);
                }
            }
            else {
                if (objectAllowCriteria == defaultCriteria) {
                    if (!IsDefaultCriteria(memberAllowCriteria)) {
                        result = memberAllowCriteria.And(memberDenyCriteria);
                    }
                }
                else {
                    result = objectAllowCriteria.Or(memberAllowCriteria).And(memberDenyCriteria);
                }
            }
            return result;
        }
        /// <summary>
        /// ORs the criteria of the granting permissions; the marker remains when none of them
        /// grants.
        /// </summary>
        private string GetLocalAllowCriteria<T>(IEnumerable<T> criteriaPermissions) where T : IOperationStatePermission, ICriteriaContainer {
            IEnumerable<T> tempCriteriaPermissions = criteriaPermissions.Where(p => p.IsGranted);
            string result = defaultCriteria;
            foreach (T criteriaPermission in tempCriteriaPermissions) {
                result = result.Or(criteriaPermission.Criteria);
            }
            return result;
        }
        /// <summary>
        /// ANDs the negated criteria of the denying permissions, so an object must match none of
        /// them. The marker remains when none of them denies.
        /// </summary>
        private string GetLocalDenyCriteria<T>(IEnumerable<T> criteriaPermissions) where T : IOperationStatePermission, ICriteriaContainer {
            IEnumerable<T> tempCriteriaPermissions = criteriaPermissions.Where(p => !p.IsGranted);
            string result = defaultCriteria;
            foreach (T criteriaPermission in tempCriteriaPermissions) {
                result = result.And(CriteriaHelper.Not(criteriaPermission.Criteria));
            }
            return result;
        }
        /// <summary>
        /// Pairs each object permission with the member-criteria permissions of the same role, so
        /// that same-role rules are combined into one expression, and ORs that with the permissions
        /// left unpaired. When the type is granted, unpaired object and member criteria are ORed
        /// together; otherwise they are ANDed.
        /// </summary>
        private string MergeObjectAndMemberCriteriaPermissions(bool grantedByType, IEnumerable<ObjectOperationStatePermission> objectPermissions, IEnumerable<MemberCriteriaOperationStatePermission> memberPermissions) {
            Guard.ArgumentNotNull(objectPermissions, "objectPermissions");
            Guard.ArgumentNotNull(memberPermissions, "memberPermissions");
            Dictionary<ObjectOperationStatePermission, List<MemberCriteriaOperationStatePermission>> sameRolePermissionDictionary = new Dictionary<ObjectOperationStatePermission, List<MemberCriteriaOperationStatePermission>>();
            List<ObjectOperationStatePermission> notSameRoleObjectPermissions = new List<ObjectOperationStatePermission>();
            List<MemberCriteriaOperationStatePermission> notSameRoleMemberCriteriaPermissions = new List<MemberCriteriaOperationStatePermission>();
            foreach (ObjectOperationStatePermission objectPermission in objectPermissions) {
                bool isContains = true;
                foreach (MemberCriteriaOperationStatePermission memberCriteriaPermission in memberPermissions) {
                    if (objectPermission.RoleName == memberCriteriaPermission.RoleName) {
                        List<MemberCriteriaOperationStatePermission> memberCriteriaPermissionsWithAnalogicalRole;
                        if (!sameRolePermissionDictionary.TryGetValue(objectPermission, out memberCriteriaPermissionsWithAnalogicalRole)) {
                            memberCriteriaPermissionsWithAnalogicalRole = new List<MemberCriteriaOperationStatePermission>();
                            sameRolePermissionDictionary.Add(objectPermission, memberCriteriaPermissionsWithAnalogicalRole);
                            // isContains turns false at the first same-role match. An object
                            // permission therefore enters notSameRoleObjectPermissions only when
                            // no member-criteria permission shares its role.
                            isContains = false;
                        }
                        memberCriteriaPermissionsWithAnalogicalRole.Add(memberCriteriaPermission);
                    }
                    else {
                        // A member-criteria permission is added here once for every object
                        // permission of a different role. It can therefore be listed several times
                        // and can also appear under a same-role entry.
                        notSameRoleMemberCriteriaPermissions.Add(memberCriteriaPermission);
                    }
                }
                if (isContains) {
                    notSameRoleObjectPermissions.Add(objectPermission);
                }
            }

            string criteriaOperatorFromSameRolePermissionDictionary = GetCriteriaOperatorFromSameRolePermissionDictionary(grantedByType, sameRolePermissionDictionary);
            string criteriaByObjectPermissions = GetCriteriaByPermissions(grantedByType, notSameRoleObjectPermissions);
            string criteriaByNotSameRoleMemberCriteriaPermissions = GetCriteriaByPermissions(grantedByType, notSameRoleMemberCriteriaPermissions);
            if (grantedByType) {
                return criteriaOperatorFromSameRolePermissionDictionary.Or(criteriaByObjectPermissions.Or(criteriaByNotSameRoleMemberCriteriaPermissions));
            }
            else {
                return criteriaOperatorFromSameRolePermissionDictionary.Or(criteriaByObjectPermissions.And(criteriaByNotSameRoleMemberCriteriaPermissions));
            }
        }

        /// <summary>
        /// For each object permission, its same-role granting member criteria are ORed and its
        /// denying ones are ANDed as negations. When no member criteria text equals the object's
        /// criteria text, the object permission joins the allow or the deny part according to its
        /// own IsGranted. When one does equal it, the object rule is inverted instead. Under a
        /// granted type, a denying object rule adds its negation to the allow part; otherwise a
        /// granting object rule is ANDed into the deny part.
        /// </summary>
        private string GetCriteriaOperatorFromSameRolePermissionDictionary(bool grantedByType, Dictionary<ObjectOperationStatePermission, List<MemberCriteriaOperationStatePermission>> sameRolePermissionDictionary) {
            string result = defaultCriteria;
            foreach (KeyValuePair<ObjectOperationStatePermission, List<MemberCriteriaOperationStatePermission>> item in sameRolePermissionDictionary) {
                string allowCriteria = defaultCriteria;
                bool isContainsObjectCriteria = false;
                foreach (MemberCriteriaOperationStatePermission criteriaRule in item.Value.Where(p => p.IsGranted)) {
                    allowCriteria = allowCriteria.Or(criteriaRule.Criteria);
                    // The comparison is on the raw criteria text, so equivalent expressions
                    // written differently do not match.
                    if (criteriaRule.Criteria == item.Key.Criteria) {
                        isContainsObjectCriteria = true;
                    }
                }
                string denyCriteria = defaultCriteria;
                foreach (MemberCriteriaOperationStatePermission criteriaRule in item.Value.Where(p => !p.IsGranted)) {
                    denyCriteria = denyCriteria.And(CriteriaHelper.Not(criteriaRule.Criteria));
                    if (criteriaRule.Criteria == item.Key.Criteria) {
                        isContainsObjectCriteria = true;
                    }
                }
                if (!isContainsObjectCriteria) {
                    if (item.Key.IsGranted) {
                        allowCriteria = allowCriteria.Or(item.Key.Criteria);
                    }
                    else {
                        denyCriteria = denyCriteria.And(CriteriaHelper.Not(item.Key.Criteria));
                    }
                }
                else {
                    if (grantedByType) {
                        if (!item.Key.IsGranted) {
                            allowCriteria = allowCriteria.Or(CriteriaHelper.Not(item.Key.Criteria));
                        }
                    }
                    else {
                        if (item.Key.IsGranted) {
                            denyCriteria = denyCriteria.And(item.Key.Criteria);
                        }
                    }
                }
                // With the type granted the two parts are ORed, otherwise they are ANDed. Each
                // entry is then ORed into the overall result.
                if (grantedByType) {
                    result = result.Or(allowCriteria.Or(denyCriteria));
                }
                else {
                    result = result.Or(allowCriteria.And(denyCriteria));
                }
            }
            return result;
        }
        /// <summary>
        /// For every member that the granting member permissions mention, collects the denying
        /// criteria permissions that name it, with no repeats as judged by List.Contains. If any
        /// such member has no denying criteria permission, the whole result is empty. Example:
        /// granted "Name;Age" with denying criteria only on "Name" gives an empty list, because Age
        /// is not covered.
        /// </summary>
        private IEnumerable<MemberCriteriaOperationStatePermission> GetMemberCriteriaPermissionsWhichDenyMemberPermissions(IEnumerable<MemberOperationStatePermission> allowedMemberPermissions, IEnumerable<MemberCriteriaOperationStatePermission> deniedMemberCriteriaPermissions) {
            List<MemberCriteriaOperationStatePermission> criteriaPermission = new List<MemberCriteriaOperationStatePermission>();
            Dictionary<string, bool> allowedMemberDictionary = CreateMemberDictionary(allowedMemberPermissions);
            Dictionary<string, bool> deniedMemberDictionary = CreateMemberCriteriaDictionary(deniedMemberCriteriaPermissions);
            foreach (string memberName in allowedMemberDictionary.Keys) {
                bool memberGrantedState;
                if (!deniedMemberDictionary.TryGetValue(memberName, out memberGrantedState)) {
                    return new List<MemberCriteriaOperationStatePermission>();
                }
                IEnumerable<MemberCriteriaOperationStatePermission> resultPermissions = deniedMemberCriteriaPermissions.Where(p => ContainsMemberName(p.MemberName, memberName));
                foreach (MemberCriteriaOperationStatePermission resultPermission in resultPermissions) {
                    if (!criteriaPermission.Contains(resultPermission)) {
                        criteriaPermission.Add(resultPermission);
                    }
                }
            }
            return criteriaPermission;
        }
        /// <summary>
        /// objectPermissions holds Read type permissions for the type and related types, while
        /// typePermissions holds the exact ones that decide whether the type itself is readable.
        /// For each permission on the type or a descendant, a readable type adds a Not IsExactType
        /// criterion for every denying one, and an unreadable type adds an IsExactType criterion
        /// for every granting one. Each criterion is a separate list entry.
        /// </summary>
        private List<string> GetDescendantTypeCriteria(Type type, IPermissionDictionary permissionDictionary) {
            List<string> result = new List<string>();
            IEnumerable<TypeOperationStatePermission> objectPermissions = permissionDictionary.GetPermissions<TypeOperationStatePermission>(type, "Read", CompareTypeMode.IsAssignableOrInstance);
            IEnumerable<TypeOperationStatePermission> typePermissions = permissionDictionary.GetPermissions<TypeOperationStatePermission>(type, "Read");
            bool grantedTypeByPolicy = IsGrantedByPolicy(ProcessConflictTypesRole(typePermissions), "Read", permissionDictionary);
            foreach (TypeOperationStatePermission permission in objectPermissions) {
                // The type's own permissions also pass this test, so a denying permission on the
                // type itself adds a Not IsExactType for that type.
                if (type.IsAssignableFrom(permission.ObjectType)) {
                    if (grantedTypeByPolicy) {
                        if (!permission.IsGranted) {
                            result.Add(new NotOperator(CriteriaOperator.Parse("IsExactType(This, ?)", permission.ObjectType.FullName)).ToString());
                        }
                    }
                    else {
                        if (permission.IsGranted) {
                            result.Add(CriteriaOperator.Parse("IsExactType(This, ?)", permission.ObjectType.FullName).ToString());
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// True when any association member of the type allows Read through its back reference;
        /// direct member checks are skipped.
        /// </summary>
        private bool IsObjectGrantedByAssociation(Type type, IPermissionDictionary permissionDictionary) {
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
            return (IsAnyAssociationMemberGrantedByAssociation("Read", typeInfo, null, permissionDictionary, null, true, false) == SecurityPermissionStateResult.Allow);
        }
        /// <summary>
        /// True only when the aggregated-owner rule denies Read.
        /// </summary>
        private bool IsObjectDeniedByAssociation(Type type, IPermissionDictionary permissionDictionary) {
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
            SecurityPermissionStateResult forAggregateResult = IsTypeGrantedByAggregated(typeInfo, "Read", null, null, permissionDictionary, true);
            if (forAggregateResult == SecurityPermissionStateResult.Deny) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gives the association verdict for reading one member, and applies only in the automatic
        /// modes. The aggregated-owner rule comes first. If that is undecided and the member is not
        /// denied, two cases follow. When the type is not granted under DenyAllByDefault, an
        /// association member opens through its back reference, and the default member opens when
        /// member permissions grant any association member. When the type is granted under
        /// AllowAllByDefault, an association member closes when its back reference denies.
        /// </summary>
        private SecurityPermissionStateResult IsGrantedByAssociationForSelectMemberCriteria(Type type, IPermissionDictionary permissionDictionary, IMemberInfo memberInfo, bool isGrantedByType, SecurityPermissionStateResult isGrantedByMemberResult) {
            SecurityPermissionStateResult result = SecurityPermissionStateResult.NotContainPermissions;
            if (associationPermissionsMode != AssociationPermissionsMode.Manual) {
                ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
                result = IsTypeGrantedByAggregated(typeInfo, "Read", null, null, permissionDictionary, true);
                if (result == SecurityPermissionStateResult.NotContainPermissions && isGrantedByMemberResult != SecurityPermissionStateResult.Deny) {
                    SecurityPermissionPolicy policyPriority = GetPermissionPolicy(permissionDictionary);
                    if (!isGrantedByType && policyPriority == SecurityPermissionPolicy.DenyAllByDefault) {
                        if (memberInfo.IsAssociation) {
                            if (IsAssociationMemberGrantedByAssociation("Read", null, memberInfo, permissionDictionary, null, true) == SecurityPermissionStateResult.Allow) {
                                result = SecurityPermissionStateResult.Allow;
                            }
                        }
                        else {
                            if (PersistentMembersHelper.IsDefaultMember(typeInfo, memberInfo) && isGrantedByMemberResult == SecurityPermissionStateResult.NotContainPermissions) {
                                if (isGrantedByType || IsAnyAssociationMemberGrantedByMemberPermissions("Read", typeInfo, null, permissionDictionary, null, true, true) == SecurityPermissionStateResult.Allow) {
                                    result = SecurityPermissionStateResult.Allow;
                                }
                            }
                        }
                    }
                    else {
                        if (isGrantedByType && policyPriority == SecurityPermissionPolicy.AllowAllByDefault) {
                            if (memberInfo.IsAssociation) {
                                if (IsAssociationMemberGrantedByAssociation("Read", null, memberInfo, permissionDictionary, null, true) == SecurityPermissionStateResult.Deny) {
                                    result = SecurityPermissionStateResult.Deny;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Adds criteria for a non-association, non-aggregated member of a type that is not granted
        /// under DenyAllByDefault. The default member, when it has no member permissions, takes the
        /// read criteria of every association member. Other members take only those of aggregated
        /// association members. Each inner GetSelectMemberCriteriaCore call is for an association
        /// member, for which this method returns the marker, so the recursion goes only one level
        /// deep.
        /// </summary>
        private string GetAssociationMemberCriteria(Type type, IPermissionDictionary permissionDictionary, IMemberInfo memberInfo, bool isGrantedByType, SecurityPermissionStateResult isGrantedByMemberResult, SecurityPermissionStateResult isGrantedByAssociation) {
            string result = defaultCriteria;
            if (associationPermissionsMode != AssociationPermissionsMode.Manual) {
                ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
                if (isGrantedByAssociation == SecurityPermissionStateResult.NotContainPermissions && isGrantedByMemberResult != SecurityPermissionStateResult.Deny) {
                    SecurityPermissionPolicy policyPriority = GetPermissionPolicy(permissionDictionary);
                    if (!isGrantedByType && policyPriority == SecurityPermissionPolicy.DenyAllByDefault) {
                        if (!memberInfo.IsAssociation && !memberInfo.IsAggregated) {
                            if (PersistentMembersHelper.IsDefaultMember(typeInfo, memberInfo) && isGrantedByMemberResult == SecurityPermissionStateResult.NotContainPermissions) {
                                foreach (IMemberInfo member in PersistentMembersHelper.GetPersistentMembers(typeInfo)) {
                                    if (member.IsAssociation) {
                                        IList<string> associatedSelectCriteria = GetSelectMemberCriteriaCore(type, permissionDictionary, member.Name);
                                        foreach (string criteria in associatedSelectCriteria) {
                                            result = result.Or(criteria);
                                        }
                                    }
                                }
                            }
                            else {
                                foreach (IMemberInfo member in PersistentMembersHelper.GetPersistentMembers(typeInfo)) {
                                    if (member.IsAssociation && member.IsAggregated) {
                                        IList<string> associatedSelectCriteria = GetSelectMemberCriteriaCore(type, permissionDictionary, member.Name);
                                        foreach (string criteria in associatedSelectCriteria) {
                                            result = result.Or(criteria);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Collects distinct role names in the order first seen: policies, then type, object,
        /// member and member-criteria permissions.
        /// </summary>
        private List<string> FillRoleList(IEnumerable<PermissionPolicy> permissionPolicies, IEnumerable<TypeOperationStatePermission> typePermissions,
            IEnumerable<ObjectOperationStatePermission> objectPermissions, IEnumerable<MemberOperationStatePermission> memberPermissions, IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions) {
            List<string> result = new List<string>();
            FillRoleListCore(permissionPolicies, result);
            FillRoleListCore(typePermissions, result);
            FillRoleListCore(objectPermissions, result);
            FillRoleListCore(memberPermissions, result);
            FillRoleListCore(memberCriteriaPermissions, result);
            return result;
        }
        private void FillRoleListCore<T>(IEnumerable<T> permissions, List<string> roleList) where T: IOperationStatePermission{
            foreach (T permission in permissions) {
                if (!roleList.Contains(permission.RoleName)) {
                    roleList.Add(permission.RoleName);
                }
            }
        }
        /// <summary>
        /// Builds read criteria for one member. A non-secured type or an unknown member gives an
        /// empty array, meaning no restriction. Only Read permissions count, and the member-level
        /// ones are narrowed to those that name this member. Each role builds its own expression,
        /// and the expressions are ORed across roles. Once one role yields no criteria, the member
        /// is granted unconditionally and the result is empty. The result holds at most one
        /// criteria string.
        /// </summary>
        protected virtual IList<string> GetSelectMemberCriteriaCore(Type type, IPermissionDictionary permissionDictionary, string memberName) {
            Guard.ArgumentNotNullOrEmpty(memberName, "memberName");
            Guard.ArgumentNotNull(type, "type");
            ITypeInfo typeInfo = FindTypeInfo(type);
            IMemberInfo memberInfo = null;
            if (typeInfo != null) {
                memberInfo = typeInfo.FindMember(memberName);
            }
            Type targetType = GetTypeFromTypeInfo(typeInfo, type);
            if (!IsSecuredType(targetType) || memberInfo == null) {
                return new string[0];
            }

            IEnumerable<PermissionPolicy> permissionPolicies = permissionDictionary.GetPermissions<PermissionPolicy>();
            IEnumerable<TypeOperationStatePermission> typePermissions = GetPermissionsIsAssignable<TypeOperationStatePermission>(targetType, "Read", permissionDictionary);
            IEnumerable<ObjectOperationStatePermission> objectPermissions = GetPermissionsIsAssignable<ObjectOperationStatePermission>(targetType, "Read", permissionDictionary);
            // Members are matched by memberInfo.Name, which can differ in form from the memberName
            // that was passed in.
            IEnumerable<MemberOperationStatePermission> memberPermissions = GetPermissionsIsAssignable<MemberOperationStatePermission>(targetType, "Read", permissionDictionary).Where(p => ContainsMemberName(p.MemberName, memberInfo.Name));
            IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(targetType, "Read", permissionDictionary).Where(p => ContainsMemberName(p.MemberName, memberInfo.Name));

            // Computes the combined type access across all roles, with the policy applied.
            bool isGrantedByType = IsGrantedByPolicy(IsGrantedByTypePermissions(typePermissions), "Read", permissionPolicies.Select(p => p.SecurityPermissionPolicy));
            SecurityPermissionStateResult isGrantedByMemberResult = IsOperationGrantedByMemberPermissions(targetType, memberName, "Read", memberPermissions);

            List<SelectCriteriaPermission> criteriaPermissions = GetSelectCriteriaPermissions(memberCriteriaPermissions, objectPermissions);
            SecurityPermissionStateResult isGrantedByAssociationMemberResult = IsGrantedByAssociationForSelectMemberCriteria(targetType, permissionDictionary, memberInfo, isGrantedByType, isGrantedByMemberResult);
            string associationCriteria = GetAssociationMemberCriteria(targetType, permissionDictionary, memberInfo, isGrantedByType, isGrantedByMemberResult, isGrantedByAssociationMemberResult);

            List<string> roleList = FillRoleList(permissionPolicies, typePermissions, objectPermissions, memberPermissions, memberCriteriaPermissions);
            string generalCriteriaString = defaultCriteria;
            foreach (string roleName in roleList) {
                // A role with no policy of its own counts as DenyAllByDefault in
                // GetPermissionPolicy.
                IEnumerable<SecurityPermissionPolicy> policyPrioritiesByRole = permissionPolicies.Where(p => p.RoleName == roleName).Select(p => p.SecurityPermissionPolicy);
                IEnumerable<TypeOperationStatePermission> typePermissionsByRole = typePermissions.Where(p => p.RoleName == roleName);
                IEnumerable<MemberOperationStatePermission> memberPermissionsByRole = memberPermissions.Where(p => p.RoleName == roleName);

                bool isGrantedTypeByRole = IsGrantedByPolicy(IsGrantedByTypePermissions(typePermissionsByRole), "Read", policyPrioritiesByRole);
                SecurityPermissionStateResult isGrantedMemberByRole = IsOperationGrantedByMemberPermissions(targetType, memberName, "Read", memberPermissionsByRole);
             
                string generalCriteriaFromRole = defaultCriteria;
                // When the association rule allows, only the role's denying criteria can still
                // restrict the member.
                if (isGrantedByAssociationMemberResult != SecurityPermissionStateResult.NotContainPermissions) {
                    if (isGrantedByAssociationMemberResult == SecurityPermissionStateResult.Allow) {
                        generalCriteriaFromRole = GetMergedLocalCriteriaFromRole(isGrantedTypeByRole, isGrantedMemberByRole, criteriaPermissions.Where(p => p.RoleName == roleName && !p.IsGranted));
                    }
                    // When the association rule denies, only the role's granting criteria can
                    // reopen the member. With none, the role contributes the always-false
                    // criteria.
                    if (isGrantedByAssociationMemberResult == SecurityPermissionStateResult.Deny) {
                        generalCriteriaFromRole = GetMergedLocalCriteriaFromRole(isGrantedTypeByRole, isGrantedMemberByRole, criteriaPermissions.Where(p => p.RoleName == roleName && p.IsGranted));
                        if (generalCriteriaFromRole == defaultCriteria) {
                            generalCriteriaFromRole = falseCriteria;
                        }
                    }
                }
                else {
                    generalCriteriaFromRole = GetMergedLocalCriteriaFromRole(isGrantedTypeByRole, isGrantedMemberByRole, criteriaPermissions.Where(p=>p.RoleName == roleName));
                    // A role that neither grants access nor has criteria contributes the
                    // always-false criteria instead of the marker, which would otherwise read as
                    // no restriction.
                    if (!IsMemberGrantedByType(isGrantedTypeByRole, isGrantedMemberByRole) && generalCriteriaFromRole == defaultCriteria) {
                        generalCriteriaFromRole = falseCriteria;
                    }
                }
                // The marker here means the role places no condition, so the member is readable
                // without criteria and the method returns an empty list at once.
                if (NeedToAddCriteria(generalCriteriaFromRole)) {
                    generalCriteriaString = generalCriteriaString.Or(generalCriteriaFromRole);
                }
                else {
                    return new List<string>();
                }
            }

            List<string> criteria = new List<string>();
            // Association criteria are used only when the role criteria are missing or always
            // false. They are ORed in, so they widen an always-false result.
            if (NeedToAddCriteria(generalCriteriaString) && generalCriteriaString != falseCriteria) {
                    criteria.Add(generalCriteriaString);
                }
            else {
                if (NeedToAddCriteria(associationCriteria) && associationCriteria != falseCriteria) {
                    generalCriteriaString = generalCriteriaString.Or(associationCriteria);
                }
                if (NeedToAddCriteria(generalCriteriaString)) {
                    criteria.Add(generalCriteriaString);
                }
            }
            return criteria;
        }
        /// <summary>
        /// Builds read criteria for whole objects of a type; a non-secured type gives an empty
        /// array. Type access is taken first from type permissions and the policy. When some member
        /// permission grants and not all members are denied, the criteria come from denying
        /// member-criteria permissions that cover the granted members, plus denying object
        /// permissions for a granted type. Otherwise they come from
        /// GetTypeCriteriaWithoutMemberPermissions. Association rules and descendant-type criteria
        /// are applied last. An empty result means no restriction.
        /// </summary>
        protected virtual IList<string> GetSelectObjectCriteriaCore(Type type, IPermissionDictionary permissionDictionary) {
            List<string> result = new List<string>();
            type = GetTypeToProcess(type);
            if (!IsSecuredType(type)) {
                return new string[0];
            }

            IEnumerable<ObjectOperationStatePermission> objectPermissions = GetPermissionsIsAssignable<ObjectOperationStatePermission>(type, "Read", permissionDictionary);
            IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions = GetPermissionsIsAssignable<MemberCriteriaOperationStatePermission>(type, "Read", permissionDictionary);
            IEnumerable<MemberOperationStatePermission> memberPermissions = GetPermissionsIsAssignable<MemberOperationStatePermission>(type, "Read", permissionDictionary);
            SecurityPermissionStateResult isGrantedByTypePermissions = IsGrantedByTypePermissions(type, "Read", permissionDictionary);
            bool isGrantedByType = IsGrantedByPolicy(isGrantedByTypePermissions, "Read", permissionDictionary);
            if (isGrantedByType) {
                // Even a granted type counts as not granted when member permissions deny every
                // non-key member.
                isGrantedByType = IsGrantedObjectByMemberPermissions(type, "Read", permissionDictionary);
            }

            if (memberPermissions.Any(p => p.IsGranted) && IsGrantedObjectByMemberPermissions(type, "Read", permissionDictionary)) {
                IEnumerable<MemberCriteriaOperationStatePermission> resultMemberCriteriaPermissions = GetMemberCriteriaPermissionsWhichDenyMemberPermissions(
                    memberPermissions.Where(p => p.IsGranted), memberCriteriaPermissions.Where(p => !p.IsGranted));
                if (!isGrantedByType) {
                    if (memberCriteriaPermissions.Any(p => !p.IsGranted)) {
                        string criteria = GetCriteriaByPermissions(isGrantedByType, resultMemberCriteriaPermissions);
                        if (NeedToAddCriteria(criteria)) {
                            result.Add(criteria);
                        }
                    }
                }
                else {
                    // With the type granted, criteria are produced only when both object and
                    // member criteria deny, and the two conditions are added as separate entries.
                    if (objectPermissions.Any(p => !p.IsGranted)) {
                        if (resultMemberCriteriaPermissions.Any(p => !p.IsGranted)) {
                            string criteria = GetCriteriaByPermissions(isGrantedByType, objectPermissions.Where(p => !p.IsGranted));
                            if (NeedToAddCriteria(criteria)) {
                                result.Add(criteria);
                            }
                            criteria = GetCriteriaByPermissions(isGrantedByType, resultMemberCriteriaPermissions.Where(p => !p.IsGranted));
                            if (NeedToAddCriteria(criteria)) {
                                result.Add(criteria);
                            }
                        }
                    }
                }
            }
            else {
                string criteria = GetTypeCriteriaWithoutMemberPermissions(type, memberCriteriaPermissions, objectPermissions, memberPermissions, isGrantedByType);
                if (NeedToAddCriteria(criteria)) {
                    result.Add(criteria);
                }
            }
            if (associationPermissionsMode != AssociationPermissionsMode.Manual) {
                SecurityPermissionPolicy policyPriority = GetPermissionPolicy(permissionDictionary);
                // Under DenyAllByDefault, an association member that allows Read through its back
                // reference removes all object criteria, so the type becomes readable without
                // restriction.
                if (policyPriority == SecurityPermissionPolicy.DenyAllByDefault && result.Count > 0) {
                    if (IsObjectGrantedByAssociation(type, permissionDictionary)) {
                        return new string[0];
                    }
                }
                else {
                    // Under AllowAllByDefault, when nothing restricts the type and type
                    // permissions did not explicitly allow it, a denying aggregated owner closes
                    // the type with the always-false criteria.
                    if (policyPriority == SecurityPermissionPolicy.AllowAllByDefault && result.Count == 0 && isGrantedByTypePermissions != SecurityPermissionStateResult.Allow) {
                        if (IsObjectDeniedByAssociation(type, permissionDictionary)) {
                            result.Add(falseCriteria);
                        }
                    }
                }
            }
            if (CheckRightsOnDescendants) {
                // Descendant criteria cannot widen a result that already holds the always-false
                // criteria, so they are skipped in that case.
                if (!result.Contains(falseCriteria)) {
                    List<string> descendantTypeCriteria = GetDescendantTypeCriteria(type, permissionDictionary);
                    result.AddRange(descendantTypeCriteria);
                }
            }
            // Returns an array, so callers cannot add to the list through the IList result.
            return result.ToArray();
        }
        /// <summary>
        /// Gets object criteria from the instance dictionary; an empty list means that reading
        /// objects of the type is not restricted.
        /// </summary>
        public IList<string> GetObjectCriteria(Type type) {
            return GetSelectObjectCriteriaCore(type, permissionDictionary);
        }
        /// <summary>
        /// Gets member criteria from the instance dictionary; an empty list means that the member
        /// is readable without restriction.
        /// </summary>
        public IList<string> GetMemberCriteria(Type type, string memberName) {
            return GetSelectMemberCriteriaCore(type, permissionDictionary, memberName);
        }
    }
}
