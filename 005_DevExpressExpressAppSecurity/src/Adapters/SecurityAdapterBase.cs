/*
 * Answers IsGranted questions for objects of one object space and remembers each answer by request
 * key. On a cache miss, RealObjectSecurityAdapterBase resolves the object in the space that
 * GetRealObjectSpace supplies. It then asks the given IRequestSecurity through a
 * ServerPermissionRequest and stores the result. SecurityAdapterDictionaryEntryLifetimeManager
 * removes an adapter from a scope-keyed dictionary when its object space refreshes, rolls back or
 * is disposed, so later lookups by that key no longer find the adapter or its cached answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Security.Adapters {
    [System.ComponentModel.DXHelpExcludeAttribute(true)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public interface ISecurityAdapter {
        bool IsGranted(IRequestSecurity requestSecurity, IObjectSpace objectSpace, Type objectType, object targetObject, string memberName, string operation, out bool handled);
    }
    public abstract class SecurityAdapterBase : ISecurityAdapter {
        /// <summary>
        /// Keyed by IsGrantedAdapterHelper.GetRequestHashCode, so requests with the same type,
        /// operation, object handle and member reuse one answer.
        /// </summary>
        protected IDictionary<string, bool> requestCache = new Dictionary<string, bool>();
        public abstract bool IsGranted(IRequestSecurity requestSecurity, IObjectSpace objectSpace, Type objectType, object targetObject, string memberName, string operation, out bool handled);
        public virtual bool IsObjectMarkedDeleted(object targetObject) {
            return false;
        }
    }
    public abstract class RealObjectSecurityAdapterBase : SecurityAdapterBase, ISupportPermissions, IRealObjectProvider {
        public IPermissionDictionary PermissionDictionary {
            get;
            set;
        }
        public abstract IObjectSpace GetRealObjectSpace(IObjectSpace objectSpace);
        /// <summary>
        /// Returns null when the fetched object is deleted in realObjectSpace, so the permission
        /// check then runs without an object.
        /// </summary>
        public object GetRealObject(object targetObject, IObjectSpace realObjectSpace) {
            Guard.ArgumentNotNull(realObjectSpace, "realObjectSpace");
            object ret = realObjectSpace.GetObject(targetObject);
            if (realObjectSpace.IsDeletedObject(ret)) {
                ret = null;
            }
            return ret;
        }
        public override bool IsGranted(IRequestSecurity requestSecurity, IObjectSpace objectSpace, Type objectType, object targetObject, string memberName, string operation, out bool handled) {
            // A target from a different space is left to other handlers, while a null target
            // passes this check.
            if ((objectSpace == null) || ((targetObject != null) && !objectSpace.Contains(targetObject))) {
                handled = false;
                return false;
            }
            string requestHash = IsGrantedAdapterHelper.GetRequestHashCode(objectSpace, objectType, targetObject, memberName, operation);
            bool resultIsGrantedValue = false;
            if (!requestCache.TryGetValue(requestHash, out resultIsGrantedValue)) {
                object realObject = null;
                IObjectSpace realObjectSpace = objectSpace;
                // A new object is checked with a null object against the original space.
                if (!objectSpace.IsNewObject(targetObject)) {
                    realObject = targetObject;
                    // IObjectRecord instances are checked as they are, in the original space.
                    if (!(realObject is IObjectRecord)) { 
                        realObjectSpace = GetRealObjectSpace(objectSpace);
                        realObject = GetRealObject(targetObject, realObjectSpace);
                    }
                }
                // The evaluator is built on the space the object was resolved in.
                IPermissionRequest permissionRequest = new ServerPermissionRequest(objectType, realObject, memberName, operation, new SecurityExpressionEvaluator(realObjectSpace), PermissionDictionary);
                resultIsGrantedValue = requestSecurity.IsGranted(permissionRequest);
                // Only computed answers are cached; declined requests are neither cached nor
                // marked handled.
                requestCache.Add(requestHash, resultIsGrantedValue);
            }
            handled = true;
            return resultIsGrantedValue;
        }
    }
    /// <summary>
    /// Start must be called after construction to hook the object space's events; until then the
    /// entry is never removed.
    /// </summary>
    public class SecurityAdapterDictionaryEntryLifetimeManager {
        IObjectSpace objectSpace;
        int scopeKey;
        IDictionary<int, ISecurityAdapter> securityAdapterDictionary;
        internal void Start() {
            objectSpace.Refreshing += new EventHandler<System.ComponentModel.CancelEventArgs>(RemoveObject);
            objectSpace.RollingBack += new EventHandler<System.ComponentModel.CancelEventArgs>(RemoveObject);
            objectSpace.Disposed += new EventHandler(RemoveObject);
        }
        /// <summary>
        /// Both overloads ignore their arguments; there are two because Refreshing and RollingBack
        /// pass CancelEventArgs while Disposed passes plain EventArgs.
        /// </summary>
        void RemoveObject(object sender, System.ComponentModel.CancelEventArgs e) {
            securityAdapterDictionary.Remove(scopeKey);
        }
        void RemoveObject(object sender, EventArgs e) {
            securityAdapterDictionary.Remove(scopeKey);
        }
        public SecurityAdapterDictionaryEntryLifetimeManager(IObjectSpace objectSpace, int scopeKey, IDictionary<int, ISecurityAdapter> securityAdapterDictionary) {
            this.objectSpace = objectSpace;
            this.scopeKey = scopeKey;
            this.securityAdapterDictionary = securityAdapterDictionary;
        }
    }
}
