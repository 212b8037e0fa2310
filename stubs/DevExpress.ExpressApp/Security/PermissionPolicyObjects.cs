// Stand-in for the framework's persistent permission-policy classes: users (salted password hash), roles and their type, object, member and navigation permission records.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.Security;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl.PermissionPolicy {
	[DefaultProperty("UserName")]
	public class PermissionPolicyUser : BaseObject, IPermissionPolicyUser, ISecurityUser, IAuthenticationStandardUser {
		const int SaltSize = 16, HashSize = 20, Iterations = 10000;
		string userName;
		bool isActive;
		bool changePasswordOnFirstLogon;
		string storedPassword;
		public PermissionPolicyUser(Session session) : base(session) { }
		public override void AfterConstruction() {
			base.AfterConstruction();
			IsActive = true;
		}
		public string UserName {
			get { return userName; }
			set { SetPropertyValue("UserName", ref userName, value); }
		}
		public bool IsActive {
			get { return isActive; }
			set { SetPropertyValue("IsActive", ref isActive, value); }
		}
		public bool ChangePasswordOnFirstLogon {
			get { return changePasswordOnFirstLogon; }
			set { SetPropertyValue("ChangePasswordOnFirstLogon", ref changePasswordOnFirstLogon, value); }
		}
		// "salt:hash", both Base64: a PBKDF2 hash of the password with a random salt.
		[Browsable(false), Size(SizeAttribute.Unlimited), SecurityBrowsable]
		public string StoredPassword {
			get { return storedPassword; }
			set { SetPropertyValue("StoredPassword", ref storedPassword, value); }
		}
		[Association("PermissionPolicyUsers-PermissionPolicyRoles")]
		public XPCollection<PermissionPolicyRole> Roles {
			get { return GetCollection<PermissionPolicyRole>("Roles"); }
		}
		IEnumerable<IPermissionPolicyRole> IPermissionPolicyUser.Roles {
			get { return Roles.Cast<IPermissionPolicyRole>(); }
		}
		/// <summary>
		/// This stub always hashes with its own PBKDF2 scheme, while the framework's user class
		/// hashes through its replaceable password cryptographer, so a hash written by one need not
		/// verify with the other.
		/// </summary>
		public void SetPassword(string password) {
			byte[] salt = new byte[SaltSize];
			using(var random = RandomNumberGenerator.Create()) {
				random.GetBytes(salt);
			}
			StoredPassword = Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Hash(password, salt));
		}
		// No stored password matches only an empty one.
		public bool ComparePassword(string password) {
			if(string.IsNullOrEmpty(storedPassword)) return string.IsNullOrEmpty(password);
			string[] parts = storedPassword.Split(':');
			if(parts.Length != 2) return false;
			byte[] expected = Convert.FromBase64String(parts[1]);
			byte[] actual = Hash(password, Convert.FromBase64String(parts[0]));
			int difference = expected.Length ^ actual.Length;
			for(int i = 0; i < Math.Min(expected.Length, actual.Length); i++) difference |= expected[i] ^ actual[i];
			return difference == 0;
		}
		static byte[] Hash(string password, byte[] salt) {
			using(var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations)) {
				return pbkdf2.GetBytes(HashSize);
			}
		}
	}

	[DefaultProperty("Name")]
	public class PermissionPolicyRole : BaseObject, IPermissionPolicyRole, INavigationPermissions, ISecurityRole {
		string name;
		bool isAdministrative;
		bool canEditModel;
		SecurityPermissionPolicy permissionPolicy;
		public PermissionPolicyRole(Session session) : base(session) { }
		public string Name {
			get { return name; }
			set { SetPropertyValue("Name", ref name, value); }
		}
		public bool IsAdministrative {
			get { return isAdministrative; }
			set { SetPropertyValue("IsAdministrative", ref isAdministrative, value); }
		}
		public bool CanEditModel {
			get { return canEditModel; }
			set { SetPropertyValue("CanEditModel", ref canEditModel, value); }
		}
		public SecurityPermissionPolicy PermissionPolicy {
			get { return permissionPolicy; }
			set { SetPropertyValue("PermissionPolicy", ref permissionPolicy, value); }
		}
		[Association("PermissionPolicyUsers-PermissionPolicyRoles")]
		public XPCollection<PermissionPolicyUser> Users {
			get { return GetCollection<PermissionPolicyUser>("Users"); }
		}
		[Association("PermissionPolicyRole-TypePermissions"), Aggregated]
		public XPCollection<PermissionPolicyTypePermissionObject> TypePermissions {
			get { return GetCollection<PermissionPolicyTypePermissionObject>("TypePermissions"); }
		}
		[Association("PermissionPolicyRole-NavigationPermissions"), Aggregated]
		public XPCollection<PermissionPolicyNavigationPermissionObject> NavigationPermissions {
			get { return GetCollection<PermissionPolicyNavigationPermissionObject>("NavigationPermissions"); }
		}
		IEnumerable<IPermissionPolicyTypePermissionObject> IPermissionPolicyRole.TypePermissions {
			get { return TypePermissions.Cast<IPermissionPolicyTypePermissionObject>(); }
		}
		IEnumerable<IPermissionPolicyNavigationPermissionObject> INavigationPermissions.NavigationPermissions {
			get { return NavigationPermissions.Cast<IPermissionPolicyNavigationPermissionObject>(); }
		}
		public IPermissionPolicyTypePermissionObject CreateTypePermissionObject(Type targetType) {
			var result = new PermissionPolicyTypePermissionObject(Session) { TargetType = targetType };
			TypePermissions.Add(result);
			return result;
		}
		public IPermissionPolicyNavigationPermissionObject CreateNavigationPermissionObject(string itemPath) {
			var result = new PermissionPolicyNavigationPermissionObject(Session) { ItemPath = itemPath };
			NavigationPermissions.Add(result);
			return result;
		}
	}

	public class PermissionPolicyTypePermissionObject : BaseObject, IPermissionPolicyTypePermissionObject, IPersistentPermission {
		PermissionPolicyRole role;
		string targetTypeFullName;
		SecurityPermissionState? readState, writeState, createState, deleteState, navigateState;
		public PermissionPolicyTypePermissionObject(Session session) : base(session) { }
		[Association("PermissionPolicyRole-TypePermissions")]
		public PermissionPolicyRole Role {
			get { return role; }
			set { SetPropertyValue("Role", ref role, value); }
		}
		IPermissionPolicyRole IPermissionPolicyTypePermissionObject.Role { get { return Role; } }
		// The target type is stored by its full name.
		[Browsable(false)]
		public string TargetTypeFullName {
			get { return targetTypeFullName; }
			set { SetPropertyValue("TargetTypeFullName", ref targetTypeFullName, value); }
		}
		[NonPersistent]
		public Type TargetType {
			get { return ReflectionHelper.FindType(targetTypeFullName); }
			set { TargetTypeFullName = value != null ? value.FullName : null; }
		}
		public SecurityPermissionState? ReadState {
			get { return readState; }
			set { SetPropertyValue("ReadState", ref readState, value); }
		}
		public SecurityPermissionState? WriteState {
			get { return writeState; }
			set { SetPropertyValue("WriteState", ref writeState, value); }
		}
		public SecurityPermissionState? CreateState {
			get { return createState; }
			set { SetPropertyValue("CreateState", ref createState, value); }
		}
		public SecurityPermissionState? DeleteState {
			get { return deleteState; }
			set { SetPropertyValue("DeleteState", ref deleteState, value); }
		}
		public SecurityPermissionState? NavigateState {
			get { return navigateState; }
			set { SetPropertyValue("NavigateState", ref navigateState, value); }
		}
		[Association("PermissionPolicyTypePermissionObject-MemberPermissions"), Aggregated]
		public XPCollection<PermissionPolicyMemberPermissionsObject> MemberPermissions {
			get { return GetCollection<PermissionPolicyMemberPermissionsObject>("MemberPermissions"); }
		}
		[Association("PermissionPolicyTypePermissionObject-ObjectPermissions"), Aggregated]
		public XPCollection<PermissionPolicyObjectPermissionsObject> ObjectPermissions {
			get { return GetCollection<PermissionPolicyObjectPermissionsObject>("ObjectPermissions"); }
		}
		IEnumerable<IPermissionPolicyMemberPermissionsObject> IPermissionPolicyTypePermissionObject.MemberPermissions {
			get { return MemberPermissions.Cast<IPermissionPolicyMemberPermissionsObject>(); }
		}
		IEnumerable<IPermissionPolicyObjectPermissionsObject> IPermissionPolicyTypePermissionObject.ObjectPermissions {
			get { return ObjectPermissions.Cast<IPermissionPolicyObjectPermissionsObject>(); }
		}
		public IPermissionPolicyMemberPermissionsObject CreateMemberPermission() {
			var result = new PermissionPolicyMemberPermissionsObject(Session);
			MemberPermissions.Add(result);
			return result;
		}
		public IPermissionPolicyObjectPermissionsObject CreateObjectPermission() {
			var result = new PermissionPolicyObjectPermissionsObject(Session);
			ObjectPermissions.Add(result);
			return result;
		}
	}

	public class PermissionPolicyObjectPermissionsObject : BaseObject, IPermissionPolicyObjectPermissionsObject, IPersistentPermission {
		PermissionPolicyTypePermissionObject typePermissionObject;
		string criteria;
		SecurityPermissionState? readState, writeState, deleteState, navigateState;
		public PermissionPolicyObjectPermissionsObject(Session session) : base(session) { }
		[Association("PermissionPolicyTypePermissionObject-ObjectPermissions")]
		public PermissionPolicyTypePermissionObject TypePermissionObject {
			get { return typePermissionObject; }
			set { SetPropertyValue("TypePermissionObject", ref typePermissionObject, value); }
		}
		IPermissionPolicyTypePermissionObject IPermissionPolicyObjectPermissionsObject.TypePermissionObject { get { return TypePermissionObject; } }
		[Size(SizeAttribute.Unlimited)]
		public string Criteria {
			get { return criteria; }
			set { SetPropertyValue("Criteria", ref criteria, value); }
		}
		public SecurityPermissionState? ReadState {
			get { return readState; }
			set { SetPropertyValue("ReadState", ref readState, value); }
		}
		public SecurityPermissionState? WriteState {
			get { return writeState; }
			set { SetPropertyValue("WriteState", ref writeState, value); }
		}
		public SecurityPermissionState? DeleteState {
			get { return deleteState; }
			set { SetPropertyValue("DeleteState", ref deleteState, value); }
		}
		public SecurityPermissionState? NavigateState {
			get { return navigateState; }
			set { SetPropertyValue("NavigateState", ref navigateState, value); }
		}
	}

	public class PermissionPolicyMemberPermissionsObject : BaseObject, IPermissionPolicyMemberPermissionsObject, IPersistentPermission {
		PermissionPolicyTypePermissionObject typePermissionObject;
		string members;
		string criteria;
		SecurityPermissionState? readState, writeState;
		public PermissionPolicyMemberPermissionsObject(Session session) : base(session) { }
		[Association("PermissionPolicyTypePermissionObject-MemberPermissions")]
		public PermissionPolicyTypePermissionObject TypePermissionObject {
			get { return typePermissionObject; }
			set { SetPropertyValue("TypePermissionObject", ref typePermissionObject, value); }
		}
		IPermissionPolicyTypePermissionObject IPermissionPolicyMemberPermissionsObject.TypePermissionObject { get { return TypePermissionObject; } }
		[Size(SizeAttribute.Unlimited)]
		public string Members {
			get { return members; }
			set { SetPropertyValue("Members", ref members, value); }
		}
		[Size(SizeAttribute.Unlimited)]
		public string Criteria {
			get { return criteria; }
			set { SetPropertyValue("Criteria", ref criteria, value); }
		}
		public SecurityPermissionState? ReadState {
			get { return readState; }
			set { SetPropertyValue("ReadState", ref readState, value); }
		}
		public SecurityPermissionState? WriteState {
			get { return writeState; }
			set { SetPropertyValue("WriteState", ref writeState, value); }
		}
	}

	public class PermissionPolicyNavigationPermissionObject : BaseObject, IPermissionPolicyNavigationPermissionObject, IPersistentPermission {
		PermissionPolicyRole role;
		string itemPath;
		SecurityPermissionState? navigateState;
		public PermissionPolicyNavigationPermissionObject(Session session) : base(session) { }
		[Association("PermissionPolicyRole-NavigationPermissions")]
		public PermissionPolicyRole Role {
			get { return role; }
			set { SetPropertyValue("Role", ref role, value); }
		}
		IPermissionPolicyRole IPermissionPolicyNavigationPermissionObject.Role { get { return Role; } }
		[Size(SizeAttribute.Unlimited)]
		public string ItemPath {
			get { return itemPath; }
			set { SetPropertyValue("ItemPath", ref itemPath, value); }
		}
		public SecurityPermissionState? NavigateState {
			get { return navigateState; }
			set { SetPropertyValue("NavigateState", ref navigateState, value); }
		}
	}
}
