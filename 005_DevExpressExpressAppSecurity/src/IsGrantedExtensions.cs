/*
 * Adds Read, Write, Delete, Create and Navigate checks to SecurityStrategy as extension methods.
 * Each one turns its arguments into a PermissionRequest or NavigationPermissionRequest and hands
 * it to one of the strategy's own IsGranted overloads. Every operation comes in three flavours:
 * plain for the current logon, ByUser and ByRole, and the flavour picks which IsGranted overload
 * is called. Within a flavour, overloads check a whole type or member, an object found by key, or
 * an object already in hand, and the generic forms only substitute typeof(T). Key- and
 * object-based Read, Write and Delete checks go through two private IsGranted helpers, always with
 * the strategy's LogonObjectSpace.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Security {
    /// <summary>
    /// The class keeps no state of its own, so each result depends only on the arguments and on
    /// what the strategy's LogonObjectSpace, AdapterFacade and IsGranted overloads hold at call
    /// time.
    /// </summary>
    public static class IsGrantedExtensions {
        /// <summary>
        /// Turns a key into an object and checks one operation on it. The object is loaded from the
        /// real object space that AdapterFacade maps objectSpace to, but the request itself carries
        /// the passed objectSpace. Example: CanReadByUser&lt;Order&gt;(user, 5, "Name") arrives
        /// here with targetUser=user, targetRole=null, type=Order, operation "Read" and key 5, and
        /// ends in security.IsGranted(request, user).
        /// </summary>
        static bool IsGranted(this SecurityStrategy security, IPermissionPolicyUser targetUser, IPermissionPolicyRole targetRole, Type type, String operation, IObjectSpace objectSpace, Object targetObjectKey, String memberName = null) {
            // Both arguments are checked before anything is resolved or loaded, so a null object
            // space or key stops here and never reaches GetObjectByKey.
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Guard.ArgumentNotNull(targetObjectKey, "targetObjectKey");
            IObjectSpace targetObjectSpace = security.AdapterFacade.GetRealObjectSpace(objectSpace);
            object targetObject = targetObjectSpace.GetObjectByKey(type, targetObjectKey);
            PermissionRequest permissionRequest = new PermissionRequest(objectSpace, type, operation, targetObject, memberName);
            // The user is tested first, so if both targets were set the role would be ignored.
            // With both null, the strategy's single-argument overload decides for the current
            // logon. Public callers set at most one of the two.
            if(targetUser != null)
                return security.IsGranted(permissionRequest, targetUser);
            if(targetRole != null)
                return security.IsGranted(permissionRequest, targetRole);
            return security.IsGranted(permissionRequest);
        }
        /// <summary>
        /// Same dispatch as the key-based helper, but the caller already holds the object, so
        /// nothing is loaded. The request type is the object's runtime type, so a subclass instance
        /// is checked as that subclass and not as a declared base type.
        /// </summary>
        static bool IsGranted(this SecurityStrategy security, IPermissionPolicyUser targetUser, IPermissionPolicyRole targetRole, String operation, IObjectSpace objectSpace, Object targetObject, String memberName = null) {
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Guard.ArgumentNotNull(targetObject, "targetObject");
            Type type = targetObject.GetType();
            PermissionRequest permissionRequest = new PermissionRequest(objectSpace, type, operation, targetObject, memberName);
            if(targetUser != null)
                return security.IsGranted(permissionRequest, targetUser);
            if(targetRole != null)
                return security.IsGranted(permissionRequest, targetRole);
            return security.IsGranted(permissionRequest);
        }

        #region CanRead

        /// <summary>
        /// Type-level check: the request carries no object space and no object. It asks about
        /// memberName when one is given and about the type as a whole when memberName is null.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Read", memberName));
        }
        public static bool CanRead<T>(this SecurityStrategy security, String memberName = null) {
            return CanRead(security, typeof(T), memberName);
        }
        /// <summary>
        /// A call with a string second argument and no member name binds to the (Type, String)
        /// overload above, because string is a closer match than Object. Such a call becomes a
        /// member check, not a key lookup. The same holds for the ByUser and ByRole forms and for
        /// every Write overload.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, null, null, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanRead<T>(this SecurityStrategy security, Object targetObjectKey, String memberName = null) {
            return CanRead(security, typeof(T), targetObjectKey, memberName);
        }
        /// <summary>
        /// The parameter is declared as Object, so passing a Type binds to the Type overloads
        /// instead. Any other instance is checked as itself through the object-based helper.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, Object targetObject, String memberName = null) {
            return IsGranted(security, null, null, "Read", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// Builds the same type-level request as CanRead, but it is evaluated for targetUser
        /// through the strategy's user overload instead of for the logon.
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Read", memberName), targetUser);
        }
        public static bool CanReadByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, String memberName = null) {
            return CanReadByUser(security, targetUser, typeof(T), memberName);
        }
        /// <summary>
        /// The key is still resolved in the logon's object space, even though the permissions
        /// checked are those of targetUser.
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, targetUser, null, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanReadByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObjectKey, String memberName = null) {
            return CanReadByUser(security, targetUser, typeof(T), targetObjectKey, memberName);
        }
        /// <summary>
        /// The object is used as given, and the request names LogonObjectSpace whether or not the
        /// object came from it.
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObject, String memberName = null) {
            return IsGranted(security, targetUser, null, "Read", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// Role counterpart of CanReadByUser: it builds the identical request and sends it to the
        /// strategy's role overload.
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Read", memberName), targetRole);
        }
        public static bool CanReadByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, String memberName = null) {
            return CanReadByRole(security, targetRole, typeof(T), memberName);
        }
        /// <summary>
        /// Resolves the key through the logon's object space and evaluates the request for
        /// targetRole only.
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, null, targetRole, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanReadByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObjectKey, String memberName = null) {
            return CanReadByRole(security, targetRole, typeof(T), targetObjectKey, memberName);
        }
        /// <summary>
        /// Checks the object's runtime type for targetRole, with no lookup.
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObject, String memberName = null) {
            return IsGranted(security, null, targetRole, "Read", security.LogonObjectSpace, targetObject, memberName);
        }

        #endregion

        #region CanWrite

        /// <summary>
        /// Same shape as CanRead with the operation string "Write". A null memberName asks about
        /// writing the type as a whole.
        /// </summary>
        public static bool CanWrite(this SecurityStrategy security, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Write", memberName));
        }
        public static bool CanWrite<T>(this SecurityStrategy security, String memberName = null) {
            return CanWrite(security, typeof(T), memberName);
        }
        /// <summary>
        /// Resolves the key through LogonObjectSpace via the key-based helper, then checks Write on
        /// the loaded object.
        /// </summary>
        public static bool CanWrite(this SecurityStrategy security, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, null, null, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWrite<T>(this SecurityStrategy security, Object targetObjectKey, String memberName = null) {
            return CanWrite(security, typeof(T), targetObjectKey, memberName);
        }
        /// <summary>
        /// The runtime type of targetObject decides which type's Write rules apply.
        /// </summary>
        public static bool CanWrite(this SecurityStrategy security, Object targetObject, String memberName = null) {
            return IsGranted(security, null, null, "Write", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// Type-level Write request, evaluated for targetUser.
        /// </summary>
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Write", memberName), targetUser);
        }
        public static bool CanWriteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, String memberName = null) {
            return CanWriteByUser(security, targetUser, typeof(T), memberName);
        }
        /// <summary>
        /// Key lookup happens in the logon's object space; only the permission evaluation uses
        /// targetUser.
        /// </summary>
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, targetUser, null, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWriteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObjectKey, String memberName = null) {
            return CanWriteByUser(security, targetUser, typeof(T), targetObjectKey, memberName);
        }
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObject, String memberName = null) {
            return IsGranted(security, targetUser, null, "Write", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// Type-level Write request, evaluated for targetRole.
        /// </summary>
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, String memberName = null) {
            return security.IsGranted(new PermissionRequest(type, "Write", memberName), targetRole);
        }
        public static bool CanWriteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, String memberName = null) {
            return CanWriteByRole(security, targetRole, typeof(T), memberName);
        }
        /// <summary>
        /// Key lookup uses the logon's object space, and the evaluation uses targetRole.
        /// </summary>
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, Object targetObjectKey, String memberName = null) {
            return IsGranted(security, null, targetRole, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWriteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObjectKey, String memberName = null) {
            return CanWriteByRole(security, targetRole, typeof(T), targetObjectKey, memberName);
        }
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObject, String memberName = null) {
            return IsGranted(security, null, targetRole, "Write", security.LogonObjectSpace, targetObject, memberName);
        }

        #endregion

        #region CanDelete

        /// <summary>
        /// Delete has no member-level form: every Delete overload passes null as memberName, so
        /// only a type or a whole object is checked.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Delete", null));
        }
        public static bool CanDelete<T>(this SecurityStrategy security) {
            return CanDelete(security, typeof(T));
        }
        /// <summary>
        /// With no memberName parameter, a string key binds here as the key, unlike the Read and
        /// Write overloads.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, Type type, Object targetObjectKey) {
            return IsGranted(security, null, null, type, "Delete", security.LogonObjectSpace, targetObjectKey, null);
        }
        public static bool CanDelete<T>(this SecurityStrategy security, Object targetObjectKey) {
            return CanDelete(security, typeof(T), targetObjectKey);
        }
        /// <summary>
        /// A Type argument binds to CanDelete(security, Type) instead. Any other object is checked
        /// by its runtime type without a lookup.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, Object targetObject) {
            return IsGranted(security, null, null, "Delete", security.LogonObjectSpace, targetObject, null);
        }

        /// <summary>
        /// Type-level Delete request, evaluated for targetUser.
        /// </summary>
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Delete", null), targetUser);
        }
        public static bool CanDeleteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser) {
            return CanDeleteByUser(security, targetUser, typeof(T));
        }
        /// <summary>
        /// The key is resolved in the logon's object space before Delete is checked for targetUser.
        /// </summary>
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, Object targetObjectKey) {
            return IsGranted(security, targetUser, null, type, "Delete", security.LogonObjectSpace, targetObjectKey, null);
        }
        public static bool CanDeleteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObjectKey) {
            return CanDeleteByUser(security, targetUser, typeof(T), targetObjectKey);
        }
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Object targetObject) {
            return IsGranted(security, targetUser, null, "Delete", security.LogonObjectSpace, targetObject, null);
        }

        /// <summary>
        /// Type-level Delete request, evaluated for targetRole.
        /// </summary>
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Delete", null), targetRole);
        }
        public static bool CanDeleteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole) {
            return CanDeleteByRole(security, targetRole, typeof(T));
        }
        /// <summary>
        /// The key is resolved in the logon's object space before Delete is checked for targetRole.
        /// </summary>
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, Object targetObjectKey) {
            return IsGranted(security, null, targetRole, type, "Delete", security.LogonObjectSpace, targetObjectKey, null);
        }
        public static bool CanDeleteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObjectKey) {
            return CanDeleteByRole(security, targetRole, typeof(T), targetObjectKey);
        }
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Object targetObject) {
            return IsGranted(security, null, targetRole, "Delete", security.LogonObjectSpace, targetObject, null);
        }

        #endregion

        #region CanCreate

        /// <summary>
        /// Create has only type-level overloads: there is no key or object form, and the request
        /// carries just the type and a null member.
        /// </summary>
        public static bool CanCreate(this SecurityStrategy security, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Create", null));
        }
        public static bool CanCreate<T>(this SecurityStrategy security) {
            return CanCreate(security, typeof(T));
        }

        /// <summary>
        /// Same Create request, evaluated for targetUser.
        /// </summary>
        public static bool CanCreateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Create", null), targetUser);
        }
        public static bool CanCreateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser) {
            return CanCreateByUser(security, targetUser, typeof(T));
        }

        /// <summary>
        /// Same Create request, evaluated for targetRole.
        /// </summary>
        public static bool CanCreateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type) {
            return security.IsGranted(new PermissionRequest(type, "Create", null), targetRole);
        }
        public static bool CanCreateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole) {
            return CanCreateByRole(security, targetRole, typeof(T));
        }

        #endregion

        #region CanNavigate

        /// <summary>
        /// Navigation uses NavigationPermissionRequest and takes no operation string. type defaults
        /// to null, so CanNavigate(security, path) checks the item path alone, while the generic
        /// form supplies typeof(T).
        /// </summary>
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, Type type = null) {
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type));
        }
        public static bool CanNavigate<T>(this SecurityStrategy security, string itemPath) {
            return CanNavigate(security, itemPath, typeof(T));
        }
        /// <summary>
        /// Follows the helper's pattern inline: the object is loaded through the real object space
        /// that AdapterFacade gives for LogonObjectSpace, while the request is built with
        /// LogonObjectSpace itself.
        /// </summary>
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, Type type, object targetObjectKey) {
            var targetObjectSpace = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = targetObjectSpace.GetObjectByKey(type, targetObjectKey);
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace));
        }
        public static bool CanNavigate<T>(this SecurityStrategy security, string itemPath, object targetObjectKey) {
            return CanNavigate(security, itemPath, typeof(T), targetObjectKey);
        }
        /// <summary>
        /// A Type argument binds to the (string, Type) overload instead. The type here is the
        /// runtime type of targetObject, so a null targetObject throws NullReferenceException at
        /// GetType.
        /// </summary>
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, object targetObject) {
            var type = targetObject.GetType();
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace));
        }

        /// <summary>
        /// Path-only or path-and-type navigation check, evaluated for targetUser.
        /// </summary>
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, Type type = null) {
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type), targetUser);
        }
        public static bool CanNavigateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath) {
            return CanNavigateByUser(security, targetUser, itemPath, typeof(T));
        }
        /// <summary>
        /// The key is resolved in the logon's object space, and the navigation request is evaluated
        /// for targetUser.
        /// </summary>
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, Type type, object targetObjectKey) {
            var targetObjectSpace = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = targetObjectSpace.GetObjectByKey(type, targetObjectKey);
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetUser);
        }
        public static bool CanNavigateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, object targetObjectKey) {
            return CanNavigateByUser(security, targetUser, itemPath, typeof(T), targetObjectKey);
        }
        /// <summary>
        /// Uses the object's runtime type, with no lookup, and evaluates for targetUser.
        /// </summary>
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, object targetObject) {
            var type = targetObject.GetType();
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetUser);
        }

        /// <summary>
        /// Path-only or path-and-type navigation check, evaluated for targetRole.
        /// </summary>
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, Type type = null) {
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type), targetRole);
        }
        public static bool CanNavigateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath) {
            return CanNavigateByRole(security, targetRole, itemPath, typeof(T));
        }
        /// <summary>
        /// The key is resolved in the logon's object space, and the navigation request is evaluated
        /// for targetRole.
        /// </summary>
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, Type type, object targetObjectKey) {
            var targetObjectSpace = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = targetObjectSpace.GetObjectByKey(type, targetObjectKey);
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetRole);
        }
        public static bool CanNavigateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, object targetObjectKey) {
            return CanNavigateByRole(security, targetRole, itemPath, typeof(T), targetObjectKey);
        }
        /// <summary>
        /// Uses the object's runtime type, with no lookup, and evaluates for targetRole.
        /// </summary>
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, object targetObject) {
            var type = targetObject.GetType();
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetRole);
        }

        #endregion
    }
}
