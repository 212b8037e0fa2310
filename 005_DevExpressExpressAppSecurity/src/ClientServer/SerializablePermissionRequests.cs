/*
 * Defines the permission requests that a client sends to the server, and the processor that
 * evaluates object requests on the client side. The two serializable requests refer to their
 * target by a string handle and write their type as an assembly-qualified name, so they can be
 * rebuilt after crossing a process boundary. ClientPermissionRequest holds the object itself.
 * ClientPermissionRequestProcessor finds the client object space that contains that object, turns
 * the request into a ServerPermissionRequest and hands it to the processor registered for that
 * request type. Each request's GetHashObject builds a tuple from its class and fields, so requests
 * with equal values compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DevExpress.ExpressApp.Security.ClientServer {
    /// <summary>
    /// A request that names its target object by handle, so it can cross a process boundary (its
    /// type goes by name).
    /// </summary>
    [Serializable]
    public class SerializablePermissionRequest : IPermissionRequest, IObjectTypePermissionRequest, ISerializable {
        public SerializablePermissionRequest(Type objectType, string memberName, string targetObjectHandle, string operation) {
            Guard.ArgumentNotNull(objectType, "objectType");
            ObjectType = objectType;
            MemberName = memberName;
            TargetObjectHandle = targetObjectHandle;
            Operation = operation;
        }
        protected SerializablePermissionRequest(SerializationInfo info, StreamingContext context)
            : this(Type.GetType(info.GetString("ObjectType"), true), info.GetString("MemberName"), info.GetString("TargetObjectHandle"), info.GetString("Operation")) {
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The assembly-qualified name lets the receiver resolve the type even when it lives in
            // another assembly.
            info.AddValue("ObjectType", ObjectType.AssemblyQualifiedName);
            info.AddValue("MemberName", MemberName);
            info.AddValue("TargetObjectHandle", TargetObjectHandle);
            info.AddValue("Operation", Operation);
        }
        public Type ObjectType { get; private set; }
        public string MemberName { get; private set; }
        public string TargetObjectHandle { get; private set; }
        public string Operation { get; private set; }
        public object GetHashObject() {
            // Tuples compare field by field, so two requests with the same type, operation, handle
            // and member are equal; the request's own class is included, so different request
            // classes never collide.
            return Tuple.Create(GetType(), ObjectType, Operation, TargetObjectHandle, MemberName);
        }
    }
    [Serializable]
    public class SerializableNavigationPermissionRequest : IPermissionRequest, ISerializable {
        public SerializableNavigationPermissionRequest(string itemPath, Type objectType, string targetObjectHandle) {
            ItemPath = itemPath;
            ObjectType = objectType;
            TargetObjectHandle = targetObjectHandle;
        }
        protected SerializableNavigationPermissionRequest(SerializationInfo info, StreamingContext context)
            : this(info.GetString("ItemPath"), info.GetString("ObjectType") == null ? null : Type.GetType(info.GetString("ObjectType"), true), info.GetString("TargetObjectHandle")) {
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ItemPath", ItemPath);
            info.AddValue("ObjectType", ObjectType == null ? null : ObjectType.AssemblyQualifiedName);
            info.AddValue("TargetObjectHandle", TargetObjectHandle);
        }
        public string ItemPath { get; private set; }
        public Type ObjectType { get; private set; }
        public string TargetObjectHandle { get; private set; }
        public object GetHashObject() {
            return Tuple.Create(GetType(), ItemPath, ObjectType, TargetObjectHandle);
        }
    }
    /// <summary>
    /// A request about an object that lives in one of the client's object spaces.
    /// </summary>
    public class ClientPermissionRequest : IPermissionRequest, IObjectTypePermissionRequest {
        public ClientPermissionRequest(Type objectType, object targetObject, string memberName, string operation) {
            Guard.ArgumentNotNull(objectType, "objectType");
            ObjectType = objectType;
            TargetObject = targetObject;
            MemberName = memberName;
            Operation = operation;
        }
        public Type ObjectType { get; private set; }
        public object TargetObject { get; private set; }
        public string MemberName { get; private set; }
        public string Operation { get; private set; }
        public object GetHashObject() {
            // Here the target object itself is part of the key, so whether two requests are equal
            // depends on how their target objects compare.
            return Tuple.Create(GetType(), ObjectType, Operation, TargetObject, MemberName);
        }
    }
    /// <summary>
    /// Evaluates a client request as a server request in the object space that holds its target.
    /// </summary>
    public class ClientPermissionRequestProcessor : IPermissionRequestProcessor {
        private readonly IObjectSpace[] objectSpaces;
        private readonly Dictionary<Type, IPermissionRequestProcessor> processors;
        public ClientPermissionRequestProcessor(IObjectSpace[] objectSpaces, Dictionary<Type, IPermissionRequestProcessor> processors) {
            Guard.ArgumentNotNull(objectSpaces, "objectSpaces");
            Guard.ArgumentNotNull(processors, "processors");
            this.objectSpaces = objectSpaces;
            this.processors = processors;
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            // Any other request type throws InvalidCastException here.
            var request = (ClientPermissionRequest)permissionRequest;
            // The space that contains the target wins; a null target, or no space containing it,
            // falls back to the first space, which is null for an empty array.
            IObjectSpace objectSpace = objectSpaces.FirstOrDefault(p => p != null && request.TargetObject != null && p.Contains(request.TargetObject)) ?? objectSpaces.FirstOrDefault();
            var serverRequest = new ServerPermissionRequest(request.ObjectType, request.TargetObject, request.MemberName, request.Operation, new SecurityExpressionEvaluator(objectSpace));
            // Evaluated by the processor registered for ServerPermissionRequest, so client
            // requests follow the same server-side rules.
            return SelectDataSecurity.GetRequestProcessor(typeof(ServerPermissionRequest), processors).IsGranted(serverRequest);
        }
    }
}
