/*
 * Grants an operation on objects of a type that satisfy a criteria string. The base constructor
 * accepts Read, Write, Delete or Navigate; after that the type is required, while criteria may be
 * null. Serialization stores the type's full name, the operation and the criteria, and the
 * serialization constructor restores the type with ReflectionHelper.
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
    [DebuggerDisplay("ObjectOperationPermission, Type = {ObjectType.FullName}, Criteria = {Criteria}")]
    public class ObjectOperationPermission : OperationPermissionBase, ITypeOperationPermission, ISerializable {
        public ObjectOperationPermission(Type objectType, string criteria, string operation)
            : base(operation) {
            Guard.ArgumentNotNull(objectType, nameof(objectType));
            this.ObjectType = objectType;
            Criteria = criteria;
        }
        /// <summary>
        /// Create is missing here even though TypeOperationPermission lists it, so new
        /// ObjectOperationPermission(type, null, "Create") throws ArgumentOutOfRangeException from
        /// the base constructor.
        /// </summary>
        public override IList<string> GetSupportedOperations() {
            return new string[] { "Read", "Write", "Delete", "Navigate" };
        }
        public ObjectOperationPermission(SerializationInfo information, StreamingContext context)
            : base(information.GetString("Operation")) {
            string objectTypeName = information.GetString("ObjectType");
            ObjectType = ReflectionHelper.GetType(objectTypeName);
            this.Criteria = information.GetString("Criteria");
        }
        [System.Security.SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ObjectType", ObjectType.FullName);
            info.AddValue("Operation", Operation);
            info.AddValue("Criteria", Criteria);
        }
        public Type ObjectType { get; private set; }
        public string Criteria { get; private set; }
    }
}
