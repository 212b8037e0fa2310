/*
 * Grants an operation on a whole type with no criteria, accepting the widest operation list here,
 * which includes Create. The base validates the operation before the type null check runs.
 * GetObjectData stores the type's full name and the operation, and the serialization constructor
 * passes the stored operation through the same validation before resolving the type with
 * ReflectionHelper.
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
    [DebuggerDisplay("TypeOperationPermission, Type = {ObjectType.FullName}, {Operation}")]
    public class TypeOperationPermission : OperationPermissionBase, ITypeOperationPermission, ISerializable {
        public TypeOperationPermission(Type objectType, string operation)
            : base(operation) {
            Guard.ArgumentNotNull(objectType, nameof(objectType));
            this.ObjectType = objectType;
        }
        public TypeOperationPermission(SerializationInfo information, StreamingContext context)
            : base(information.GetString("Operation")) {
            string objectTypeName = information.GetString("ObjectType");
            this.ObjectType = ReflectionHelper.GetType(objectTypeName);
        }
        [System.Security.SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Only the full name is stored, so ReflectionHelper must be able to resolve the type
            // from that name when deserializing.
            info.AddValue("ObjectType", this.ObjectType.FullName);
            info.AddValue("Operation", this.Operation);
        }
        public Type ObjectType { get; private set; }
        public override IList<string> GetSupportedOperations() {
            return new string[] { "Read", "Write", "Create", "Delete", "Navigate" };
        }
    }
}
