/*
 * Adds a granted-or-denied flag and a role name to a member criteria permission. Both constructors
 * let the base set type, member, criteria and operation before filling the two extra properties.
 * GetObjectData appends them after the base keys, so the deserialization constructor can read
 * IsGranted and RoleName from the same SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
using System.Diagnostics;
using DevExpress.ExpressApp.DC;
namespace DevExpress.ExpressApp.Security {
    [Serializable]
    [DebuggerDisplay("MemberCriteriaOperationStatePermission, Type = {ObjectType.FullName}, Member = {MemberName}, {Operation}, Criteria = {Criteria}, {IsGranted}")]
    public class MemberCriteriaOperationStatePermission : MemberCriteriaOperationPermission, IOperationStatePermission, IMemberCriteriaStatePermission {
        /// <summary>
        /// roleName is not validated, so null is kept as given.
        /// </summary>
        public MemberCriteriaOperationStatePermission(Type objectType, string memberName, string criteria, string operation, string roleName, bool isGranted)
            : base(objectType, memberName, criteria, operation) {
            IsGranted = isGranted;
            RoleName = roleName;
        }
        public MemberCriteriaOperationStatePermission(SerializationInfo information, StreamingContext context)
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
