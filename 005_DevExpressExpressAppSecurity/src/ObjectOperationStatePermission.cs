/*
 * Adds IsGranted and RoleName to an object criteria permission so it can serve as a state
 * permission. The base restores type, operation and criteria in both construction paths. The
 * overriding GetObjectData writes the base keys first, then the flag and role name that the
 * serialization constructor reads.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
using System.Diagnostics;
using DevExpress.ExpressApp.DC;
namespace DevExpress.ExpressApp.Security
{
    [Serializable]
    [DebuggerDisplay("ObjectOperationStatePermission, Type = {ObjectType.FullName}, {Operation}, Criteria = {Criteria}, {IsGranted}")]
    public class ObjectOperationStatePermission : ObjectOperationPermission, IOperationStatePermission, IObjectStatePermission
    {
        public ObjectOperationStatePermission(Type objectType, string criteria, string operation, string roleName, bool isGranted)
            : base(objectType, criteria, operation)
        {
            IsGranted = isGranted;
            RoleName = roleName;
        }
        /// <summary>
        /// Keys read here must match the names written in GetObjectData below; renaming one side
        /// makes GetBoolean or GetString throw on deserialization.
        /// </summary>
        public ObjectOperationStatePermission(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            this.IsGranted = information.GetBoolean("IsGranted");
            this.RoleName = information.GetString("RoleName");
        }
        public bool IsGranted { get; private set; }
        public string RoleName { get; private set; }
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("IsGranted", this.IsGranted);
            info.AddValue("RoleName", this.RoleName);
        }
    }
}
