/*
 * Pairs a type permission with IsGranted and RoleName for the state-permission interfaces. Both
 * constructors leave type and operation to the base before setting the two extra values. The
 * GetObjectData override extends the base keys, so a serialized instance restores all four values.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
using System.Diagnostics;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    [DebuggerDisplay("TypeOperationStatePermission, Type = {ObjectType.FullName}, {Operation}, {IsGranted}")]
    public class TypeOperationStatePermission : TypeOperationPermission, IOperationStatePermission, ITypeStatePermission {
        /// <summary>
        /// roleName is stored unchecked, so null and empty names are kept as given.
        /// </summary>
        public TypeOperationStatePermission(Type objectType, string operation, string roleName, bool isGranted)
            : base(objectType, operation) {
            IsGranted = isGranted;
            RoleName = roleName;
        }
        public TypeOperationStatePermission(SerializationInfo information, StreamingContext context)
            : base(information, context) {
            this.IsGranted = information.GetBoolean("IsGranted");
            this.RoleName = information.GetString("RoleName");
        }
        public bool IsGranted { get; private set; }
        public string RoleName { get; private set; }
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("IsGranted", this.IsGranted);
            info.AddValue("RoleName", this.RoleName);
        }
    }
}
