// Stand-in for the framework's security entry points: the shared security interfaces, SecuritySystem and the CurrentUserId() criteria function.
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;

namespace DevExpress.ExpressApp.Security {
	public interface IPermissionRequest {
		object GetHashObject();
	}
	public interface IRequestSecurity {
		bool IsGranted(IPermissionRequest permissionRequest);
		IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests);
	}
	public interface ISecurityStrategyBase {
		object User { get; }
		object UserId { get; }
		string UserName { get; }
		Type UserType { get; }
		object LogonParameters { get; }
		bool NeedLogonParameters { get; }
		bool IsAuthenticated { get; }
		bool IsLogoffEnabled { get; }
		void Logon(IObjectSpace objectSpace);
		void Logoff();
		void ClearSecuredLogonParameters();
		IList<Type> GetBusinessClasses();
	}
}

namespace DevExpress.ExpressApp {
	public static class SecuritySystem {
		static ISecurityStrategyBase instance;
		static SecuritySystem() {
			CurrentUserIdOperator.Register();
		}
		public static ISecurityStrategyBase Instance { get { return instance; } }
		public static void SetInstance(ISecurityStrategyBase security) {
			instance = security;
			CurrentUserIdOperator.Register();
		}
		public static object CurrentUser { get { return instance != null ? instance.User : null; } }
		public static object CurrentUserId { get { return instance != null ? instance.UserId : null; } }
		public static string CurrentUserName { get { return instance != null ? instance.UserName : string.Empty; } }
		public static object LogonParameters { get { return instance != null ? instance.LogonParameters : null; } }
		public static Type UserType { get { return instance != null ? instance.UserType : null; } }
		public static bool IsGranted(IPermissionRequest permissionRequest) {
			IRequestSecurity requestSecurity = instance as IRequestSecurity;
			return requestSecurity == null || requestSecurity.IsGranted(permissionRequest);
		}
	}

	// What views ask the security system: may a member of an object (or of a type) be read, or be edited (Create for a new object).
	public static class DataManipulationRight {
		public static bool CanRead(Type objectType, string memberName, object targetObject, IObjectSpace objectSpace) {
			return SecuritySystem.IsGranted(new PermissionRequest(objectSpace, objectType, SecurityOperations.Read, targetObject, memberName));
		}
		public static bool CanRead(Type objectType, string memberName, object targetObject, object collectionSource, IObjectSpace objectSpace) {
			return CanRead(objectType, memberName, targetObject, objectSpace);
		}
		// The object's handle in its object space (type and key), or null.
		public static string GetTargetObjectHandle(IObjectSpace objectSpace, object targetObject) {
			return targetObject == null || objectSpace == null ? null : objectSpace.GetObjectHandle(targetObject);
		}
		public static bool CanEdit(Type objectType, string memberName, object targetObject, IObjectSpace objectSpace) {
			if(targetObject != null && objectSpace != null && objectSpace.IsNewObject(targetObject))
				return SecuritySystem.IsGranted(new PermissionRequest(objectSpace, objectType, SecurityOperations.Create, null, null));
			return SecuritySystem.IsGranted(new PermissionRequest(objectSpace, objectType, SecurityOperations.Write, targetObject, memberName));
		}
	}

	// The criteria function CurrentUserId(): the key of the user who is logged on.
	public class CurrentUserIdOperator : ICustomFunctionOperator {
		public const string OperatorName = "CurrentUserId";
		static bool registered;
		public static void Register() {
			if(registered) return;
			registered = true;
			CriteriaOperator.RegisterCustomFunction(new CurrentUserIdOperator());
		}
		public string Name { get { return OperatorName; } }
		public Type ResultType(params Type[] operands) { return typeof(object); }
		public object Evaluate(params object[] operands) { return SecuritySystem.CurrentUserId; }
	}
}
