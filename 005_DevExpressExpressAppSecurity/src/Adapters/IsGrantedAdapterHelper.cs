/*
 * Builds text keys that identify permission requests and expands one request into a list of
 * related SerializablePermissionRequest entries. A key quotes the type's full name, operation,
 * object handle and member name, writing null for each empty part. The expansion lists type-level
 * requests for five fixed operations, then Read and Write for each visible property of a secured
 * type. It then adds the asked-for request unless EqualsSerializablePermissionRequest finds it
 * already listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security.ClientServer;
namespace DevExpress.ExpressApp.Security.Adapters {
    public static class IsGrantedAdapterHelper {
        /// <summary>
        /// A string target is used as the handle itself; a null target or a null object space gives
        /// the handle null.
        /// </summary>
        public static string GetRequestHashCode(IObjectSpace objectSpace, Type objectType, object targetObject, string memberName, string operation) {
            string targetObjectHandle;
            if (targetObject is string) {
                targetObjectHandle = (string)targetObject;    
            }
            else {
                targetObjectHandle = targetObject == null || objectSpace == null ? "null" : objectSpace.GetObjectHandle(targetObject);
            }
            return GetRequestHashCode(objectType, targetObjectHandle, memberName, operation);
        }
        public static string GetRequestHashCode(Type objectType, string targetObjectHandle, string memberName, string operation) {
            StringBuilder sb = new StringBuilder();
            // Example: type App.Order, operation Read, handle h1 and no member give 'App.Order' -
            // 'Read' - 'h1' - 'null'.
            sb.Append("'" + ((objectType.FullName == null || objectType.FullName == "") ? "null" : objectType.FullName) + "'");
            sb.Append(" - '" +  ((operation == null || operation == "") ? "null" : operation) + "'");
            sb.Append(" - '" + ((targetObjectHandle == null || targetObjectHandle == "") ? "null" : targetObjectHandle) + "'");
            sb.Append(" - '" + ((memberName == null || memberName == "") ? "null" : memberName) + "'");
            return sb.ToString();
        }
        public static IList<SerializablePermissionRequest> CreateSerializablePermissionRequest(IObjectSpace objectSpace, Type objectType, object targetObject, string memberName, string operation) {
            // Here a null target keeps a null handle, and a non-null target needs a non-null
            // object space.
            string targetObjectHandle = targetObject == null ?  null : objectSpace.GetObjectHandle(targetObject);
            SerializablePermissionRequest permissionRequest = new SerializablePermissionRequest(objectType, memberName, targetObjectHandle, operation);
            List<SerializablePermissionRequest> requirementSerializablePermissionRequestList = new List<SerializablePermissionRequest>();
            string[] permissionsAutocompleteOperations = "Read;Write;Delete;Navigate;Create".Split(new char[] { ';' });
            foreach (string itemOperation in permissionsAutocompleteOperations) {
                string operationTrim = itemOperation.Trim();
                SerializablePermissionRequest requirementSerializablePermissionRequest = new SerializablePermissionRequest(objectType, null, targetObjectHandle, operationTrim);
                // The two keys match only when the operations are equal and memberName is null or
                // empty, so an object-level request's own operation is skipped here and appended
                // by the final check.
                if (GetRequestHashCode(objectType, null, targetObjectHandle, operationTrim) != GetRequestHashCode(objectType, memberName, targetObjectHandle, operation)) {
                    requirementSerializablePermissionRequestList.Add(requirementSerializablePermissionRequest);
                }
            }
            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(objectType);
            if (typeInfo != null && SecurityStrategy.IsSecuredType(typeInfo.Type)) {
                IList<string> requirementSerializablePermissionRequestMemberNameList = new List<string>();
                foreach (IMemberInfo member in typeInfo.Members) {
                    // The name list keeps one Read and one Write entry per property name. Example:
                    // three visible properties and an object-level Read give 4 + 6 + 1 = 11
                    // entries; a Read on one of those members gives 5 + 6 = 11.
                    if (member.IsVisible && member.IsProperty && !requirementSerializablePermissionRequestMemberNameList.Contains(member.Name)) {
                        SerializablePermissionRequest requirementSerializablePermissionReadRequest = new SerializablePermissionRequest(objectType, member.Name, targetObjectHandle, "Read");
                        requirementSerializablePermissionRequestList.Add(requirementSerializablePermissionReadRequest);

                        SerializablePermissionRequest requirementSerializablePermissionWriteRequest = new SerializablePermissionRequest(objectType, member.Name, targetObjectHandle, "Write");
                        requirementSerializablePermissionRequestList.Add(requirementSerializablePermissionWriteRequest);
                        requirementSerializablePermissionRequestMemberNameList.Add(member.Name);
                    }
                }            
            }
            // Members outside the visible properties and operations outside the five reach the
            // list only here.
            if (!requirementSerializablePermissionRequestList.Any(p => EqualsSerializablePermissionRequest(p, permissionRequest))) {
                requirementSerializablePermissionRequestList.Add(permissionRequest);
            }
            return requirementSerializablePermissionRequestList;
        }
        /// <summary>
        /// Strings match by value, and null matches only null; types match by the Type == operator.
        /// </summary>
        public static bool EqualsSerializablePermissionRequest(SerializablePermissionRequest left, SerializablePermissionRequest right) {
            bool result = true;
            result &= left.MemberName == right.MemberName;
            result &= left.ObjectType == right.ObjectType;
            result &= left.Operation == right.Operation;
            result &= left.TargetObjectHandle == right.TargetObjectHandle;
            return result;
        }
    }
}
