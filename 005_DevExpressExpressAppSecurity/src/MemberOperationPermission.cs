/*
 * Grants a Read or Write operation on a single named member of a type, without criteria.
 * Construction validates the operation in the base class, then requires a type and a non-empty
 * member name. GetObjectData and the serialization constructor exchange the type's full name, the
 * operation and the member name under matching keys.
 */
using System;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Utils;
using System.Diagnostics;
using System.Collections.Generic;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Security {

    [Serializable]
    [DebuggerDisplay("MemberOperationPermission, Type = {ObjectType.FullName}, Member = {MemberName}, {Operation}")]
    public class MemberOperationPermission : OperationPermissionBase, ITypeOperationPermission, ISerializable {
        public MemberOperationPermission(Type objectType, string memberName, string operation)
            : base(operation) {
            Guard.ArgumentNotNull(objectType, nameof(objectType));
            Guard.ArgumentNotNullOrEmpty(memberName, nameof(memberName));
            this.ObjectType = objectType;
            this.MemberName = memberName;
        }
        /// <summary>
        /// Called from the base constructor before ObjectType and MemberName are assigned, so it
        /// must return a constant list. Matching is case-sensitive, so "read" is rejected.
        /// </summary>
        public override IList<string> GetSupportedOperations() {
            return new string[] { "Read", "Write" };
        }
        public MemberOperationPermission(SerializationInfo information, StreamingContext context)
            : base(information.GetString("Operation")) {
            string objectTypeName = information.GetString("ObjectType");
            this.ObjectType = ReflectionHelper.GetType(objectTypeName);
            this.MemberName = information.GetString("MemberName");
        }
        /// <summary>
        /// Virtual so the state-permission subclass can append its own keys after these three.
        /// </summary>
        [System.Security.SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ObjectType", this.ObjectType.FullName);
            info.AddValue("Operation", this.Operation);
            info.AddValue("MemberName", this.MemberName);
        }
        public Type ObjectType { get; private set; }
        public string MemberName { get; private set; }
    }
}
