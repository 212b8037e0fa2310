/*
 * Builds criteria strings that say which objects of a type, or which values of a member, a set of
 * operation permissions lets through. GetObjectCriteria and GetMemberCriteria wrap their inputs in
 * permission containers and run the virtual Core methods. When the result stays at the "default"
 * sentinel, they fall back to the type-level policy. Static helpers pick a rule by whether the
 * grant came from the member, the type or the policy, and combine allow and deny criteria with
 * CriteriaHelper. Association members also pull in the opposite side's criteria, re-rooted through
 * the member. A logger can be supplied per call and is reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security {
	public class SelectCriteriaProcessor {
		/// <summary>
		/// Decides how collection association criteria are rewritten in UpdateAssociationCriteria:
		/// only ExtendedAuto keeps them, as a condition on the collection's elements.
		/// </summary>
		private AssociationPermissionsMode associationPermissionsMode;
		private SecurityUpdateCriteriaFilterVisitor securityUpdateCriteriaFilterVisitor;
		/// <summary>
		/// Sentinel for no criteria decided yet. The helpers test for it before combining, and the
		/// public entry points replace it with the policy answer.
		/// </summary>
		protected const string defaultCriteria = "default";
		/// <summary>
		/// Matches no object and is returned when access is denied outright. Null, by contrast,
		/// means granted without restriction (see GetCriteriaFromBool).
		/// </summary>
		protected const string falseCriteria = "1 = 0";
		protected const string trueCriteria = "1 = 1";
		/// <summary>
		/// Set by SaveCriteriaToLogger and passed to the association log entry in
		/// GetAssociationMemberCriteria. Both fields are cleared right after, so values for one
		/// member do not appear in the next entry.
		/// </summary>
		protected string loggerCriteria;
		protected string loggerAssociationCriteria;
		private ISecurityLogger logger;
		/// <summary>
		/// Used by UpdateAssociationCriteria for non-collection members. It is hidden from property
		/// grids and can be replaced after construction.
		/// </summary>
		[Browsable(false)]
		public SecurityUpdateCriteriaFilterVisitor SecurityUpdateCriteriaFilterVisitor {
			get {
				return securityUpdateCriteriaFilterVisitor;
			}
			set {
				securityUpdateCriteriaFilterVisitor = value;
			}
		}
		public SelectCriteriaProcessor() : this(AssociationPermissionsMode.Auto) { }
		public SelectCriteriaProcessor(AssociationPermissionsMode associationPermissionsMode) {
			this.associationPermissionsMode = associationPermissionsMode;
			this.SecurityUpdateCriteriaFilterVisitor = new SecurityUpdateCriteriaFilterVisitor();
		}
		protected static string Or(string first, string second) {
			return CriteriaHelper.Or(first, second);
		}
		protected static string And(string first, string second) {
			return CriteriaHelper.And(first, second);
		}
		protected static bool IsDefaultCriteria(string criteria) {
			return CriteriaHelper.IsDefaultCriteria(criteria);
		}
		/// <summary>
		/// True when the container holds plain member permissions or member criteria permissions;
		/// AddLocalMemberCriteria skips members that have neither.
		/// </summary>
		protected static bool AnyMemberPermissions(ObjectPermissionsContainer permissionsContainer) {
			return permissionsContainer.MemberPermissions.Any() || permissionsContainer.MemberCriteriaPermissions.Any();
		}
		/// <summary>
		/// Chooses the rule by whether the type itself is granted, then records the outcome in the
		/// current logger.
		/// </summary>
		protected string GetMemberCriteriaFromMemberPermissions(MemberPermissionsContainer permissionsContainer) {
			string result = defaultCriteria;
			if(permissionsContainer.IsTypeGranted) {
				result = GetMemberCriteriaAllowByType(permissionsContainer);
			}
			else {
				result = GetMemberCriteriaDenyByType(permissionsContainer);
			}
			Logger.WriteMemberCriteria(permissionsContainer, result);
			return result;
		}
		/// <summary>
		/// Falls back to a shared empty logger when unset, so reads never give null; assigning null
		/// restores that fallback on the next read.
		/// </summary>
		protected ISecurityLogger Logger {
			get {
				if(logger == null) {
					logger = EmptySecurityLogger.Instance;
				}
				return logger;
			}
			set {
				logger = value;
			}
		}
		protected void SaveCriteriaToLogger(string criteria, string associationCriteria) {
			loggerCriteria = criteria;
			loggerAssociationCriteria = associationCriteria;
		}
		protected void ClearLogger() {
			loggerCriteria = null;
			loggerAssociationCriteria = null;
		}
		/// <summary>
		/// Used when the type is not granted. An explicit member allow yields only the member deny
		/// criteria, or null. Otherwise, existing member allow criteria are ANDed with the member
		/// deny criteria. With neither, the result stays default.
		/// </summary>
		private static string GetMemberCriteriaDenyByType(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			string result = defaultCriteria;
			if(permissionsContainer.IsMemberGrantedResult == SecurityPermissionStateResult.Allow) {
				result = GetCriteriaAllowByMember(permissionsContainer);
			}
			else if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
				result = And(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
			}
			return result;
		}
		/// <summary>
		/// Used when the type is granted, and restricts only when deny-object criteria exist. Then
		/// an explicit member allow gives the member deny criteria. Otherwise the result is the
		/// member allow criteria, ANDed with the member deny criteria when the allow criteria are
		/// not default.
		/// </summary>
		private static string GetMemberCriteriaAllowByType(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			string result = defaultCriteria;
			if(!IsDefaultCriteria(permissionsContainer.DenyObjectCriteria)) {
				if(permissionsContainer.IsMemberGrantedResult == SecurityPermissionStateResult.Allow) {
					result = GetCriteriaAllowByMember(permissionsContainer);
				}
				else {
					result = permissionsContainer.AllowMemberCriteria;
					if(!IsDefaultCriteria(permissionsContainer.AllowMemberCriteria)) {
						result = And(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Rule for a deny-by-default policy. An object passes if it meets the allow-object
		/// criteria (ANDed with the deny-object criteria) or the allow-member criteria. The member
		/// deny criteria are ANDed in only when something was found.
		/// </summary>
		protected static string GetCriteriaDenyByPolicy(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			string denyObjectAndObjectCriteria = defaultCriteria;
			if(!IsDefaultCriteria(permissionsContainer.AllowObjectCriteria)) {
				denyObjectAndObjectCriteria = And(permissionsContainer.AllowObjectCriteria, permissionsContainer.DenyObjectCriteria);
			}
			string result = Or(denyObjectAndObjectCriteria, permissionsContainer.AllowMemberCriteria);
			if(!IsDefaultCriteria(result)) {
				result = And(result, permissionsContainer.DenyMemberCriteria);
			}
			return result;
		}
		/// <summary>
		/// Rule for an allow-by-default policy: the deny-object criteria ORed with the allow-member
		/// criteria, then ANDed with the member deny criteria. Without deny-object criteria the
		/// first part stays default.
		/// </summary>
		protected static string GetCriteriaAllowByPolicy(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			string denyObjectOrAllowMemberCriteria = defaultCriteria;
			if(!IsDefaultCriteria(permissionsContainer.DenyObjectCriteria)) {
				denyObjectOrAllowMemberCriteria = Or(permissionsContainer.DenyObjectCriteria, permissionsContainer.AllowMemberCriteria);
			}
			return And(denyObjectOrAllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
		}
		/// <summary>
		/// Same as the deny-policy rule, but an undecided result becomes "1 = 0", since a denied
		/// type with no matching criteria must exclude everything.
		/// </summary>
		protected static string GetCriteriaDenyByType(MemberPermissionsContainer permissionsContainer) {
			string result = GetCriteriaDenyByPolicy(permissionsContainer);
			if(!IsDefaultCriteria(result)) {
				return result;
			}
			else {
				return falseCriteria;
			}
		}
		/// <summary>
		/// Same as the allow-policy rule, but an undecided result becomes null, meaning granted
		/// without restriction.
		/// </summary>
		protected static string GetCriteriaAllowByType(MemberPermissionsContainer permissionsContainer) {
			string result = GetCriteriaAllowByPolicy(permissionsContainer);
			if(!IsDefaultCriteria(result)) {
				return result;
			}
			else {
				return null;
			}
		}
		protected static string GetCriteriaDenyByMember(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			return GetCriteriaDenyByMember(permissionsContainer.AllowMemberCriteria, permissionsContainer.DenyMemberCriteria);
		}
		/// <summary>
		/// Only objects meeting the allow criteria, ANDed with the deny criteria, pass; without
		/// allow criteria nothing passes. For example, allow "[Owner] = 1" yields that ANDed with
		/// the deny criteria, while a default allow yields "1 = 0".
		/// </summary>
		protected static string GetCriteriaDenyByMember(string allowCriteria, string denyCriteria) {
			if(!IsDefaultCriteria(allowCriteria)) {
				return And(allowCriteria, denyCriteria);
			}
			else {
				return falseCriteria;
			}
		}
		protected static string GetCriteriaAllowByMember(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			return GetCriteriaAllowByMember(permissionsContainer.DenyMemberCriteria);
		}
		/// <summary>
		/// When access is allowed, only deny criteria can still restrict. A default deny becomes
		/// null, meaning unrestricted.
		/// </summary>
		protected static string GetCriteriaAllowByMember(string denyCriteria) {
			if(!IsDefaultCriteria(denyCriteria)) {
				return denyCriteria;
			}
			else {
				return null;
			}
		}
		/// <summary>
		/// Maps the type-level result for the container's operation to object criteria. Allow keeps
		/// only the deny-object criteria. Deny keeps only objects meeting the allow-object
		/// criteria. NotContainPermissions defers to the policy, and any other enum value throws.
		/// </summary>
		protected static string GetObjectCriteriaByTypeAndObjectPermissions(ObjectPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			switch(permissionsContainer.IsTypeGrantedResult) {
				case SecurityPermissionStateResult.Allow:
					return GetCriteriaAllowByMember(permissionsContainer.DenyObjectCriteria);
				case SecurityPermissionStateResult.Deny:
					return GetCriteriaDenyByMember(permissionsContainer.AllowObjectCriteria, permissionsContainer.DenyObjectCriteria);
				case SecurityPermissionStateResult.NotContainPermissions:
					return GetObjectCriteriaWhenIsTypeGrantedResultNotContainPermissions(permissionsContainer);
				default:
					throw new Exception();
			}
		}
		/// <summary>
		/// With no type permission at all, an allow policy returns the deny-object criteria as they
		/// are, even when default. Otherwise, existing allow-object criteria are ANDed with the
		/// deny-object criteria; if there are none, the result stays default.
		/// </summary>
		protected static string GetObjectCriteriaWhenIsTypeGrantedResultNotContainPermissions(ObjectPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			if(permissionsContainer.IsTypeGrantedByPolicy) {
				return permissionsContainer.DenyObjectCriteria;
			}
			else if(!IsDefaultCriteria(permissionsContainer.AllowObjectCriteria)) {
				return And(permissionsContainer.AllowObjectCriteria, permissionsContainer.DenyObjectCriteria);
			}
			else {
				return defaultCriteria;
			}
		}
		/// <summary>
		/// Dispatches on the value from GetTypeOfMemberGranted. Only the Nothing case looks at the
		/// policy, choosing the allow-policy or deny-policy rule.
		/// </summary>
		protected static string GetMemberCriteriaByTypeOfMemberGranted(MemberPermissionsContainer permissionsContainer, TypeOfMemberGranted typeOfMemberGranted) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			string result = defaultCriteria;
			switch(typeOfMemberGranted) {
				case TypeOfMemberGranted.Nothing:
					if(permissionsContainer.IsTypeGrantedByPolicy) {
						result = GetCriteriaAllowByPolicy(permissionsContainer);
					}
					else {
						result = GetCriteriaDenyByPolicy(permissionsContainer);
					}
					break;
				case TypeOfMemberGranted.AllowByType:
					result = GetCriteriaAllowByType(permissionsContainer);
					break;
				case TypeOfMemberGranted.AllowByMember:
					result = GetCriteriaAllowByMember(permissionsContainer);
					break;
				case TypeOfMemberGranted.DenyByType:
					result = GetCriteriaDenyByType(permissionsContainer);
					break;
				case TypeOfMemberGranted.DenyByMember:
					result = GetCriteriaDenyByMember(permissionsContainer);
					break;
				default:
					throw new Exception();
			}
			return result;
		}
		/// <summary>
		/// Turns the policy answer into criteria: false gives "1 = 0", true gives null.
		/// </summary>
		protected static string GetCriteriaFromBool(bool isGranted) {
			if(!isGranted) {
				return falseCriteria;
			}
			else {
				return null;
			}
		}
		/// <summary>
		/// Member-level results win over type-level ones. The checks run in this order: member
		/// Allow, member Deny, type Allow, type Deny; Nothing is returned when none applies. For
		/// example, a type Deny with a member Allow gives AllowByMember.
		/// </summary>
		protected static TypeOfMemberGranted GetTypeOfMemberGranted(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionsContainer");
			TypeOfMemberGranted typeOfMemberGranted = TypeOfMemberGranted.Nothing;
			if(permissionsContainer.IsMemberGrantedResult == SecurityPermissionStateResult.Allow) {
				typeOfMemberGranted = TypeOfMemberGranted.AllowByMember;
			}
			else if(permissionsContainer.IsMemberGrantedResult == SecurityPermissionStateResult.Deny) {
				typeOfMemberGranted = TypeOfMemberGranted.DenyByMember;
			}
			else if(permissionsContainer.IsTypeGrantedResult == SecurityPermissionStateResult.Allow) {
				typeOfMemberGranted = TypeOfMemberGranted.AllowByType;
			}
			else if(permissionsContainer.IsTypeGrantedResult == SecurityPermissionStateResult.Deny) {
				typeOfMemberGranted = TypeOfMemberGranted.DenyByType;
			}
			return typeOfMemberGranted;
		}
		/// <summary>
		/// For Create on a granted type, the Write object criteria are ANDed in, so a created
		/// object must also be writable. Then, unless the object criteria are already "1 = 0", each
		/// persistent association member with a counterpart can add its Write criteria. Members
		/// with an aggregated counterpart always add them. Other members add them only for Delete,
		/// and only when object criteria exist or the policy allows.
		/// </summary>
		protected virtual string GetObjectCriteriaForDeleteOrCreate(ObjectPermissionsContainer permissionsContainer) {
			string objectCriteria = GetObjectCriteriaByTypeAndObjectPermissions(permissionsContainer);
			if(permissionsContainer.Operation == "Create" && permissionsContainer.IsTypeGranted) {
				var updateObjectPermissions = new ObjectPermissionsContainer(permissionsContainer.TargetType, permissionsContainer.AssociatedType, "Write", permissionsContainer.Permissions);
				objectCriteria = And(objectCriteria, GetObjectCriteriaByTypeAndObjectPermissions(updateObjectPermissions));
			}
			var typeInfo = XafTypesInfo.Instance.FindTypeInfo(permissionsContainer.TargetType);
			string memberCriteria = defaultCriteria;
			foreach(var memberInfo in PersistentMembersHelper.GetPersistentMembers(typeInfo).Where(p => p.IsAssociation)) {
				if(memberInfo.AssociatedMemberInfo != null) {
					var memberPermissions = new MemberPermissionsContainer(permissionsContainer.TargetType, permissionsContainer.AssociatedType, "Write", memberInfo.Name, permissionsContainer.Permissions);
					// Once the object criteria are "1 = 0", ANDing member criteria cannot widen
					// them, so the loop adds nothing.
					if(objectCriteria != falseCriteria) {
						string localMemberCriteria = defaultCriteria;
						if(memberInfo.AssociatedMemberInfo.IsAggregated) {
							localMemberCriteria = GetAssociationMemberCriteria(memberPermissions, memberInfo, true);
						}
						else if(permissionsContainer.Operation == "Delete") {
							if(!IsDefaultCriteria(objectCriteria) || permissionsContainer.IsTypeGrantedByPolicy) {
								localMemberCriteria = GetAssociationMemberCriteria(memberPermissions, memberInfo, false, "Delete");
							}
						}
						memberCriteria = And(memberCriteria, localMemberCriteria);
					}
				}
			}
			return And(objectCriteria, memberCriteria);
		}
		/// <summary>
		/// Installs the given logger only for this call and resets it afterwards, so later calls
		/// fall back to the empty logger.
		/// </summary>
		public string GetObjectCriteria(Type type, Type associatedType, string operation, IEnumerable<IOperationPermission> permissions, ISecurityLogger logger) {
			this.logger = logger;
			string result = GetObjectCriteria(type, associatedType, operation, permissions);
			Logger = null;
			return result;
		}
		public string GetObjectCriteria(Type type, Type associatedType, string operation, IEnumerable<IOperationPermission> permissions) {
			// This AddNode must be matched by the ToParentLevel below. Nested calls, such as
			// reference criteria from GetReferenceCriteria, open their own nodes inside this one.
			Logger.AddNode("ResultObjectCriteria");
			var permissionsContainer = new ObjectPermissionsContainer(type, associatedType, operation, permissions);
			string result = GetObjectCriteriaCore(permissionsContainer);
			// Undecided criteria become the policy answer: null when the policy grants the type,
			// "1 = 0" otherwise.
			if(IsDefaultCriteria(result)) {
				result = GetCriteriaFromBool(permissionsContainer.IsTypeGrantedByPolicy);
			}
			Logger.AddAttribute("Criteria", SecurityLogExtension.UpdateTrueOrFalseCriteria(result));
			Logger.ToParentLevel();
			return result;
		}
		/// <summary>
		/// Delete and Create take the association-aware path. Other operations start from the type
		/// and object criteria. That result is final when it is undecided under an allow policy, or
		/// when the operation is Navigate. Otherwise it is ORed with criteria collected from each
		/// persistent member, so an object can also qualify through a member it may access.
		/// </summary>
		protected virtual string GetObjectCriteriaCore(ObjectPermissionsContainer permissionsContainer) {
			string result;
			if(permissionsContainer.Operation == "Delete" || permissionsContainer.Operation == "Create") {
				result = GetObjectCriteriaForDeleteOrCreate(permissionsContainer);
			}
			else {
				string typeCriteria = GetObjectCriteriaByTypeAndObjectPermissions(permissionsContainer);
				Logger.WriteObjectCriteria(permissionsContainer, typeCriteria);
				if((IsDefaultCriteria(typeCriteria) && permissionsContainer.IsTypeGrantedByPolicy) || permissionsContainer.Operation == "Navigate") {
					result = typeCriteria;
				}
				else {
					string memberCriteria = defaultCriteria;
					var typeInfo = XafTypesInfo.Instance.FindTypeInfo(permissionsContainer.TargetType);
					foreach(var memberInfo in PersistentMembersHelper.GetPersistentMembers(typeInfo)) {
						memberCriteria = AddLocalMemberCriteria(permissionsContainer, memberCriteria, memberInfo);
					}
					result = Or(typeCriteria, memberCriteria);
				}
			}
			return result;
		}
		/// <summary>
		/// The OR is skipped when the local criteria equal the accumulated ones. For example, the
		/// first member yielding "default" against the initial "default" leaves the value
		/// unchanged.
		/// </summary>
		protected virtual string AddLocalMemberCriteria(ObjectPermissionsContainer permissionsContainer, string memberCriteria, IMemberInfo memberInfo) {
			var memberPermissions = new MemberPermissionsContainer(permissionsContainer, memberInfo.Name);
			string localMemberCriteria = defaultCriteria;
			if(AnyMemberPermissions(memberPermissions)) {
				localMemberCriteria = GetMemberCriteriaFromMemberPermissions(memberPermissions);
			}
			if(memberCriteria != localMemberCriteria) {
				memberCriteria = Or(memberCriteria, localMemberCriteria);
			}
			return memberCriteria;
		}
		/// <summary>
		/// For collections this is the element type; otherwise it is the member's own type.
		/// </summary>
		protected static Type GetAssociatedType(IMemberInfo memberInfo) {
			Guard.ArgumentNotNull(memberInfo, "memberInfo");
			if(memberInfo.IsList) {
				return memberInfo.ListElementType;
			}
			return memberInfo.MemberType;
		}
		/// <summary>
		/// Re-roots criteria written for the associated type onto this member. Empty, null or
		/// default criteria pass through unchanged, as does "1 = 0" on a collection. Other
		/// collection criteria become null unless the mode is ExtendedAuto. In that mode, member
		/// Tasks with criteria C becomes "Tasks[C]"; for Delete, C is wrapped in CriteriaHelper.Not
		/// both inside and outside the brackets.
		/// </summary>
		protected string UpdateAssociationCriteria(IMemberInfo memberInfo, string associationMemberCriteria, string operation = null) {
			Guard.ArgumentNotNull(memberInfo, "memberInfo");
			string result = associationMemberCriteria;
			if(!IsDefaultCriteria(associationMemberCriteria) && !string.IsNullOrEmpty(associationMemberCriteria)) {
				if(memberInfo.IsList) {
					if(associationMemberCriteria != falseCriteria) {
						result = null;
						if(associationPermissionsMode == AssociationPermissionsMode.ExtendedAuto) {
							if(operation == "Delete") {
								associationMemberCriteria = CriteriaHelper.Not(associationMemberCriteria);
								result = CriteriaHelper.Not(string.Format("{0}[{1}]", memberInfo.Name, associationMemberCriteria));
							}
							else {
								result = string.Format("{0}[{1}]", memberInfo.Name, associationMemberCriteria);
							}
						}
					}
				}
				else {
					result = SecurityUpdateCriteriaFilterVisitor.Update(associationMemberCriteria, memberInfo.Name);
				}
			}
			return result;
		}
		/// <summary>
		/// For Delete, lets objects through when the association is empty. A collection gets an OR
		/// with "Name.Count = 0", and a reference gets an OR with a null check. This applies when
		/// the criteria are not default or the type is not granted; otherwise they are returned
		/// unchanged.
		/// </summary>
		protected string UpdateCriteriaForDelete(IMemberInfo memberInfo, string memberCriteria, MemberPermissionsContainer permissionsContainer) {
			string result = memberCriteria;
			if(memberCriteria != defaultCriteria || !permissionsContainer.IsTypeGranted) {
				if(memberInfo.IsList) {
					result = Or(memberCriteria, string.Format("{0}.Count = 0", memberInfo.Name));
				}
				else {
					result = Or(CriteriaHelper.IsNull(memberInfo.Name), memberCriteria);
				}
			}
			return result;
		}
		/// <summary>
		/// Builds the container for the opposite side of an association. Its target is the member's
		/// element or reference type, narrowed to the request's associated type when that derives
		/// from it. Its associated type is this side's target type, and its member is the
		/// counterpart. Returns null for non-association members and for members without a
		/// counterpart.
		/// </summary>
		protected static MemberPermissionsContainer GetAssociationPermissionsContainer(IMemberInfo memberInfo, ObjectPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(memberInfo, "memberInfo");
			IMemberInfo associatedMemberInfo = memberInfo.AssociatedMemberInfo;
			if(memberInfo.IsAssociation && associatedMemberInfo != null) {
				Type associatedType = GetAssociatedType(memberInfo);
				if(permissionsContainer.AssociatedType != null && associatedType.IsAssignableFrom(permissionsContainer.AssociatedType)) {
					associatedType = permissionsContainer.AssociatedType;
				}
				return new MemberPermissionsContainer(associatedType, permissionsContainer.TargetType, permissionsContainer.Operation, associatedMemberInfo.Name, permissionsContainer.Permissions);
			}
			return null;
		}
		/// <summary>
		/// Like GetMemberCriteriaByTypeOfMemberGranted, except that the Nothing case always uses
		/// the allow-policy rule, whatever the policy.
		/// </summary>
		protected static string GetDenyCriteria(MemberPermissionsContainer permissionsContainer) {
			TypeOfMemberGranted typeOfMemberGranted = GetTypeOfMemberGranted(permissionsContainer);
			string denyCriteria = defaultCriteria;
			switch(typeOfMemberGranted) {
				case TypeOfMemberGranted.Nothing:
					denyCriteria = GetCriteriaAllowByPolicy(permissionsContainer);
					break;
				case TypeOfMemberGranted.AllowByType:
					denyCriteria = GetCriteriaAllowByType(permissionsContainer);
					break;
				case TypeOfMemberGranted.AllowByMember:
					denyCriteria = GetCriteriaAllowByMember(permissionsContainer);
					break;
				case TypeOfMemberGranted.DenyByType:
					denyCriteria = GetCriteriaDenyByType(permissionsContainer);
					break;
				case TypeOfMemberGranted.DenyByMember:
					denyCriteria = GetCriteriaDenyByMember(permissionsContainer);
					break;
				default:
					throw new Exception();
			}
			return denyCriteria;
		}
		protected string GetAssociationMemberCriteria(MemberPermissionsContainer permissionsContainer, IMemberInfo memberInfo, bool needToUpdateAggregatedProperty = false, string operation = null) {
			var associationContainer = GetAssociationPermissionsContainer(memberInfo, permissionsContainer);
			return GetAssociationMemberCriteria(permissionsContainer, associationContainer, memberInfo, needToUpdateAggregatedProperty, operation);
		}
		/// <summary>
		/// ANDs this side's member criteria with the opposite side's criteria, re-rooted through
		/// the member. When requested, it first lets null references pass for aggregated
		/// counterparts. For Delete it also lets empty associations pass. The log entry is written
		/// before the saved logger criteria are cleared.
		/// </summary>
		protected virtual string GetAssociationMemberCriteria(MemberPermissionsContainer permissionsContainer, MemberPermissionsContainer associationContainer, IMemberInfo memberInfo, bool needToUpdateAggregatedProperty = false, string operation = null) {
			TypeOfMemberGranted typeOfMemberGranted = GetTypeOfMemberGranted(permissionsContainer);
			string memberCriteria = GetMemberCriteriaByTypeOfMemberGranted(permissionsContainer, typeOfMemberGranted);
			string denyCriteria = GetDenyCriteria(associationContainer);
			denyCriteria = UpdateAssociationCriteria(memberInfo, denyCriteria, operation);
			if(needToUpdateAggregatedProperty) {
				denyCriteria = UpdateAggregatedCriteria(memberInfo, denyCriteria);
			}
			string resultCriteria = And(memberCriteria, denyCriteria);
			if(operation == "Delete") {
				resultCriteria = UpdateCriteriaForDelete(memberInfo, resultCriteria, permissionsContainer);
			}
			Logger.WriteAssociationMemberCriteriaLog(permissionsContainer, associationContainer, loggerCriteria, loggerAssociationCriteria, resultCriteria);
			ClearLogger();
			return resultCriteria;
		}
		/// <summary>
		/// When the counterpart member is aggregated, ORs in a null check on this member. Empty,
		/// null and default criteria are left unchanged.
		/// </summary>
		protected static string UpdateAggregatedCriteria(IMemberInfo memberInfo, string associationMemberCriteria) {
			if(!string.IsNullOrEmpty(associationMemberCriteria) && associationMemberCriteria != defaultCriteria && memberInfo.IsAssociation && memberInfo.AssociatedMemberInfo != null && memberInfo.AssociatedMemberInfo.IsAggregated) {
				associationMemberCriteria = Or(CriteriaHelper.IsNull(memberInfo.Name), associationMemberCriteria);
			}
			return associationMemberCriteria;
		}
		/// <summary>
		/// Opens a log node and computes the criteria. Member attributes are added only when the
		/// member is found. Both paths close the node and reset the logger before returning.
		/// </summary>
		public virtual string GetMemberCriteria(Type type, Type associatedType, string operation, string memberName, IEnumerable<IOperationPermission> permissions, ISecurityLogger logger) {
			this.logger = logger;
			Logger.AddNode("ResultMemberCriteria");
			string result = GetMemberCriteria(type, associatedType, operation, memberName, permissions);
			ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
			IMemberInfo memberInfo = typeInfo != null ? typeInfo.FindMember(memberName) : null;
			if(memberInfo == null) {
				Logger.ToParentLevel();
				Logger = null;
				return result;
			}
			Logger.AddAttribute("IsAggregated", memberInfo.IsAggregated.ToString());
			Logger.AddAttribute("IsAssociation", memberInfo.IsAssociation.ToString());
			Logger.AddAttribute("IsDefaultMember", PersistentMembersHelper.IsDefaultMember(typeInfo, memberInfo).ToString());
			Logger.AddAttribute("MemberName", memberName);
			Logger.AddAttribute("Criteria", SecurityLogExtension.UpdateTrueOrFalseCriteria(result));
			Logger.ToParentLevel();
			Logger = null;
			return result;
		}
		public virtual string GetMemberCriteria(Type type, Type associatedType, string operation, string memberName, IEnumerable<IOperationPermission> permissions) {
			var permissionsContainer = new MemberPermissionsContainer(type, associatedType, operation, memberName, permissions);
			return GetMemberCriteria(permissionsContainer);
		}
		/// <summary>
		/// Undecided member criteria fall back to the policy answer, as in GetObjectCriteria.
		/// </summary>
		public virtual string GetMemberCriteria(MemberPermissionsContainer permissionsContainer) {
			Guard.ArgumentNotNull(permissionsContainer, "permissionContainer");
			string result = GetMemberCriteriaCore(permissionsContainer);
			if(IsDefaultCriteria(result)) {
				result = GetCriteriaFromBool(permissionsContainer.IsTypeGrantedByPolicy);
			}
			return result;
		}
		/// <summary>
		/// Returns null when the type or the member cannot be found in the types info.
		/// </summary>
		protected virtual string GetMemberCriteriaCore(MemberPermissionsContainer permissionsContainer) {
			var typeInfo = XafTypesInfo.Instance.FindTypeInfo(permissionsContainer.TargetType);
			IMemberInfo memberInfo = typeInfo != null ? typeInfo.FindMember(permissionsContainer.MemberName) : null;
			if(memberInfo == null) {
				return null;
			}
			return GetMemberCriteriaCore(permissionsContainer, memberInfo);
		}
		/// <summary>
		/// Association members take the two-sided association path. Other members use the
		/// type-of-grant rules. Criteria for the referenced object are ANDed in when those rules
		/// produced criteria or the policy allows.
		/// </summary>
		protected string GetMemberCriteriaCore(MemberPermissionsContainer permissionsContainer, IMemberInfo memberInfo) {
			Guard.ArgumentNotNull(memberInfo, "memberInfo");
			string memberCriteria = defaultCriteria;
			if(memberInfo.IsAssociation) {
				memberCriteria = GetAssociationMemberCriteria(permissionsContainer, memberInfo);
			}
			else {
				var typeOfMemberGranted = GetTypeOfMemberGranted(permissionsContainer);
				memberCriteria = GetMemberCriteriaByTypeOfMemberGranted(permissionsContainer, typeOfMemberGranted);
				Logger.WriteMemberCriteriaWithObjectAndTypePermissions(permissionsContainer, memberCriteria);
				if(!IsDefaultCriteria(memberCriteria) || permissionsContainer.IsTypeGrantedByPolicy) {
					var referenceCriteria = GetReferenceCriteria(permissionsContainer, memberInfo);
					memberCriteria = And(memberCriteria, referenceCriteria);
				}
			}
			return memberCriteria;
		}
		/// <summary>
		/// Only Read of a member whose type is secured adds criteria. The referenced type's object
		/// criteria come from GetObjectCriteria in a nested log node. They are ORed with "[This] is
		/// NULL" so empty references pass, then re-rooted onto the member. False, empty and default
		/// criteria skip the null clause.
		/// </summary>
		private string GetReferenceCriteria(MemberPermissionsContainer permissionsContainer, IMemberInfo memberInfo) {
			string referenceCriteria = defaultCriteria;
			if(SecurityStrategy.IsSecuredType(memberInfo.MemberType) && permissionsContainer.Operation == "Read") {
				Logger.AddNode("ReferenceObject");
				string referenceObjectCriteria = GetObjectCriteria(memberInfo.MemberType, permissionsContainer.TargetType, permissionsContainer.Operation, permissionsContainer.Permissions);
				if(referenceObjectCriteria != falseCriteria && referenceObjectCriteria != "" && referenceObjectCriteria != defaultCriteria) {
					referenceObjectCriteria = CriteriaHelper.Or("[This] is NULL", referenceObjectCriteria);
				}
				referenceCriteria = UpdateAssociationCriteria(memberInfo, referenceObjectCriteria);
				Logger.AddAttribute("PropertyType", memberInfo.MemberType.ToString());
				Logger.AddAttribute("Criteria", referenceCriteria);
				Logger.ToParentLevel();
			}
			return referenceCriteria;
		}
	}
}
