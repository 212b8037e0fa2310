using System;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// The security module: brings this assembly's controllers and model updaters into the
    /// application, registers the business classes of the application's security (users, roles,
    /// permission records, logon parameters) in the types info, and tells the security strategy
    /// when an object space commits the deletion of the logged-on user. The data itself is secured
    /// by the object spaces (reads filtered, commits checked).
    /// </summary>
    public sealed class SecurityModule : ModuleBase {
        /// <summary>
        /// Whether members that may not be read are shown as protected content.
        /// </summary>
        public static bool CanHandleObjectFormatterCustomGetValueEvent { get; set; } = true;
        public static UsedExportedTypes UsedExportedTypes { get; set; } = UsedExportedTypes.Regular;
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
        public override void AddGeneratorUpdaters(ModelNodesGeneratorUpdaters updaters) {
            base.AddGeneratorUpdaters(updaters);
            updaters.Add(new SecurityViewsUpdater());
            updaters.Add(new MyDetailsNavigationItemUpdater());
            updaters.Add(new NavigationItemComplexSecurityUpdater());
            updaters.Add(new ModelLocalizationGroupUpdater());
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
        /// <summary>
        /// The list views of the complex security's user and role types, under the ids that its
        /// navigation items (Users, Roles) use.
        /// </summary>
        private class SecurityViewsUpdater : ModelNodesGeneratorUpdater<ModelViewsNodesGenerator> {
            public override void UpdateNode(ModelNode node) {
                var security = SecuritySystem.Instance as ISecurityComplex;
                if(security != null) {
                    AddListView(node, "User_ListView", SecuritySystem.UserType);
                    AddListView(node, "Role_ListView", security.RoleType);
                }
            }
            private static void AddListView(ModelNode views, string id, Type objectType) {
                if(objectType != null && views[id] == null) {
                    IModelView view = views.AddNode<IModelView>(id);
                    view.ObjectType = objectType;
                    view.Caption = objectType.Name;
                }
            }
        }
        /// <summary>
        /// "My Details" in the Default group: the detail view of the logged-on user.
        /// </summary>
        private class MyDetailsNavigationItemUpdater : ModelNodesGeneratorUpdater<NavigationItemNodeGenerator> {
            public override void UpdateNode(ModelNode node) {
                Type userType = SecuritySystem.UserType;
                IModelView view = userType != null ? node.Application.Views[userType.Name + "_DetailView"] : null;
                if(view != null) {
                    IModelNavigationItem group = (IModelNavigationItem)node["Default"] ?? node.AddNode<IModelNavigationItem>("Default");
                    if(group.Items["MyDetails"] == null) {
                        IModelNavigationItem item = group.Items.AddNode<IModelNavigationItem>("MyDetails");
                        item.View = view;
                        item.Caption = "My Details";
                        item.ImageName = "BO_MyDetails";
                        item.ObjectKey = "@CurrentUserID";
                    }
                }
            }
        }
    }
}
