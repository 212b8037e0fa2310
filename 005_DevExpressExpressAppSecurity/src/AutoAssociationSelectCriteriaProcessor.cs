/*
 * Builds criteria strings that limit which objects and member values a user may reach through
 * association (reference or collection) members, by merging the permissions on the member's own
 * type with those on the associated type. The overrides for object criteria, member criteria and
 * local member criteria come first. Association members go through
 * GetAssociationMemberCriteriaForObject, and often on to GetAssociationMemberCriteria, which
 * splits into a not-granted and a granted helper. When the base result is defaultCriteria, both
 * core overrides fall back to OR-ing the criteria of the type's aggregated associations. The
 * helpers store their partial criteria with SaveCriteriaToLogger, GetAssociationMemberCriteria
 * writes them to the log and then clears them, so each helper must save before that log call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Association-aware select criteria processor; the constructors only pass the optional
    /// association permissions mode on to the base class.
    /// </summary>
    public class AutoAssociationSelectCriteriaProcessor : SelectCriteriaProcessor {
        public AutoAssociationSelectCriteriaProcessor() { }
        public AutoAssociationSelectCriteriaProcessor(AssociationPermissionsMode associationPermissionsMode) : base(associationPermissionsMode) { }
        /// <summary>
        /// A container has some rights when its type-level state is anything other than
        /// NotContainPermissions, or it holds any object permission, or any member permission. A
        /// container whose only rights are denials still counts.
        /// </summary>
        static bool AnyRights(ObjectPermissionsContainer permissionsContainer) {
            Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
            return permissionsContainer.IsTypeGrantedResult != SecurityPermissionStateResult.NotContainPermissions ||
                permissionsContainer.ObjectPermissions.Any() ||
                SelectCriteriaProcessor.AnyMemberPermissions(permissionsContainer);
        }
        /// <summary>
        /// Chooses the not-granted helper when neither side grants the member and the member's type
        /// is not granted by policy. Otherwise it uses the granted helper. Delete results get one
        /// more rewrite. It then logs the two partial criteria the helper saved, together with the
        /// result.
        /// </summary>
        protected override string GetAssociationMemberCriteria(MemberPermissionsContainer permissionsContainer, MemberPermissionsContainer associationContainer, IMemberInfo memberInfo, bool needToUpdateAggregatedProperty = false, string operation = null) {
            string resultCriteria = defaultCriteria;
            TypeOfMemberGranted memberContainerTypeOfMemberGranted = GetTypeOfMemberGranted(permissionsContainer);
            TypeOfMemberGranted associationMemberContainerTypeOfMemberGranted = GetTypeOfMemberGranted(associationContainer);
            if (memberContainerTypeOfMemberGranted == TypeOfMemberGranted.Nothing && associationMemberContainerTypeOfMemberGranted == TypeOfMemberGranted.Nothing &&
              !permissionsContainer.IsTypeGrantedByPolicy) {
                resultCriteria = GetAssociationMemberCriteriaForNotGranted(permissionsContainer, associationContainer, memberInfo, operation, needToUpdateAggregatedProperty);
            }
            else {
                resultCriteria = GetAssociationMemberCriteriaForGranted(permissionsContainer, associationContainer, memberInfo,
                    memberContainerTypeOfMemberGranted, associationMemberContainerTypeOfMemberGranted, operation, needToUpdateAggregatedProperty);
            }
            // The Delete rewrite runs after either branch, so it also sees falseCriteria results.
            if(operation == SecurityOperations.Delete) {
                resultCriteria = UpdateCriteriaForDelete(memberInfo, resultCriteria, permissionsContainer);
            }
            Logger.WriteAssociationMemberCriteriaLog(permissionsContainer, associationContainer, loggerCriteria, loggerAssociationCriteria, resultCriteria);
            // Clearing here keeps one call's partial criteria out of the next log entry.
            ClearLogger();
            return resultCriteria;
        }
        /// <summary>
        /// Has three outcomes: member side has no rights, so the association's deny-by-policy
        /// criteria is used, rewritten onto the member; association side has no rights, so the
        /// member's own deny-by-policy criteria is used; both have rights, so allow and deny terms
        /// are merged. Only the third case fills the two logged values; the others log
        /// defaultCriteria.
        /// </summary>
        string GetAssociationMemberCriteriaForNotGranted(MemberPermissionsContainer permissionsContainer, MemberPermissionsContainer associationContainer, IMemberInfo memberInfo, string operation, bool needToUpdateAggregatedProperty = false) {
            string resultCriteria;
            string memberCriteria = defaultCriteria;
            string associationMemberCriteria = defaultCriteria;
            if(!AnyRights(permissionsContainer)) {
                resultCriteria = UpdateAssociationCriteria(memberInfo, GetCriteriaDenyByPolicy(associationContainer), operation);
                if(needToUpdateAggregatedProperty) {
                    resultCriteria = UpdateAggregatedCriteria(memberInfo, resultCriteria);
                }
            }
            else if(!AnyRights(associationContainer)) {
                // The association side criteria is not used here, so no association rewrite is
                // applied.
                resultCriteria = GetCriteriaDenyByPolicy(permissionsContainer);
            }
            else {
                // Each side's allow is its object allow (with its object deny) OR its member
                // allow. Only the association side is rewritten to be read through this member.
                memberCriteria = GetMemberCriteriaWithoutDenyMemberCriteria(permissionsContainer);
                associationMemberCriteria = GetMemberCriteriaWithoutDenyMemberCriteria(associationContainer);
                associationMemberCriteria = UpdateAssociationCriteria(memberInfo, associationMemberCriteria, operation);
                if(needToUpdateAggregatedProperty) {
                    associationMemberCriteria = UpdateAggregatedCriteria(memberInfo, associationMemberCriteria);
                }
                // If neither side allows anything, the OR stays defaultCriteria and the result
                // becomes falseCriteria, which hides the member entirely.
                string associationAllowCriteria = Or(memberCriteria, associationMemberCriteria);
                if(!IsDefaultCriteria(associationAllowCriteria)) {
                    // Each side's restricting term depends on the other side. If the other side
                    // contributed nothing (defaultCriteria), the member-level allow criteria is
                    // used, otherwise the type-level one.
                    string denyMemberCriteria = GetDenyCriteria(permissionsContainer, associationMemberCriteria);
                    string denyAssociationMemberCriteria = GetDenyCriteria(associationContainer, memberCriteria);
                    denyAssociationMemberCriteria = UpdateAssociationCriteria(memberInfo, denyAssociationMemberCriteria, operation);
                    if(needToUpdateAggregatedProperty) {
                        denyAssociationMemberCriteria = UpdateAggregatedCriteria(memberInfo, denyAssociationMemberCriteria);
                    }
                    // Result is (memberAllow OR associationAllow) AND memberSideTerm AND
                    // associationSideTerm, with only the association parts rewritten through the
                    // member.
                    associationAllowCriteria = SelectCriteriaProcessor.And(associationAllowCriteria, denyMemberCriteria);
                    resultCriteria = SelectCriteriaProcessor.And(associationAllowCriteria, denyAssociationMemberCriteria);
                }
                else {
                    resultCriteria = falseCriteria;
                }
            }
            SaveCriteriaToLogger(memberCriteria, associationMemberCriteria);
            return resultCriteria;
        }
        /// <summary>
        /// The side whose type grants the member supplies only deny criteria, and the other side
        /// supplies criteria chosen by its own TypeOfMemberGranted. Association criteria are
        /// rewritten onto the member before the AND.
        /// </summary>
        string GetAssociationMemberCriteriaForGranted(MemberPermissionsContainer permissionsContainer, MemberPermissionsContainer associationContainer, IMemberInfo memberInfo,
            TypeOfMemberGranted typeOfMemberGranted, TypeOfMemberGranted typeOfAssociationMemberGranted, string operation, bool needToUpdateAggregatedProperty = false) {
            string resultCriteria;
            string typeAndMemberCriteria = defaultCriteria;
            string criteriaBeforeUpdate = defaultCriteria;
            // When the member side grants, the association's deny criteria is kept only for
            // Delete, for reference (non-list) members, or when it is falseCriteria. A collection
            // member being read otherwise gets no association term.
            if(typeOfMemberGranted != TypeOfMemberGranted.Nothing) {
                string associationDenyCriteria = GetDenyCriteria(associationContainer);
                if(operation == SecurityOperations.Delete || !memberInfo.IsList || associationDenyCriteria == falseCriteria) {
                    criteriaBeforeUpdate = associationDenyCriteria;
                }
            }
            else {
                criteriaBeforeUpdate = GetMemberCriteriaByTypeOfMemberGranted(associationContainer, typeOfAssociationMemberGranted);
            }
            // A reference member whose association term is false resolves to falseCriteria right
            // away, without rewriting it onto the association. Collections go on and can still be
            // narrowed by the member-side term.
            if(criteriaBeforeUpdate == falseCriteria && !memberInfo.IsList) {
                resultCriteria = needToUpdateAggregatedProperty ? UpdateAggregatedCriteria(memberInfo, criteriaBeforeUpdate) : criteriaBeforeUpdate;
            }
            else {
                // If the association side grants, only the member side's deny criteria is applied;
                // otherwise the member side contributes by its own grant type.
                if(typeOfAssociationMemberGranted != TypeOfMemberGranted.Nothing) {
                    typeAndMemberCriteria = GetDenyCriteria(permissionsContainer);
                }
                else {
                    typeAndMemberCriteria = GetMemberCriteriaByTypeOfMemberGranted(permissionsContainer, typeOfMemberGranted);
                }
                // A false member-side term makes the whole result false, so the association term
                // is not rewritten.
                if(typeAndMemberCriteria == falseCriteria) {
                    resultCriteria = falseCriteria;
                }
                else {
                    criteriaBeforeUpdate = UpdateAssociationCriteria(memberInfo, criteriaBeforeUpdate, operation);
                    if(needToUpdateAggregatedProperty) {
                        criteriaBeforeUpdate = UpdateAggregatedCriteria(memberInfo, criteriaBeforeUpdate);
                    }
                    resultCriteria = SelectCriteriaProcessor.And(typeAndMemberCriteria, criteriaBeforeUpdate);
                }
            }
            // On the short-circuit paths criteriaBeforeUpdate is logged as it was before any
            // association rewrite.
            SaveCriteriaToLogger(typeAndMemberCriteria, criteriaBeforeUpdate);
            return resultCriteria;
        }
        /// <summary>
        /// Picks the member-level allow criteria when the other side contributed nothing
        /// (defaultCriteria), otherwise the type-level allow criteria.
        /// </summary>
        static string GetDenyCriteria(MemberPermissionsContainer permissionsContainer, string associationCriteria) {
            return IsDefaultCriteria(associationCriteria) ? SelectCriteriaProcessor.GetCriteriaAllowByMember(permissionsContainer)
                : SelectCriteriaProcessor.GetCriteriaAllowByType(permissionsContainer);
        }
        /// <summary>
        /// Gives (allowObject AND denyObject) OR allowMember. The object deny is attached only when
        /// an object allow exists.
        /// </summary>
        static string GetMemberCriteriaWithoutDenyMemberCriteria(MemberPermissionsContainer permissionsContainer) {
            Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
            string objectCriteria = permissionsContainer.AllowObjectCriteria;
            if(!IsDefaultCriteria(objectCriteria)) {
                objectCriteria = SelectCriteriaProcessor.And(objectCriteria, permissionsContainer.DenyObjectCriteria);
            }
            objectCriteria = SelectCriteriaProcessor.Or(objectCriteria, permissionsContainer.AllowMemberCriteria);
            return objectCriteria;
        }
        /// <summary>
        /// Used when neither side grants the member by type or member. The result starts as
        /// defaultCriteria and stays so when no branch adds a term. Association terms are rewritten
        /// onto the member with a null operation, and member-side terms are not.
        /// </summary>
        string GetMergedCriteriaWhenNoTypeOrMemberPermissions(MemberPermissionsContainer associationContainer, MemberPermissionsContainer permissionsContainer, IMemberInfo memberInfo) {
            Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
            Guard.ArgumentNotNull(associationContainer, "associationContainer");
            string result = defaultCriteria;
            // Without a policy grant, the result depends on whether the association type has
            // object-level allow criteria.
            if(!permissionsContainer.IsTypeGrantedByPolicy) {
                if(!IsDefaultCriteria(associationContainer.AllowObjectCriteria)) {
                    result = SelectCriteriaProcessor.And(associationContainer.AllowObjectCriteria, associationContainer.DenyObjectCriteria);
                    result = SelectCriteriaProcessor.Or(result, associationContainer.AllowMemberCriteria);
                    // When the member side has its own member allow, the result is memberAllow OR
                    // (rewritten association allow AND member deny). That is then ANDed with the
                    // association's rewritten member deny.
                    if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                        result = UpdateAssociationCriteria(memberInfo, result, null);
                        result = SelectCriteriaProcessor.And(result, GetDenyCriteria(permissionsContainer));
                        result = SelectCriteriaProcessor.Or(permissionsContainer.AllowMemberCriteria, result);
                        result = SelectCriteriaProcessor.And(result, UpdateAssociationCriteria(memberInfo, associationContainer.DenyMemberCriteria, null));
                    }
                    else if(!IsDefaultCriteria(result)) {
                        // With no member-side member allow, the association allow is narrowed by
                        // its member deny, rewritten, then restricted by the member side's deny.
                        result = SelectCriteriaProcessor.And(result, associationContainer.DenyMemberCriteria);
                        result = UpdateAssociationCriteria(memberInfo, result, null);
                        result = SelectCriteriaProcessor.And(result, GetDenyCriteria(permissionsContainer));
                    }
                }
                else {
                    // With no association object allow, the result is built from member-level
                    // allows on either side. Each side's term is narrowed by the other side's deny
                    // or by its own member deny.
                    if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                        string denyAssociationCriteria = UpdateAssociationCriteria(memberInfo, GetDenyCriteria(associationContainer), null);
                        result = SelectCriteriaProcessor.And(permissionsContainer.AllowMemberCriteria, denyAssociationCriteria);
                    }
                    if(!IsDefaultCriteria(associationContainer.AllowMemberCriteria)) {
                        string resultAssociationAllowMemberCriteria = UpdateAssociationCriteria(memberInfo,
                            SelectCriteriaProcessor.And(associationContainer.AllowMemberCriteria, associationContainer.DenyMemberCriteria), null);
                        result = SelectCriteriaProcessor.Or(result, resultAssociationAllowMemberCriteria);
                    }
                    // The member side's member deny is applied only if some allow term was built,
                    // so a bare deny never becomes the result.
                    if(!IsDefaultCriteria(result)) {
                        result = SelectCriteriaProcessor.And(permissionsContainer.DenyMemberCriteria, result);
                    }
                }
            }
            else {
                // When granted by policy, the object deny criteria is the base. It is widened by
                // member-level allow ANDed with member deny and the rewritten association deny.
                if(!IsDefaultCriteria(permissionsContainer.DenyObjectCriteria)) {
                    result = permissionsContainer.DenyObjectCriteria;
                    if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                        string resultDenyMemberCriteria = SelectCriteriaProcessor.And(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
                        resultDenyMemberCriteria = SelectCriteriaProcessor.And(resultDenyMemberCriteria,
                            UpdateAssociationCriteria(memberInfo, SelectCriteriaProcessor.GetDenyCriteria(associationContainer), null));
                        result = SelectCriteriaProcessor.Or(result, resultDenyMemberCriteria);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gives the local criteria for one association member of an object. When neither side has
        /// a type grant or a granted object permission, the full association path is used.
        /// Otherwise the criteria comes from the member side's TypeOfMemberGranted, as allow AND
        /// deny.
        /// </summary>
        string GetAssociationMemberCriteriaForObject(MemberPermissionsContainer permissionsContainer, IMemberInfo memberInfo) {
            Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
            MemberPermissionsContainer associationContainer = GetAssociationPermissionsContainer(memberInfo, permissionsContainer);
            if(!permissionsContainer.IsTypeGranted) {
                // Both sides must lack a type grant and a granted object permission; if either
                // side has one, the switch below decides.
                if(!permissionsContainer.ObjectPermissions.Any(p => p.IsGranted) && !associationContainer.IsTypeGranted) {
                    if(!associationContainer.ObjectPermissions.Any(p => p.IsGranted)) {
                        return GetAssociationMemberCriteria(permissionsContainer, associationContainer, memberInfo, true);
                    }
                }
            }
            string allowCriteria = defaultCriteria;
            string denyCriteria = defaultCriteria;
            TypeOfMemberGranted permissionsTypeOfMemberGranted = GetTypeOfMemberGranted(permissionsContainer);
            string resultCriteria;
            switch(permissionsTypeOfMemberGranted) {
                case TypeOfMemberGranted.Nothing: {
                    // With a policy grant, allow is the object deny criteria, widened by the
                    // member-level allow when one exists. Deny stays default.
                    if(permissionsContainer.IsTypeGrantedByPolicy) {
                        if(!IsDefaultCriteria(permissionsContainer.DenyObjectCriteria)) {
                            allowCriteria = permissionsContainer.DenyObjectCriteria;
                            if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                                string resultDenyMemberCriteria = SelectCriteriaProcessor.And(permissionsContainer.AllowMemberCriteria,
                                    permissionsContainer.DenyMemberCriteria);
                                resultDenyMemberCriteria = SelectCriteriaProcessor.And(resultDenyMemberCriteria,
                                    UpdateAssociationCriteria(memberInfo, SelectCriteriaProcessor.GetDenyCriteria(associationContainer), null));
                                allowCriteria = SelectCriteriaProcessor.Or(allowCriteria, resultDenyMemberCriteria);
                            }
                        }
                    }
                    else if(GetTypeOfMemberGranted(associationContainer) == TypeOfMemberGranted.Nothing) {
                        // When neither side grants the member, a member side with any rights gets
                        // the merged criteria. Otherwise the association's policy criteria is
                        // used, rewritten onto the member.
                        if(AnyRights(permissionsContainer)) {
                            denyCriteria = GetMergedCriteriaWhenNoTypeOrMemberPermissions(associationContainer, permissionsContainer, memberInfo);
                        }
                        else if(permissionsContainer.IsTypeGrantedByPolicy) {
                            denyCriteria = UpdateAssociationCriteria(memberInfo, SelectCriteriaProcessor.GetCriteriaAllowByPolicy(associationContainer), null);
                        }
                        else {
                            denyCriteria = UpdateAssociationCriteria(memberInfo, SelectCriteriaProcessor.GetCriteriaDenyByPolicy(associationContainer), null);
                        }
                    }
                    else {
                        // The association side grants while the member side does not, so the full
                        // association path is taken with the aggregated-property update.
                        return GetAssociationMemberCriteria(permissionsContainer, associationContainer, memberInfo, true);
                    }
                    break;
                }
                case TypeOfMemberGranted.AllowByType: {
                    // A type-level allow adds criteria only when both an object deny and a member
                    // allow exist; otherwise both stay default and the type grant stands.
                    if(!IsDefaultCriteria(permissionsContainer.DenyObjectCriteria) && !IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                        allowCriteria = SelectCriteriaProcessor.And(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
                        denyCriteria = GetDenyCriteria(denyCriteria, associationContainer, memberInfo);
                        denyCriteria = UpdateAssociationCriteria(memberInfo, denyCriteria, null);
                    }
                    break;
                }
                // A member-level allow always supplies allow criteria plus the association
                // restriction.
                case TypeOfMemberGranted.AllowByMember: {
                    allowCriteria = SelectCriteriaProcessor.GetCriteriaAllowByMember(permissionsContainer);
                    denyCriteria = GetDenyCriteria(denyCriteria, associationContainer, memberInfo);
                    denyCriteria = UpdateAssociationCriteria(memberInfo, denyCriteria, null);
                    break;
                }
                // A type-level deny can be lifted only by member allow criteria; with none, allow
                // is defaultCriteria here.
                case TypeOfMemberGranted.DenyByType: {
                    allowCriteria = permissionsContainer.AllowMemberCriteria;
                    if(!IsDefaultCriteria(allowCriteria)) {
                        allowCriteria = SelectCriteriaProcessor.And(allowCriteria, permissionsContainer.DenyMemberCriteria);
                        denyCriteria = GetDenyCriteria(denyCriteria, associationContainer, memberInfo);
                        denyCriteria = UpdateAssociationCriteria(memberInfo, denyCriteria, null);
                    }
                    break;
                }
                case TypeOfMemberGranted.DenyByMember: {
                    allowCriteria = defaultCriteria;
                    if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
                        allowCriteria = SelectCriteriaProcessor.And(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
                        denyCriteria = GetDenyCriteria(denyCriteria, associationContainer, memberInfo);
                        denyCriteria = UpdateAssociationCriteria(memberInfo, denyCriteria, null);
                    }
                    break;
                }
            }
            // The AND of allow and deny gives the result. When both stay defaultCriteria the
            // result is defaultCriteria, which AddLocalMemberCriteria then ORs with the incoming
            // criteria.
            resultCriteria = SelectCriteriaProcessor.And(allowCriteria, denyCriteria);
            Logger.WriteAssociationMemberCriteriaLog(permissionsContainer, associationContainer, allowCriteria, denyCriteria, resultCriteria);
            return resultCriteria;
        }
        /// <summary>
        /// Returns the association container's deny criteria, except for collections whose deny is
        /// not falseCriteria: these return the passed-in string, which every caller here sets to
        /// defaultCriteria. For example, a reference with deny "X" gives "X", a collection gives
        /// defaultCriteria, and a fully denied collection gives falseCriteria.
        /// </summary>
        string GetDenyCriteria(string associationMemberCriteria, MemberPermissionsContainer associationContainer, IMemberInfo memberInfo) {
            string associationCriteria = GetDenyCriteria(associationContainer);
            return ((associationCriteria != falseCriteria) && memberInfo.IsList) ? associationMemberCriteria : associationCriteria;
        }
        /// <summary>
        /// If the base processor contributes nothing, object criteria falls back to what the type's
        /// aggregated associations allow.
        /// </summary>
        protected override string GetObjectCriteriaCore(ObjectPermissionsContainer permissionsContainer) {
            string resultCriteria = base.GetObjectCriteriaCore(permissionsContainer);
            if(IsDefaultCriteria(resultCriteria)) {
                ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(permissionsContainer.TargetType);
                resultCriteria = GetAggregatedCriteria(typeInfo, permissionsContainer.AssociatedType, permissionsContainer.Operation, permissionsContainer.Permissions);
            }
            return resultCriteria;
        }
        /// <summary>
        /// Each member gets its own permissions container. Association members use the association
        /// path, and other members are used only when they carry member permissions.
        /// </summary>
        protected override string AddLocalMemberCriteria(ObjectPermissionsContainer permissionsContainer, string memberCriteria, IMemberInfo memberInfo) {
            Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
            string permissionsCriteria = memberCriteria;
            MemberPermissionsContainer memberPermissionsContainer = new MemberPermissionsContainer(permissionsContainer, memberInfo.Name);
            string localCriteria = defaultCriteria;
            if(memberInfo.IsAssociation) {
                localCriteria = GetAssociationMemberCriteriaForObject(memberPermissionsContainer, memberInfo);
            }
            else if(SelectCriteriaProcessor.AnyMemberPermissions(memberPermissionsContainer)) {
                localCriteria = GetMemberCriteriaFromMemberPermissions(memberPermissionsContainer);
            }
            // The strings are compared directly, so an identical local criteria is not ORed with
            // itself; for example "A" and "A" stay "A".
            if(memberCriteria != localCriteria) {
                permissionsCriteria = SelectCriteriaProcessor.Or(memberCriteria, localCriteria);
            }
            return permissionsCriteria;
        }
        /// <summary>
        /// Returns null when the type is not registered or has no member with the container's name.
        /// Otherwise it returns the member criteria, adjusted for default members, with the
        /// aggregated fallback used when nothing else applies.
        /// </summary>
        protected override string GetMemberCriteriaCore(MemberPermissionsContainer permissionsContainer) {
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(permissionsContainer.TargetType);
            IMemberInfo memberInfo = typeInfo != null ? typeInfo.FindMember(permissionsContainer.MemberName) : null;
            if(memberInfo == null) {
                return null;
            }
            string resultCriteria = GetMemberCriteriaCore(permissionsContainer, memberInfo);
            if(!memberInfo.IsAssociation) {
                // Only non-association members can receive the default-member widening.
                resultCriteria = UpdateCriteriaForDefaultMember(permissionsContainer, typeInfo, memberInfo, resultCriteria);
            }
            if(SelectCriteriaProcessor.IsDefaultCriteria(resultCriteria)) {
                resultCriteria = GetAggregatedCriteria(typeInfo, permissionsContainer.AssociatedType, permissionsContainer.Operation, permissionsContainer.Permissions);
            }
            return resultCriteria;
        }
        /// <summary>
        /// Widens read access to a type's default member through the type's associations. It
        /// applies when the criteria is default or the container has no member or type permissions,
        /// and only for Read when the type is not granted by policy.
        /// </summary>
        string UpdateCriteriaForDefaultMember(MemberPermissionsContainer permissionsContainer, ITypeInfo typeInfo, IMemberInfo memberInfo, string resultCriteria) {
            if((IsDefaultCriteria(resultCriteria)) ||
                ((permissionsContainer.IsMemberGrantedResult == SecurityPermissionStateResult.NotContainPermissions) &&
                (permissionsContainer.IsTypeGrantedResult == SecurityPermissionStateResult.NotContainPermissions))) {
                if(PersistentMembersHelper.IsDefaultMember(typeInfo, memberInfo) && (permissionsContainer.Operation == SecurityOperations.Read) && !permissionsContainer.IsTypeGrantedByPolicy) {
                    string associationCriteria = GetAssociationCriteriaForDefaultMember(typeInfo, permissionsContainer.AssociatedType, permissionsContainer.Operation, permissionsContainer.Permissions);
                    // A default or false association result leaves the criteria unchanged.
                    // Otherwise the result is ((allowObject OR association) AND denyObject OR
                    // allowMember) AND denyMember.
                    if(!IsDefaultCriteria(associationCriteria) && associationCriteria != falseCriteria) {
                        resultCriteria = SelectCriteriaProcessor.Or(permissionsContainer.AllowObjectCriteria, associationCriteria);
                        resultCriteria = SelectCriteriaProcessor.And(resultCriteria, permissionsContainer.DenyObjectCriteria);
                        resultCriteria = SelectCriteriaProcessor.Or(resultCriteria, permissionsContainer.AllowMemberCriteria);
                        resultCriteria = SelectCriteriaProcessor.And(resultCriteria, permissionsContainer.DenyMemberCriteria);
                    }
                }
            }
            return resultCriteria;
        }
        /// <summary>
        /// Every persistent association member of the type is considered. The work is logged under
        /// a DefaultMember node that is closed again before returning.
        /// </summary>
        string GetAssociationCriteriaForDefaultMember(ITypeInfo typeInfo, Type associatedType, string operation, IEnumerable<IOperationPermission> permissions) {
            IEnumerable<IMemberInfo> members = PersistentMembersHelper.GetPersistentMembers(typeInfo).Where(p => p.IsAssociation);
            Logger.AddNode("DefaultMember");
            string criteria = GetAssociationCriteriaFromMembers(typeInfo.Type, associatedType, operation, members, permissions);
            Logger.AddAttribute("Criteria", criteria);
            Logger.ToParentLevel();
            return criteria;
        }
        string GetAggregatedCriteria(ITypeInfo typeInfo, Type associatedType, string operation, IEnumerable<IOperationPermission> permissions) {
            // Only associations whose opposite member is aggregated are used.
            IEnumerable<IMemberInfo> aggreagtedMembers = PersistentMembersHelper.GetPersistentMembers(typeInfo).Where(p => p.IsAssociation && p.AssociatedMemberInfo.IsAggregated);
            return GetAssociationCriteriaFromMembers(typeInfo.Type, associatedType, operation, aggreagtedMembers, permissions);
        }
        /// <summary>
        /// ORs the association criteria of each member, each evaluated in a fresh container with
        /// the aggregated-property update enabled. An empty member list gives defaultCriteria.
        /// </summary>
        string GetAssociationCriteriaFromMembers(Type targetType, Type associatedType, string operation, IEnumerable<IMemberInfo> members, IEnumerable<IOperationPermission> permissions) {
            string resultCriteria = defaultCriteria;
            foreach(IMemberInfo memberInfo in members) {
                MemberPermissionsContainer memberPermissionsContainer = new MemberPermissionsContainer(targetType, associatedType, operation,
                    memberInfo.Name, permissions);
                string memberCriteria = GetAssociationMemberCriteria(memberPermissionsContainer, memberInfo, true, null);
                resultCriteria = SelectCriteriaProcessor.Or(resultCriteria, memberCriteria);
            }
            return resultCriteria;
        }
    }
}
