// Stand-in for the ORM's exceptions.
using System;

namespace DevExpress.Xpo.Exceptions {
    [Serializable]
    public class PropertyMissingException : Exception {
        public PropertyMissingException(string objectType, string propertyName)
            : base("The '" + objectType + "' type does not contain the '" + propertyName + "' property.") {
            ObjectType = objectType; PropertyName = propertyName;
        }
        public string ObjectType { get; private set; }
        public string PropertyName { get; private set; }
    }
    [Serializable]
    public class KeyPropertyAbsentException : Exception {
        public KeyPropertyAbsentException(string className) : base("The class " + className + " has no key.") { ClassName = className; }
        public string ClassName { get; private set; }
    }
    [Serializable]
    public class ObjectLayerSecurityException : Exception {
        public ObjectLayerSecurityException() : base("Access to the object is denied.") { }
        public ObjectLayerSecurityException(string message) : base(message) { }
    }
    [Serializable]
    public class LockingException : Exception {
        public LockingException() : base("Cannot persist the object. It was modified or deleted by another application.") { }
    }
}
