/*
 * Adds Roles and Users entries to the Default navigation group while navigation items are
 * generated, but only when the current security system implements ISecurityComplex. Each entry
 * links to the Role_ListView or User_ListView view of the application model. An entry is skipped
 * when the group already has a child item with that id.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
namespace DevExpress.ExpressApp.Security {
    public class NavigationItemComplexSecurityUpdater : ModelNodesGeneratorUpdater<NavigationItemNodeGenerator> {
        public override void UpdateNode(DevExpress.ExpressApp.Model.Core.ModelNode node) {
            if (node["Default"] != null && SecuritySystem.Instance != null && SecuritySystem.Instance is ISecurityComplex) {
                IModelNavigationItem defaultNavigationItem = node["Default"] as IModelNavigationItem;
                if (defaultNavigationItem.Items["Role_ListView"] == null) {
                    IModelNavigationItem roleActionItem = defaultNavigationItem.AddNode<IModelNavigationItem>();
                    roleActionItem.View = node.Application.Views["Role_ListView"];
                    roleActionItem.Caption = "Roles";
                    roleActionItem.ImageName = "BO_Role";
                    // A negative Index places this entry ahead of items with higher indexes in the
                    // group.
                    roleActionItem.Index = -1;
                }
                if (defaultNavigationItem.Items["User_ListView"] == null) {
                    IModelNavigationItem userActionItem = defaultNavigationItem.AddNode<IModelNavigationItem>();
                    userActionItem.View = node.Application.Views["User_ListView"];
                    userActionItem.Caption = "Users";
                    userActionItem.ImageName = "BO_User";
                    userActionItem.Index = -1;
                }
            }
        }
    }
}
