/*
 * Wraps a role name as a permission that is always granted with the Read operation. Unlike the
 * other permissions, RoleName has a public setter and can change later.
 */
using System;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Security {
    [Serializable]
    public class RoleNameOperationPermission : IOperationPermission, IOperationStatePermission {
        public RoleNameOperationPermission(string roleName) {
            RoleName = roleName;
        }
        public string RoleName { get; set; }
        public string Operation {
            get { return "Read"; }
        }
        public bool IsGranted => true;
    }
}
