using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// Operations as flags, for captions in the application model.
    /// </summary>
    [Flags]
    public enum ObjectAccess { NoAccess = 0, Read = 1, Write = 2, Create = 4, Delete = 8, Navigate = 16 }
    /// <summary>
    /// None (the default) leaves a setting as it is; Allow and Deny force it.
    /// </summary>
    public enum ObjectAccessModifier { None, Allow, Deny }
    /// <summary>
    /// Captions of the two entries that stand for whole groups of target classes.
    /// </summary>
    public class PermissionTargetBusinessClassListConverter : TypeConverter {
        public const string CommonBaseObjectTypeCaption = "All business classes";
        public const string PersistentBaseObjectTypeCaption = "All persistent business classes";
    }
    /// <summary>
    /// Answers permission requests and gives the read criteria of types and members.
    /// </summary>
    public interface ISelectDataSecurity : IRequestSecurity, ISecurityCriteriaProvider2 {
        IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests);
    }
    public interface IRequestSecurityStrategy : ISecurityStrategyBase, IRequestSecurity {
        IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests);
    }
    /// <summary>
    /// A security strategy with users and roles.
    /// </summary>
    public interface ISecurityComplex {
        Type RoleType { get; }
    }
    public class CurrentUserDeletedEventArgs : EventArgs {
        public CurrentUserDeletedEventArgs(string userName) {
            UserName = userName;
        }
        public string UserName { get; private set; }
    }
    /// <summary>
    /// Lets a handler add or replace request processors before they are used.
    /// </summary>
    public class CustomizeRequestProcessorsEventArgs : EventArgs {
        public CustomizeRequestProcessorsEventArgs(IDictionary<Type, IPermissionRequestProcessor> processors, IPermissionDictionary permissionDictionary) {
            Processors = processors;
            PermissionDictionary = permissionDictionary;
        }
        public IDictionary<Type, IPermissionRequestProcessor> Processors { get; private set; }
        public IPermissionDictionary PermissionDictionary { get; private set; }
        public IPermissionDictionary Permissions { get { return PermissionDictionary; } }
    }
}
