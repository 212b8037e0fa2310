/*
 * Extends a member permission with IsGranted and RoleName, implementing the state-permission
 * interfaces. Its serialization constructor relies on the base to restore type, member and
 * operation. It then reads the two extra keys that the overriding GetObjectData writes after
 * calling the base method.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
using System.Diagnostics;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    [DebuggerDisplay("MemberOperationStatePermission, Type = {ObjectType.FullName}, Member = {MemberName}, {Operation},  {IsGranted}")]
    public class MemberOperationStatePermission : MemberOperationPermission, IOperationStatePermission, IMemberStatePermission {
        public MemberOperationStatePermission(Type objectType, string memberName, string operation, string roleName, bool isGranted)
            : base(objectType, memberName, operation) {
            IsGranted = isGranted;
            RoleName = roleName;
        }
        public MemberOperationStatePermission(SerializationInfo information, StreamingContext context)
            : base(information, context) {
            this.IsGranted = information.GetBoolean("IsGranted");
            this.RoleName = information.GetString("RoleName");
        }
        public bool IsGranted { get; private set; }
        public string RoleName { get; private set; }
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Calling the base first keeps all keys in one SerializationInfo. Without it,
            // ObjectType, Operation and MemberName would be missing, and the base deserialization
            // constructor would throw when GetString cannot find them.
            base.GetObjectData(info, context);
            info.AddValue("IsGranted", this.IsGranted);
            info.AddValue("RoleName", this.RoleName);
        }
    }
}
