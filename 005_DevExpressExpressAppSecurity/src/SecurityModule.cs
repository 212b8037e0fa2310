using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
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
    /// when an object space commits the deletion of the logged-on user.
    /// Until the object spaces are secured ones, it also applies the logged-on user's permissions
    /// to the data: list views get the read criteria of their type, and a commit that is not
    /// granted is refused.
    /// </summary>
    public sealed class SecurityModule : ModuleBase {
        public override void Setup(XafApplication application) {
            base.Setup(application);
            application.ObjectSpaceCreated += Application_ObjectSpaceCreated;
            application.ViewCreated += Application_ViewCreated;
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
        private void Application_ViewCreated(object sender, ViewCreatedEventArgs e) {
            var listView = e.View as ListView;
            var security = Application.Security as SecurityStrategy;
            if(listView != null && security != null) {
                IList<string> criteria = security.CreateSelectDataSecurity(listView.ObjectSpace).GetObjectCriteria(listView.ObjectTypeInfo.Type);
                if(criteria.Count > 0) {
                    listView.CollectionSource.Criteria["Security"] = CriteriaOperator.And(criteria.Select(p => CriteriaOperator.Parse(p)).ToArray());
                }
            }
        }
        private void Application_ObjectSpaceCreated(object sender, ObjectSpaceCreatedEventArgs e) {
            IObjectSpace objectSpace = e.ObjectSpace;
            bool currentUserDeleted = false;
            var changedMembers = new Dictionary<object, HashSet<string>>();
            objectSpace.ObjectChanged += (s, args) => {
                HashSet<string> members;
                if(args.Object != null && !string.IsNullOrEmpty(args.PropertyName)) {
                    if(!changedMembers.TryGetValue(args.Object, out members)) {
                        changedMembers[args.Object] = members = new HashSet<string>();
                    }
                    members.Add(args.PropertyName);
                }
            };
            objectSpace.ObjectDeleted += (s, args) => {
                var security = SecuritySystem.Instance as SecurityStrategy;
                currentUserDeleted |= security != null && args.Objects.Cast<object>().Any(p => security.IsCurrentUser(objectSpace, p));
            };
            objectSpace.RollingBack += (s, args) => currentUserDeleted = false;
            objectSpace.Reloaded += (s, args) => changedMembers.Clear();
            objectSpace.Committing += (s, args) => CheckCommitIsGranted(objectSpace, changedMembers);
            objectSpace.Committed += (s, args) => {
                changedMembers.Clear();
                var security = SecuritySystem.Instance as SecurityStrategy;
                if(currentUserDeleted && security != null) {
                    currentUserDeleted = false;
                    security.OnCurrentUserDeleted();
                }
            };
        }
        /// <summary>
        /// Create for a new object, Delete for a deleted one, Write for each changed member of
        /// another one (for the object itself when no member is known).
        /// </summary>
        private static void CheckCommitIsGranted(IObjectSpace objectSpace, Dictionary<object, HashSet<string>> changedMembers) {
            foreach(object obj in objectSpace.ModifiedObjects) {
                string operation = objectSpace.IsDeletedObject(obj) ? SecurityOperations.Delete : objectSpace.IsNewObject(obj) ? SecurityOperations.Create : SecurityOperations.Write;
                HashSet<string> members;
                IEnumerable<string> memberNames = operation == SecurityOperations.Write && changedMembers.TryGetValue(obj, out members) ? members : new string[] { null };
                foreach(string memberName in memberNames) {
                    if(!SecuritySystem.IsGranted(new PermissionRequest(objectSpace, obj.GetType(), operation, obj, memberName))) {
                        throw new UserFriendlyException(string.Format("Saving is prohibited by security: {0} of '{1}'{2} is not granted.", operation, obj.GetType().Name, memberName != null ? " (" + memberName + ")" : ""));
                    }
                }
            }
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
