// Stand-in for the framework's security contracts: permission-policy user/role interfaces, operation names and the permission requests the framework asks.
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;

namespace DevExpress.Persistent.Base {
	public enum SecurityPermissionState { Allow, Deny }
	public enum SecurityPermissionPolicy { DenyAllByDefault, ReadOnlyAllByDefault, AllowAllByDefault }

	public interface IPermissionPolicyUser {
		IEnumerable<IPermissionPolicyRole> Roles { get; }
	}
	public interface IPermissionPolicyRole {
		string Name { get; set; }
		bool IsAdministrative { get; set; }
		bool CanEditModel { get; set; }
		SecurityPermissionPolicy PermissionPolicy { get; set; }
		IEnumerable<IPermissionPolicyTypePermissionObject> TypePermissions { get; }
		IPermissionPolicyTypePermissionObject CreateTypePermissionObject(Type targetType);
	}
	public interface INavigationPermissions {
		IEnumerable<IPermissionPolicyNavigationPermissionObject> NavigationPermissions { get; }
		IPermissionPolicyNavigationPermissionObject CreateNavigationPermissionObject(string itemPath);
	}
	public interface IPermissionPolicyTypePermissionObject {
		Type TargetType { get; set; }
		IPermissionPolicyRole Role { get; }
		SecurityPermissionState? ReadState { get; set; }
		SecurityPermissionState? WriteState { get; set; }
		SecurityPermissionState? CreateState { get; set; }
		SecurityPermissionState? DeleteState { get; set; }
		SecurityPermissionState? NavigateState { get; set; }
		IEnumerable<IPermissionPolicyMemberPermissionsObject> MemberPermissions { get; }
		IEnumerable<IPermissionPolicyObjectPermissionsObject> ObjectPermissions { get; }
		IPermissionPolicyMemberPermissionsObject CreateMemberPermission();
		IPermissionPolicyObjectPermissionsObject CreateObjectPermission();
	}
	public interface IPermissionPolicyObjectPermissionsObject {
		IPermissionPolicyTypePermissionObject TypePermissionObject { get; }
		string Criteria { get; set; }
		SecurityPermissionState? ReadState { get; set; }
		SecurityPermissionState? WriteState { get; set; }
		SecurityPermissionState? DeleteState { get; set; }
		SecurityPermissionState? NavigateState { get; set; }
	}
	public interface IPermissionPolicyMemberPermissionsObject {
		IPermissionPolicyTypePermissionObject TypePermissionObject { get; }
		string Members { get; set; }
		string Criteria { get; set; }
		SecurityPermissionState? ReadState { get; set; }
		SecurityPermissionState? WriteState { get; set; }
	}
	public interface IPermissionPolicyNavigationPermissionObject {
		string ItemPath { get; set; }
		SecurityPermissionState? NavigateState { get; set; }
		IPermissionPolicyRole Role { get; }
	}
}

namespace DevExpress.Persistent.Base.Security {
	public interface IAuthenticationStandardUser {
		string UserName { get; }
		bool ChangePasswordOnFirstLogon { get; set; }
		bool ComparePassword(string password);
		void SetPassword(string password);
	}
	public interface IPersistentPermission { }
}

namespace DevExpress.ExpressApp.Security {
	public interface ISecurityUser {
		string UserName { get; }
		bool IsActive { get; }
	}
	public interface ISecurityRole {
		string Name { get; }
	}
	public interface IObjectTypePermissionRequest {
		Type ObjectType { get; }
	}
	// Asks for an operation on a type, an object of it, or one of its members.
	public class PermissionRequest : IPermissionRequest, IObjectTypePermissionRequest {
		public PermissionRequest(Type objectType, string operation, string memberName)
			: this(null, objectType, operation, null, memberName) {
		}
		public PermissionRequest(IObjectSpace objectSpace, Type objectType, string operation, object targetObject, string memberName) {
			Guard.ArgumentNotNull(objectType, "objectType");
			Guard.ArgumentNotNullOrEmpty(operation, "operation");
			ObjectSpace = objectSpace;
			ObjectType = objectType;
			Operation = operation;
			TargetObject = targetObject;
			MemberName = memberName;
		}
		public IObjectSpace ObjectSpace { get; private set; }
		public Type ObjectType { get; private set; }
		public string Operation { get; private set; }
		public object TargetObject { get; private set; }
		public string MemberName { get; private set; }
		public object GetHashObject() {
			return Tuple.Create(GetType(), ObjectType, Operation, TargetObject, MemberName, ObjectSpace);
		}
	}
	// Asks whether a navigation item (by its model path) may be shown.
	public class NavigationPermissionRequest : IPermissionRequest {
		public NavigationPermissionRequest(string itemPath, Type targetType)
			: this(itemPath, targetType, null, null) {
		}
		public NavigationPermissionRequest(string itemPath, Type targetType, object targetObject, IObjectSpace objectSpace) {
			ItemPath = itemPath;
			TargetType = targetType;
			TargetObject = targetObject;
			ObjectSpace = objectSpace;
		}
		public string ItemPath { get; private set; }
		public Type TargetType { get; private set; }
		public object TargetObject { get; private set; }
		public IObjectSpace ObjectSpace { get; private set; }
		public object GetHashObject() {
			return Tuple.Create(GetType(), ItemPath, TargetType, TargetObject);
		}
	}
}

namespace DevExpress.ExpressApp {
	public static class SecurityOperations {
		public const string Read = "Read";
		public const string Write = "Write";
		public const string Create = "Create";
		public const string Delete = "Delete";
		public const string Navigate = "Navigate";
		public const string ReadWriteAccess = Read + ";" + Write;
	}
}
