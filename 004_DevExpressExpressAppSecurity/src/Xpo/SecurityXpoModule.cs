/*
 * Connects security to XPO applications. It masks values that the current user may not read in
 * formatted output, installs an XPO reload strategy on SecurityBase security, sets the key of the
 * permission matrix item type, and registers controllers. Some of these steps run only when
 * SecurityModule.UsedExportedTypes is Regular.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Security.Strategy.PermissionMatrix;
using DevExpress.ExpressApp.Security.Xpo.Strategy;
namespace DevExpress.ExpressApp.Security.Xpo {
	public class SecurityXpoModule : ModuleBase {
		public override void Setup(XafApplication application) {
			base.Setup(application);
			if(application != null) {
				// The static ObjectFormatter event is subscribed once per Setup and removed in
				// Dispose.
				if(SecurityModule.CanHandleObjectFormatterCustomGetValueEvent) {
					ObjectFormatter.CustomGetValue += new EventHandler<CustomGetValueEventArgs>(ObjectFormatter_CustomGetValue);
				}
				SecurityBase securityStrategyAware = application.Security as SecurityBase;
				// Security that is not a SecurityBase keeps its reload strategy.
				if(application.Security is SecurityBase) {
					securityStrategyAware.ReloadPermissionsStrategy = new XpoReloadPermissionsStrategy();
				}
			}
		}
		public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
			base.CustomizeTypesInfo(typesInfo);
			if(SecurityModule.UsedExportedTypes == UsedExportedTypes.Regular) {
				ITypeInfo typeInfo = typesInfo.FindTypeInfo(typeof(TypePermissionMatrixItem));
				if(typeInfo != null) {
					(((TypeInfo)typeInfo)).KeyMember = typeInfo.FindMember("Id");
				}
			}
		}
		protected override void Dispose(bool disposing) {
			// Mirrors Setup, which subscribes only with a non-null application. Removing a new
			// delegate for the same method and instance unsubscribes the earlier one.
			if(Application != null) {
				ObjectFormatter.CustomGetValue -= new EventHandler<CustomGetValueEventArgs>(ObjectFormatter_CustomGetValue);
			}
			base.Dispose(disposing);
		}
		protected override IEnumerable<Type> GetDeclaredControllerTypes() {
			// One controller is always registered; four more are added only in Regular mode.
			List<Type> result = new List<Type>();
			result.Add(typeof(ListViewProcessMatrixTypePermissionObjectController));
			if(SecurityModule.UsedExportedTypes == UsedExportedTypes.Regular) {
				result.Add(typeof(PermissionMatrixGrantDenyController));
				result.Add(typeof(MemberPermissionsViewItemStateController));
				result.Add(typeof(MembersPermissionMatrixDisableLinkUnlinkController));
				result.Add(typeof(ObjectsPermissionMatrixDisableLinkUnlinkController));
			}
			return result;
		}
		protected override System.Collections.Generic.IEnumerable<Type> GetDeclaredExportedTypes() {
			return Type.EmptyTypes;
		}
		protected override System.Collections.Generic.IEnumerable<Type> GetRegularTypes() {
			return Type.EmptyTypes;
		}
		private void ObjectFormatter_CustomGetValue(object sender, CustomGetValueEventArgs e) {
			if(e.Object != null) {
				ITypeInfo objectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(e.Object.GetType());
				if(objectTypeInfo != null) {
					IMemberInfo memberInfo = objectTypeInfo.FindMember(e.MemberPath);
					IObjectSpace remoteObjectSpace = null;
					// The object space is looked up only in Regular mode; otherwise CanRead
					// receives null.
					if(SecurityModule.UsedExportedTypes == UsedExportedTypes.Regular) {
						remoteObjectSpace = ObjectSpaceHelper.GetObjectSpace(e.Object);
					}
					if((memberInfo != null) && !DataManipulationRight.CanRead(memberInfo.Owner.Type, memberInfo.Name, e.Object, null, remoteObjectSpace)) {
						// Unreadable members show the model's ProtectedContentText when a model
						// exists, and otherwise the editor default. Handled stops the normal value
						// from being used.
						e.Value = Application != null && Application.Model != null ? Application.Model.ProtectedContentText : EditorsFactory.ProtectedContentDefaultText;
						e.Handled = true;
					}
				}
			}
		}
	}
	static class ObjectSpaceHelper {
		public static IObjectSpace GetObjectSpace(object obj) {
			return XPObjectSpace.FindObjectSpaceByObject(obj);
		}
	}
}
