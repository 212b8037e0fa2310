/*
 * Describes a Read or Write permission on one member of a type, limited by a criteria string, and
 * supports both direct construction and ISerializable round-tripping. GetObjectData stores the
 * type by full name along with the operation, member and criteria. The serialization constructor
 * reads the same keys back and resolves the type through ReflectionHelper.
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
    [DebuggerDisplay("MemberCriteriaOperationPermission, Type = {ObjectType.FullName}, Member = {MemberName}, {Operation}, Criteria = {Criteria}")]
    public class MemberCriteriaOperationPermission : OperationPermissionBase, ITypeOperationPermission, ISerializable {
        /// <summary>
        /// The base constructor runs first, so an unsupported operation such as Delete throws
        /// ArgumentOutOfRangeException before any null check here. Criteria may be empty but not
        /// null, and memberName may be neither null nor empty.
        /// </summary>
        public MemberCriteriaOperationPermission(Type objectType, string memberName, string criteria, string operation)
            : base(operation) {
            Guard.ArgumentNotNull(criteria, nameof(criteria));
            Guard.ArgumentNotNull(objectType, nameof(objectType));
            Guard.ArgumentNotNullOrEmpty(memberName, nameof(memberName));
            this.ObjectType = objectType;
            this.MemberName = memberName;
            this.Criteria = criteria;
        }
        public override IList<string> GetSupportedOperations() {
            return new string[] { "Read", "Write" };
        }
        public MemberCriteriaOperationPermission(SerializationInfo information, StreamingContext context)
            : base(information.GetString("Operation")) {
            string objectTypeName = information.GetString("ObjectType");
            this.ObjectType = ReflectionHelper.GetType(objectTypeName);
            this.MemberName = information.GetString("MemberName");
            this.Criteria = information.GetString("Criteria");
        }
        [System.Security.SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ObjectType", this.ObjectType.FullName);
            info.AddValue("Operation", this.Operation);
            info.AddValue("MemberName", this.MemberName);
            info.AddValue("Criteria", this.Criteria);
        }
        public Type ObjectType { get; private set; }
        public string MemberName { get; private set; }
        public string Criteria { get; private set; }
    }
}
