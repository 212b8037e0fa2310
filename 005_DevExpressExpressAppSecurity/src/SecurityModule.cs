using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// The security module: brings this assembly's controllers into the application, registers
    /// the business classes of the application's security (users, roles, permission records,
    /// logon parameters) in the types info, and tells the security strategy when an object space
    /// commits the deletion of the logged-on user.
    /// </summary>
    public sealed class SecurityModule : ModuleBase {
        public override void Setup(XafApplication application) {
            base.Setup(application);
            application.ObjectSpaceCreated += Application_ObjectSpaceCreated;
        }
        public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
            base.CustomizeTypesInfo(typesInfo);
            if(Application != null && Application.Security != null) {
                foreach(Type type in Application.Security.GetBusinessClasses()) {
                    typesInfo.RegisterEntity(type);
                }
            }
        }
        private void Application_ObjectSpaceCreated(object sender, ObjectSpaceCreatedEventArgs e) {
            IObjectSpace objectSpace = e.ObjectSpace;
            bool currentUserDeleted = false;
            objectSpace.ObjectDeleted += (s, args) => {
                var security = SecuritySystem.Instance as SecurityStrategy;
                currentUserDeleted |= security != null && args.Objects.Cast<object>().Any(p => security.IsCurrentUser(objectSpace, p));
            };
            objectSpace.RollingBack += (s, args) => currentUserDeleted = false;
            objectSpace.Committed += (s, args) => {
                var security = SecuritySystem.Instance as SecurityStrategy;
                if(currentUserDeleted && security != null) {
                    currentUserDeleted = false;
                    security.OnCurrentUserDeleted();
                }
            };
        }
    }
}
