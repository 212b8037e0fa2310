/*
 * Works out, for one target type and one operation, the effective security state from a flat list
 * of permissions. That state covers a type-level grant, a default policy, object criteria, member
 * grants and member criteria. Each public result is computed on first access and cached in a
 * protected field, with a public Initialized flag set alongside it. A permission matches when its
 * Operation equals this container's operation and its ObjectType equals the processed type.
 * Recursive helpers widen the search to secured base types or secured interfaces. Conflicting
 * grants resolve with deny winning, and criteria strings are joined with CriteriaHelper: allow
 * ones by Or, deny ones by And.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security {
    public class ObjectPermissionsContainer {
        public readonly Type TargetType;
        /// <summary>
        /// The constructor checks TargetType, Operation and Permissions for null but not
        /// AssociatedType, so AssociatedType may be null.
        /// </summary>
        public readonly Type AssociatedType;
        public readonly string Operation;
        /// <summary>
        /// Stored as given and enumerated many times by the helpers (OfType, Where, Count), so a
        /// lazily evaluated sequence is re-run on each pass.
        /// </summary>
        public readonly IEnumerable<IOperationPermission> Permissions;
        /// <summary>
        /// The Initialized flags are public and writable, but they drive caching differently. For
        /// the policy, the nullable field decides whether to recompute. For TypePermission,
        /// IsTypePermissionInitialized itself decides. For the list and criteria properties, a null
        /// check on the backing field decides, so their flags only report that the computation has
        /// happened.
        /// </summary>
        public bool IsTypeGrantedByPolicyInitialized;
        protected bool? isTypeGrantedByPolicy;
        public bool IsTypePermissionInitialized;
        protected TypeOperationStatePermission typePermission;
        public bool ObjectPermissionsInitialized;
        protected IEnumerable<ObjectOperationStatePermission> objectPermissions;
        public bool MemberPermissionsInitialized;
        protected IEnumerable<MemberOperationStatePermission> memberPermissions;
        public bool MemberCriteriaPermissionsInitialized;
        protected IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions;
        public bool AllowObjectCriteriaInitialized;
        protected string allowObjectCriteria;
        public bool DenyObjectCriteriaInitialized;
        protected string denyObjectCriteria;
        /// <summary>
        /// Uses the first PermissionPolicy found in Permissions, and yields false when there is
        /// none. The nullable backing field keeps the answer after the first read.
        /// </summary>
        public bool IsTypeGrantedByPolicy {
            get {
                if(!isTypeGrantedByPolicy.HasValue) {
                    isTypeGrantedByPolicy = IsOperationAllowByPolicy(Permissions.OfType<PermissionPolicy>().FirstOrDefault(), Operation);
                    IsTypeGrantedByPolicyInitialized = true;
                }
                return isTypeGrantedByPolicy.Value;
            }
        }
        /// <summary>
        /// An explicit type permission decides. Only when no type permission exists at this type or
        /// any secured ancestor does the policy default apply.
        /// </summary>
        public bool IsTypeGranted {
            get { return GetIsTypeGranted(); }
        }
        /// <summary>
        /// Not cached itself, but it reads the cached TypePermission, so the merge runs at most
        /// once.
        /// </summary>
        public SecurityPermissionStateResult IsTypeGrantedResult { get { return GetIsTypeGrantedResult(); } }
        /// <summary>
        /// Uses the flag rather than a null check because the merged result is null when no type
        /// permission exists at any level. Without the flag, that empty case would be recomputed on
        /// every access.
        /// </summary>
        public TypeOperationStatePermission TypePermission {
            get {
                if(!IsTypePermissionInitialized) {
                    typePermission = GetMergedTypePermissions(TargetType);
                    IsTypePermissionInitialized = true;
                }
                return typePermission;
            }
        }
        /// <summary>
        /// GetMergedObjectPermissions always returns a list, possibly empty, so after the first
        /// call the null check no longer triggers.
        /// </summary>
        public IEnumerable<ObjectOperationStatePermission> ObjectPermissions {
            get {
                if(objectPermissions == null) {
                    objectPermissions = GetMergedObjectPermissions(TargetType);
                    ObjectPermissionsInitialized = true;
                }
                return objectPermissions;
            }
        }
        public IEnumerable<MemberOperationStatePermission> MemberPermissions {
            get {
                if(memberPermissions == null) {
                    memberPermissions = GetMemberPermissions();
                    MemberPermissionsInitialized = true;
                }
                return memberPermissions;
            }
        }
        public IEnumerable<MemberCriteriaOperationStatePermission> MemberCriteriaPermissions {
            get {
                if(memberCriteriaPermissions == null) {
                    memberCriteriaPermissions = GetMemberCriteriaPermissions();
                    MemberCriteriaPermissionsInitialized = true;
                }
                return memberCriteriaPermissions;
            }
        }
        /// <summary>
        /// Built from ObjectPermissions, so reading this first also fills that cache. When no
        /// granted object permission exists, the result stays at the seed string "default".
        /// </summary>
        public string AllowObjectCriteria {
            get {
                if(allowObjectCriteria == null) {
                    allowObjectCriteria = GetAllowCriteria(ObjectPermissions);
                    AllowObjectCriteriaInitialized = true;
                }
                return allowObjectCriteria;
            }
        }
        /// <summary>
        /// Mirrors AllowObjectCriteria over denied permissions; each criterion is negated before
        /// the criteria are And-ed together.
        /// </summary>
        public string DenyObjectCriteria {
            get {
                if(denyObjectCriteria == null) {
                    denyObjectCriteria = GetDenyCriteria(ObjectPermissions);
                    DenyObjectCriteriaInitialized = true;
                }
                return denyObjectCriteria;
            }
        }
        /// <summary>
        /// Throws through Guard on a null targetType, operation or permissions. Nothing is computed
        /// here; every result waits for the first property access.
        /// </summary>
        public ObjectPermissionsContainer(Type targetType, Type associatedType, string operation, IEnumerable<IOperationPermission> permissions) {
            Guard.ArgumentNotNull(targetType, "targetType");
            Guard.ArgumentNotNull(operation, "operation");
            Guard.ArgumentNotNull(permissions, "permissions");
            this.TargetType = targetType;
            this.AssociatedType = associatedType;
            this.Operation = operation;
            this.Permissions = permissions;
        }
        public static SecurityPermissionStateResult ConvertBoolToPermissionStateResult(bool isGranted) {
            if(isGranted) {
                return SecurityPermissionStateResult.Allow;
            }
            else {
                return SecurityPermissionStateResult.Deny;
            }
        }
        /// <summary>
        /// Only the three listed policy values can produce true, and only AllowAllByDefault does so
        /// for every operation. Any other value, or a missing policy, leaves false. Under
        /// ReadOnlyAllByDefault, Read or Navigate gives true and any other operation gives false.
        /// </summary>
        private bool IsOperationAllowByPolicy(PermissionPolicy permissionPolicy, string operation) {
            bool result = false;
            if(permissionPolicy != null) {
                switch(permissionPolicy.SecurityPermissionPolicy) {
                    case DevExpress.Persistent.Base.SecurityPermissionPolicy.ReadOnlyAllByDefault:
                        result = operation == SecurityOperations.Read
                            || operation == SecurityOperations.Navigate;
                        break;
                    case DevExpress.Persistent.Base.SecurityPermissionPolicy.DenyAllByDefault:
                        result = false;
                        break;
                    case DevExpress.Persistent.Base.SecurityPermissionPolicy.AllowAllByDefault:
                        result = true;
                        break;
                }
            }
            return result;
        }
        private bool GetIsTypeGranted() {
            switch(IsTypeGrantedResult) {
                case SecurityPermissionStateResult.Allow:
                    return true;
                case SecurityPermissionStateResult.Deny:
                    return false;
                // NotContainPermissions, and any other value, falls back to the policy default.
                default:
                    return IsTypeGrantedByPolicy;
            }
        }
        private SecurityPermissionStateResult GetIsTypeGrantedResult() {
            // Reads through the property rather than the field it shadows, so the lazy merge runs
            // if it has not yet.
            var typePermission = TypePermission;
            if(typePermission != null) {
                return ConvertBoolToPermissionStateResult(typePermission.IsGranted);
            }
            return SecurityPermissionStateResult.NotContainPermissions;
        }
        /// <summary>
        /// Picks one permission to stand for a group. If all entries agree, the first one wins; if
        /// grants conflict, the first denied one wins. Example: [allow, deny, allow] gives the
        /// deny, while [allow, allow] gives the first allow. Empty input returns default(T), which
        /// is null for class types, because Count() &gt; 1 fails before Any is evaluated.
        /// </summary>
        private T MergePermissionsInSameRole<T>(IEnumerable<T> permissions) where T : IStatePermission {
            var mergedPermission = permissions.FirstOrDefault();
            if(permissions.Count() > 1 && permissions.Any(p => p.IsGranted != mergedPermission.IsGranted)) {
                mergedPermission = permissions.First(p => !p.IsGranted);
            }
            return mergedPermission;
        }
        /// <summary>
        /// Collapses one member's criteria permissions into at most two: a granted one holding all
        /// allow criteria Or-ed, and a denied one holding all deny criteria And-ed. Object type,
        /// member, operation and role are copied from the first permission of each kind. Empty
        /// input gives an empty list.
        /// </summary>
        private IEnumerable<MemberCriteriaOperationStatePermission> MergePermissionsWithCriteriaInSameRole(IEnumerable<MemberCriteriaOperationStatePermission> permissions) {
            var result = new List<MemberCriteriaOperationStatePermission>();
            var allowPermission = permissions.FirstOrDefault(p => p.IsGranted);
            if(allowPermission != null) {
                var allowCriteria = GetTargetCriteria(permissions, true);
                var newPermission = new MemberCriteriaOperationStatePermission(allowPermission.ObjectType, allowPermission.MemberName, allowCriteria, allowPermission.Operation, allowPermission.RoleName, true);
                result.Add(newPermission);
            }
            var denyPermission = permissions.FirstOrDefault(p => !p.IsGranted);
            if(denyPermission != null) {
                var denyCriteria = GetTargetCriteria(permissions, false);
                var newPermission = new MemberCriteriaOperationStatePermission(denyPermission.ObjectType, denyPermission.MemberName, denyCriteria, denyPermission.Operation, denyPermission.RoleName, false);
                result.Add(newPermission);
            }
            return result;
        }
        /// <summary>
        /// Starting from the string "default", folds each distinct criterion of the chosen kind
        /// into the result. Example with allow criteria "A", "A", "B": result becomes
        /// Or("default","A"), the second "A" is skipped via criteriaList, then Or(previous,"B").
        /// Deny criteria here are And-ed as they are, without the negation GetDenyCriteria applies.
        /// </summary>
        private string GetTargetCriteria(IEnumerable<MemberCriteriaOperationStatePermission> permissions, bool allowCriteria) {
            var result = "default";
            var criteriaList = new List<string>();
            foreach(var criteria in permissions.Where(p => p.IsGranted == allowCriteria).Select(p => p.Criteria)) {
                if(!criteriaList.Contains(criteria)) {
                    // A criterion equal to the accumulated string is recorded but not combined,
                    // for example a literal "default" seen while result is still the seed.
                    if(result != criteria) {
                        if(allowCriteria) {
                            result = CriteriaHelper.Or(result, criteria);
                        }
                        else {
                            result = CriteriaHelper.And(result, criteria);
                        }
                    }
                    criteriaList.Add(criteria);
                }
            }
            return result;
        }
        /// <summary>
        /// Same fold as GetTargetCriteria over granted permissions, usable with any type that
        /// carries both a state and a criteria string.
        /// </summary>
        protected string GetAllowCriteria<T>(IEnumerable<T> permissions) where T : IStatePermission, ICriteriaContainer {
            var result = "default";
            var criteriaList = new List<string>();
            foreach(var permission in permissions.Where(p => p.IsGranted)) {
                string criteria = permission.Criteria;
                if(!criteriaList.Contains(criteria)) {
                    if(result != permission.Criteria) {
                        result = CriteriaHelper.Or(result, criteria);
                    }
                    criteriaList.Add(criteria);
                }
            }
            return result;
        }
        protected string GetDenyCriteria<T>(IEnumerable<T> permissions) where T : IStatePermission, ICriteriaContainer {
            var result = "default";
            var criteriaList = new List<string>();
            foreach(var permission in permissions.Where(p => !p.IsGranted)) {
                // Negation happens before the duplicate check, so duplicates are compared in their
                // negated form.
                string criteria = CriteriaHelper.Not(permission.Criteria);
                if(!criteriaList.Contains(criteria)) {
                    if(result != criteria) {
                        result = CriteriaHelper.And(result, criteria);
                    }
                    criteriaList.Add(criteria);
                }
            }
            return result;
        }
        /// <summary>
        /// Splits each MemberName on ';', drops empty pieces and trims, so "Name; Age;" yields
        /// "Name" and "Age". Each name gets a copy with an empty role name, the copies are grouped
        /// by name, and each group is reduced by MergePermissionsInSameRole, so a deny for a member
        /// anywhere in its group wins. Null input gives an empty list.
        /// </summary>
        protected IEnumerable<MemberOperationStatePermission> MergeMemberPermissions(IEnumerable<MemberOperationStatePermission> memberPermissions) {
            var result = new List<MemberOperationStatePermission>();
            if(memberPermissions != null) {
                var dictionary = new Dictionary<string, List<MemberOperationStatePermission>>();
                foreach(var permission in memberPermissions) {
                    foreach(var memberName in permission.MemberName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())) {
                        List<MemberOperationStatePermission> memberList;
                        if(!dictionary.TryGetValue(memberName, out memberList)) {
                            memberList = new List<MemberOperationStatePermission>();
                            dictionary.Add(memberName, memberList);
                        }
                        memberList.Add(new MemberOperationStatePermission(permission.ObjectType, memberName, permission.Operation, "", permission.IsGranted));
                    }
                }
                foreach(var memberPermission in dictionary) {
                    result.Add(MergePermissionsInSameRole(memberPermission.Value));
                }
            }
            return result;
        }
        /// <summary>
        /// Groups members the same way as MergeMemberPermissions, but each group becomes up to two
        /// criteria permissions, so the output can hold both an allow and a deny entry for one
        /// member.
        /// </summary>
        protected IEnumerable<MemberCriteriaOperationStatePermission> MergeMemberCriteriaPermissions(IEnumerable<MemberCriteriaOperationStatePermission> memberCriteriaPermissions) {
            var result = new List<MemberCriteriaOperationStatePermission>();
            if(memberCriteriaPermissions != null) {
                var dictionary = new Dictionary<string, List<MemberCriteriaOperationStatePermission>>();
                foreach(var permission in memberCriteriaPermissions) {
                    foreach(var memberName in permission.MemberName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())) {
                        List<MemberCriteriaOperationStatePermission> memberList;
                        if(!dictionary.TryGetValue(memberName, out memberList)) {
                            memberList = new List<MemberCriteriaOperationStatePermission>();
                            dictionary.Add(memberName, memberList);
                        }
                        memberList.Add(new MemberCriteriaOperationStatePermission(permission.ObjectType, memberName, permission.Criteria, permission.Operation, "", permission.IsGranted));
                    }
                }
                foreach(var memberPermission in dictionary.Values) {
                    result.AddRange(MergePermissionsWithCriteriaInSameRole(memberPermission));
                }
            }
            return result;
        }
        /// <summary>
        /// For a type that XafTypesInfo reports as an interface, swaps in the Type from its type
        /// info. Other types, and types it does not find, pass through unchanged.
        /// </summary>
        private static Type GetTypeToProcess(Type targetType) {
            var typeToProcess = targetType;
            var targetTypeInfo = XafTypesInfo.Instance.FindTypeInfo(targetType);
            if(targetTypeInfo != null && targetTypeInfo.IsInterface) {
                typeToProcess = targetTypeInfo.Type;
            }
            return typeToProcess;
        }
        /// <summary>
        /// Returns the next level to search. For an interface, that is every secured interface from
        /// GetInterfaces, which includes indirect ones; for a class, it is only the direct base
        /// type, if secured. Deeper class ancestors are reached because callers recurse on each
        /// returned type. An empty list ends the recursion.
        /// </summary>
        private IEnumerable<Type> GetProcessTypes(Type typeToProcess) {
            var processTypes = new List<Type>();
            if(typeToProcess.IsInterface) {
                foreach(var type in typeToProcess.GetInterfaces()) {
                    if(SecurityStrategy.IsSecuredType(type)) {
                        processTypes.Add(type);
                    }
                }
            }
            else {
                if(typeToProcess.BaseType != null && SecurityStrategy.IsSecuredType(typeToProcess.BaseType)) {
                    processTypes.Add(typeToProcess.BaseType);
                }
            }
            return processTypes;
        }
        /// <summary>
        /// Reduces one level's type permissions to a single one, or null when none were found.
        /// </summary>
        private TypeOperationStatePermission GetMergedTypePermissions(Type targetType) {
            var permissions = GetTypePermissions(targetType);
            return MergePermissionsInSameRole(permissions);
        }
        /// <summary>
        /// Stops at the first level that has its own matching permissions: ancestors are consulted
        /// only when targetType has none. Each ancestor contributes its own merged result, and the
        /// caller merges those again, so a deny from any ancestor wins. Example: if Derived has
        /// none and Base allows, Derived resolves to allow. If Derived had its own allow, a deny on
        /// Base would not be seen.
        /// </summary>
        private List<TypeOperationStatePermission> GetTypePermissions(Type targetType) {
            Guard.ArgumentNotNull(targetType, "targetType");
            var typeToProcess = GetTypeToProcess(targetType);
            var result = new List<TypeOperationStatePermission>();
            result.AddRange(Permissions.OfType<TypeOperationStatePermission>()
                .Where(p => p.Operation == Operation && p.ObjectType == typeToProcess));
            if(result.Count() == 0) {
                var processTypes = GetProcessTypes(typeToProcess);
                foreach(var processType in processTypes) {
                    var ownTypePermission = GetMergedTypePermissions(processType);
                    if(ownTypePermission != null) {
                        result.Add(ownTypePermission);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike type permissions, this collects its own matches plus those of every secured
        /// ancestor, with no merging or override. The criteria getters then combine all of them.
        /// </summary>
        private IEnumerable<ObjectOperationStatePermission> GetMergedObjectPermissions(Type targetType) {
            Guard.ArgumentNotNull(targetType, "targetType");
            var typeToProcess = GetTypeToProcess(targetType);
            var result = new List<ObjectOperationStatePermission>();
            result.AddRange(Permissions.OfType<ObjectOperationStatePermission>()
                .Where(p => p.Operation == Operation && p.ObjectType == typeToProcess));
            var processTypes = GetProcessTypes(typeToProcess);
            foreach(var processType in processTypes) {
                result.AddRange(GetMergedObjectPermissions(processType));
            }
            return result;
        }
        /// <summary>
        /// Walks from targetType upward, filling the shared existingMemberDictionary. A member
        /// already present is skipped, so the most derived level that mentions a member decides it.
        /// Example: Derived denies "Name" and Base allows "Name;Age", giving Name deny from Derived
        /// and Age allow from Base. Recursive calls write into the same dictionary, so their return
        /// value is ignored. The method returns the dictionary's Values, a live view of it.
        /// </summary>
        private IEnumerable<MemberOperationStatePermission> GetMergedMemberPermissions(Type targetType, Dictionary<string, MemberOperationStatePermission> existingMemberDictionary) {
            Guard.ArgumentNotNull(targetType, "targetType");
            Guard.ArgumentNotNull(Permissions, "Permissions");
            Guard.ArgumentNotNull(existingMemberDictionary, "existingMemberDictionary");
            var typeToProcess = GetTypeToProcess(targetType);
            var result = Permissions.OfType<MemberOperationStatePermission>()
                .Where(p => p.Operation == Operation && p.ObjectType == typeToProcess);
            if(result.Count() > 0) {
                var dictionary = new Dictionary<string, List<MemberOperationStatePermission>>();
                foreach(var permission in result) {
                    foreach(var memberName in permission.MemberName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())) {
                        if(!existingMemberDictionary.Keys.Contains(memberName)) {
                            List<MemberOperationStatePermission> memberList;
                            if(!dictionary.TryGetValue(memberName, out memberList)) {
                                memberList = new List<MemberOperationStatePermission>();
                                dictionary.Add(memberName, memberList);
                            }
                            memberList.Add(new MemberOperationStatePermission(permission.ObjectType, memberName, permission.Operation, "", permission.IsGranted));
                        }
                    }
                }
                foreach(var memberPermission in dictionary) {
                    // Add cannot meet a duplicate key, because names already in
                    // existingMemberDictionary were filtered out above and the local dictionary
                    // holds each name only once.
                    existingMemberDictionary.Add(memberPermission.Key, MergePermissionsInSameRole(memberPermission.Value));
                }
            }
            var processTypes = GetProcessTypes(typeToProcess);
            foreach(var processType in processTypes) {
                GetMergedMemberPermissions(processType, existingMemberDictionary);
            }
            return existingMemberDictionary.Values;
        }
        /// <summary>
        /// Unlike member permissions, no level overrides another. Criteria for a member are merged
        /// within each level, and every ancestor's results are appended, so the list can hold
        /// several entries for the same member.
        /// </summary>
        private IEnumerable<MemberCriteriaOperationStatePermission> GetMergedMemberCriteriaPermissions(Type targetType) {
            Guard.ArgumentNotNull(targetType, "targetType");
            Guard.ArgumentNotNull(Permissions, "Permissions");
            var typeToProcess = GetTypeToProcess(targetType);
            var result = Permissions.OfType<MemberCriteriaOperationStatePermission>()
                    .Where(p => p.Operation == Operation && p.ObjectType == typeToProcess);
            var resultList = new List<MemberCriteriaOperationStatePermission>();
            if(result.Count() > 0) {
                var dictionary = new Dictionary<string, List<MemberCriteriaOperationStatePermission>>();
                foreach(var permission in result) {
                    foreach(var memberName in permission.MemberName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())) {
                        List<MemberCriteriaOperationStatePermission> memberList;
                        if(!dictionary.TryGetValue(memberName, out memberList)) {
                            memberList = new List<MemberCriteriaOperationStatePermission>();
                            dictionary.Add(memberName, memberList);
                        }
                        memberList.Add(new MemberCriteriaOperationStatePermission(permission.ObjectType, memberName, permission.Criteria, permission.Operation, "", permission.IsGranted));
                    }
                }
                foreach(var memberPermission in dictionary) {
                    resultList.AddRange(MergePermissionsWithCriteriaInSameRole(memberPermission.Value));
                }
            }
            var processTypes = GetProcessTypes(typeToProcess);
            foreach(var processType in processTypes) {
                resultList.AddRange(GetMergedMemberCriteriaPermissions(processType));
            }
            return resultList;
        }
        /// <summary>
        /// Uses a fresh dictionary on each call. Overrides change what MemberPermissions caches.
        /// </summary>
        protected virtual IEnumerable<MemberOperationStatePermission> GetMemberPermissions() {
            var memberPermissionsDictionary = new Dictionary<string, MemberOperationStatePermission>();
            return GetMergedMemberPermissions(TargetType, memberPermissionsDictionary);
        }
        /// <summary>
        /// Overridable source for MemberCriteriaPermissions. That getter calls it once per
        /// container unless it returns null.
        /// </summary>
        protected virtual IEnumerable<MemberCriteriaOperationStatePermission> GetMemberCriteriaPermissions() {
            return GetMergedMemberCriteriaPermissions(TargetType);
        }
    }
}
