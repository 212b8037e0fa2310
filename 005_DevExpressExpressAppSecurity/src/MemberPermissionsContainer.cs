/*
 * Answers whether one member of a type may be accessed for an operation, on top of the
 * object-level permission container it derives from. The member verdict and the allow and deny
 * member criteria are computed on first access and cached in nullable fields. Every member
 * permission list is narrowed to entries whose MemberName equals this container's member. The
 * second constructor builds a member view of an existing object container and copies over whatever
 * caches that container has already filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.MiddleTier;
namespace DevExpress.ExpressApp.Security {
	public class MemberPermissionsContainer : ObjectPermissionsContainer {
		/// <summary>
		/// Null until IsMemberGranted is first read, which then stores the computed verdict.
		/// </summary>
		private bool? isMemberGranted;
		private SecurityPermissionStateResult? isMemberGrantedResult;
		/// <summary>
		/// Null means not yet computed; the criteria getters test for null before building the
		/// string.
		/// </summary>
		private string allowMemberCriteria;
		private string denyMemberCriteria;
		public string MemberName { get; private set; }
		public bool IsMemberGranted {
			get {
				if(!isMemberGranted.HasValue) {
					isMemberGranted = GetIsMemberGranted();
				}
				return isMemberGranted.Value;
			}
		}
		public SecurityPermissionStateResult IsMemberGrantedResult {
			get {
				if(!isMemberGrantedResult.HasValue) {
					// Only the first member permission for this member decides the state; with
					// none, the result is NotContainPermissions.
					isMemberGrantedResult = IsGrantedResultByMemberPermissions(MemberPermissions.FirstOrDefault());
				}
				return isMemberGrantedResult.Value;
			}
		}
		/// <summary>
		/// Built from the member criteria permissions, which are already filtered to MemberName.
		/// </summary>
		public string AllowMemberCriteria {
			get {
				if(allowMemberCriteria == null) {
					allowMemberCriteria = GetAllowCriteria(MemberCriteriaPermissions);
				}
				return allowMemberCriteria;
			}
		}
		public string DenyMemberCriteria {
			get {
				if(denyMemberCriteria == null) {
					denyMemberCriteria = GetDenyCriteria(MemberCriteriaPermissions);
				}
				return denyMemberCriteria;
			}
		}
		public MemberPermissionsContainer(Type targetType, Type associatedType, string operation, string memberName, IEnumerable<IOperationPermission> permissions)
			: base(targetType, associatedType, GetMemberOperation(operation), permissions) {
			MemberName = memberName;
		}
		public MemberPermissionsContainer(ObjectPermissionsContainer permissionsContainer, string memberName)
			: this(permissionsContainer.TargetType, permissionsContainer.AssociatedType, permissionsContainer.Operation, memberName, permissionsContainer.Permissions) {
			// Each block copies a cache only when the source flags it as initialized, so this
			// container does not redo work the object container already did.
			if(permissionsContainer.IsTypeGrantedByPolicyInitialized) {
				isTypeGrantedByPolicy = permissionsContainer.IsTypeGrantedByPolicy;
			}
			if(permissionsContainer.IsTypePermissionInitialized) {
				typePermission = permissionsContainer.TypePermission;
				IsTypePermissionInitialized = true;
			}
			if(permissionsContainer.ObjectPermissionsInitialized) {
				objectPermissions = permissionsContainer.ObjectPermissions;
			}
			if(permissionsContainer.MemberPermissionsInitialized) {
				// The source lists cover every member of the type, so they are filtered to this
				// member before reuse.
				memberPermissions = permissionsContainer.MemberPermissions.Where(p => p.MemberName == MemberName);
			}
			if(permissionsContainer.MemberCriteriaPermissionsInitialized) {
				memberCriteriaPermissions = permissionsContainer.MemberCriteriaPermissions.Where(p => p.MemberName == MemberName);
			}
			if(permissionsContainer.AllowObjectCriteriaInitialized) {
				allowObjectCriteria = permissionsContainer.AllowObjectCriteria;
			}
			if(permissionsContainer.DenyObjectCriteriaInitialized) {
				denyObjectCriteria = permissionsContainer.DenyObjectCriteria;
			}
		}
		private static string GetMemberOperation(string operation) {
			string result = operation;
			// Example: "Create" becomes "Write", "Delete" becomes "Write", and "Read" or any other
			// value passes through unchanged.
			if(operation == "Create" || operation == "Delete") {
				result = "Write";
			}
			return result;
		}
		private bool GetIsMemberGranted() {
			// An explicit member Allow or Deny wins. Any other state, such as
			// NotContainPermissions, falls back to the type-level IsTypeGranted.
			switch(IsMemberGrantedResult) {
				case SecurityPermissionStateResult.Allow:
					return true;
				case SecurityPermissionStateResult.Deny:
					return false;
				default:
					return IsTypeGranted;
			}
		}
		private SecurityPermissionStateResult IsGrantedResultByMemberPermissions(MemberOperationStatePermission memberPermission) {
			if(memberPermission != null) {
				return ConvertBoolToPermissionStateResult(memberPermission.IsGranted);
			}
			return SecurityPermissionStateResult.NotContainPermissions;
		}
		protected override IEnumerable<MemberOperationStatePermission> GetMemberPermissions() {
			// The override keeps lazily built member permissions limited to this member, just as
			// the copy constructor filters copied ones.
			return base.GetMemberPermissions().Where(p => p.MemberName == MemberName);
		}
		protected override IEnumerable<MemberCriteriaOperationStatePermission> GetMemberCriteriaPermissions() {
			return base.GetMemberCriteriaPermissions().Where(p => p.MemberName == MemberName);
		}
	}
}
