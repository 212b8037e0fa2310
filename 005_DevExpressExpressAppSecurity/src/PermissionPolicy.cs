/*
 * Carries a SecurityPermissionPolicy value and a role name as a permission whose IsGranted is
 * always true and whose Operation is a constant. The single-argument constructor chains to the
 * two-argument one with an empty role name, so RoleName is never null on that path.
 */
using System;
using System.Diagnostics;
using DevExpress.ExpressApp.Security;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    [DebuggerDisplay("PermissionPolicy, PermissionPolicy = {SecurityPermissionPolicy}")]
    public class PermissionPolicy : IOperationPermission, IOperationStatePermission {
        public PermissionPolicy(DevExpress.Persistent.Base.SecurityPermissionPolicy permissionPolicy)
            : this(permissionPolicy, "") {
        }
        public PermissionPolicy(DevExpress.Persistent.Base.SecurityPermissionPolicy permissionPolicy, string roleName) {
            this.RoleName = roleName;
            this.SecurityPermissionPolicy = permissionPolicy;
        }
        public bool IsGranted => true;
        public string Operation => "";
        public string RoleName { get; private set; }
        public DevExpress.Persistent.Base.SecurityPermissionPolicy SecurityPermissionPolicy { get; private set; }
    }
}
