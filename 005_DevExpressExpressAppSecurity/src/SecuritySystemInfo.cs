/*
 * Carries the settings and inputs SelectDataSecurityProvider reads each time it builds request
 * processors. The constructor turns navigation permissions for types and the optimized processor
 * on, uses Auto association mode and grants an operation when any role grants it.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Security {
    public class SecuritySystemInfo {
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ObjectAccessModifier EnableAutoAssociationPermissionsModifier;
        public SecuritySystemInfo() {
            this.SupportNavigationPermissionsForTypes = true;
            this.UseOptimizedPermissionRequestProcessor = true;
            this.AssociationPermissionsMode = AssociationPermissionsMode.Auto;
            this.RolesMergingMode = RolesMergingMode.GrantedInAnyRole;
        }
        public Type UserType { get; set; }
        public AssociationPermissionsMode AssociationPermissionsMode { get; set; }
        public bool UseOptimizedPermissionRequestProcessor { get; set; }
        public bool SupportNavigationPermissionsForTypes { get; set; }
        public RolesMergingMode RolesMergingMode { get; set; }
        /// <summary>
        /// Each inner sequence holds one role's permissions. The non-optimized path flattens them
        /// into one list.
        /// </summary>
        public IEnumerable<IEnumerable<IOperationPermission>> PermissionsGroupedByRole { get; set; }
        public DevExpress.ExpressApp.IObjectSpace LogonObjectSpace { get; set; }
        public IAdapterFacade AdapterFacade { get; set; }
    }
}
