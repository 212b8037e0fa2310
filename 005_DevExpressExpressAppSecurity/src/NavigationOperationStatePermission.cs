/*
 * Records whether navigating to one navigation item path is granted, and for which role. Unlike
 * the type-based permissions it does not derive from OperationPermissionBase, so no operation list
 * is checked and Operation is fixed to Navigate. Serialization writes the path, flag and role
 * name, and the serialization constructor reads them back under the same keys.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    [DebuggerDisplay("NavigateOperationStatePermission, ItemPath = {ItemPath}, IsGranted = {IsGranted}, RoleName = {RoleName}")]
    public class NavigationOperationStatePermission : IOperationPermission, IOperationStatePermission, ISerializable {

        public NavigationOperationStatePermission(string itemPath, bool isGranted, string roleName) {
            Guard.ArgumentNotNullOrEmpty(itemPath, nameof(itemPath));
            ItemPath = itemPath;
            IsGranted = isGranted;
            RoleName = roleName;
        }
        /// <summary>
        /// Unlike the public constructor, this path sets ItemPath without the non-empty check.
        /// </summary>
        public NavigationOperationStatePermission(SerializationInfo information, StreamingContext context)
        {
            ItemPath = information.GetString("ItemPath");
            IsGranted = information.GetBoolean("IsGranted");
            RoleName = information.GetString("RoleName");
        }
        public string ItemPath { get; private set; }
        public bool IsGranted { get; private set; }
        public string RoleName { get; private set; }
        public string Operation { get { return "Navigate"; } }

        [System.Security.SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ItemPath", this.ItemPath);
            info.AddValue("IsGranted", this.IsGranted);
            info.AddValue("RoleName", this.RoleName);
        }
    }
}
