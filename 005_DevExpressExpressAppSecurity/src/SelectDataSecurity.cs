/*
 * Decides permission requests by routing each one to the processor registered for its runtime
 * type, and caches the results per request. Filter criteria come from the processor registered for
 * ServerPermissionRequest, when that processor can supply criteria. Administrator status is worked
 * out once, through an AdministrativePermissionRequest, and then kept. When it is true, every
 * request is granted and no criteria are returned. The result cache and the administrator flag
 * live as long as the instance, and nothing here resets them.
 */
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
namespace DevExpress.ExpressApp.Security {
    public class SelectDataSecurity : ISelectDataSecurity, IRequestSecurity, ISecurityCriteriaProvider2, ISupportOptimizedPermissionRequestProcessor, IObjectSpaceLink {
        /// <summary>
        /// Lookups use request.GetType(), so each concrete request type needs its own entry.
        /// </summary>
        readonly IDictionary<Type, IPermissionRequestProcessor> processors;
        private bool useOptimizedPermissionRequestProcessor;
        bool ISupportOptimizedPermissionRequestProcessor.UseOptimizedPermissionRequestProcessor {
            get { return useOptimizedPermissionRequestProcessor; }
        }
        public IObjectSpace ObjectSpace { get; set; }
        public SelectDataSecurity(IDictionary<Type, IPermissionRequestProcessor> processors)
            : this(processors, false) {
        }
        public SelectDataSecurity(IDictionary<Type, IPermissionRequestProcessor> processors, bool useOptimizedPermissionRequestProcessor)
            : this(processors, useOptimizedPermissionRequestProcessor, null) {
        }
        public SelectDataSecurity(IDictionary<Type, IPermissionRequestProcessor> processors, bool useOptimizedPermissionRequestProcessor, IObjectSpace objectSpace) {
            Guard.ArgumentNotNull(processors, "processors");
            this.processors = processors;
            this.useOptimizedPermissionRequestProcessor = useOptimizedPermissionRequestProcessor;
            ObjectSpace = objectSpace;
        }
        /// <summary>
        /// Keeps processor results so that a repeated request skips the processor. Nothing in this
        /// class clears it.
        /// </summary>
        RequestGrantedCache requestCache = new RequestGrantedCache();
        public IPermissionRequestProcessor GetRequestProcessor(Type requestType) {
            return GetRequestProcessor(requestType, processors);
        }
        /// <summary>
        /// A missing registration is an error rather than a denial: it throws KeyNotFoundException
        /// naming the request type.
        /// </summary>
        public static IPermissionRequestProcessor GetRequestProcessor(Type requestType, IDictionary<Type, IPermissionRequestProcessor> processors) {
            IPermissionRequestProcessor requestProcessor;
            if(!processors.TryGetValue(requestType, out requestProcessor)) {
                string message = string.Format("The request processor for '{0}' is not found.", requestType.FullName);
                throw new KeyNotFoundException(message);
            }
            return requestProcessor;
        }
        public bool IsRequestProcessorRegistered(Type requestType) {
            return processors.ContainsKey(requestType);
        }
        bool? isAdministrator;
        /// <summary>
        /// Uses IsGrantedCore instead of IsGranted, because IsGranted calls this method first and
        /// would recurse forever. Without a registered AdministrativePermissionRequest processor,
        /// the result is false without asking any processor.
        /// </summary>
        private bool IsAdministrator() {
            if(!isAdministrator.HasValue) {
                if(!processors.Keys.Contains(typeof(AdministrativePermissionRequest))) {
                    isAdministrator = false;
                }
                else {
                    isAdministrator = IsGrantedCore(new AdministrativePermissionRequest());
                }
            }
            return isAdministrator.Value;
        }
        public IList<string> GetObjectCriteria(System.Type type) {
            // The short-circuit runs before the processor lookup, so unsecured types and
            // administrators never need a ServerPermissionRequest processor, whose absence would
            // throw. A processor that cannot supply criteria yields an empty list, which means no
            // filter.
            if(!SecurityStrategy.IsSecuredType(type) || IsAdministrator()) {
                return new string[0];
            }
            IPermissionRequestProcessor processor = GetRequestProcessor(typeof(ServerPermissionRequest));
            if(processor is ISecurityCriteriaProvider2) {
                return ((ISecurityCriteriaProvider2)processor).GetObjectCriteria(type);
            }
            return new string[0];
        }
        public IList<string> GetMemberCriteria(System.Type type, string memberName) {
            if(!SecurityStrategy.IsSecuredType(type) || IsAdministrator()) {
                return new string[0];
            }
            IPermissionRequestProcessor processor = GetRequestProcessor(typeof(ServerPermissionRequest));
            if(processor is ISecurityCriteriaProvider2) {
                return ((ISecurityCriteriaProvider2)processor).GetMemberCriteria(type, memberName);
            }
            return new string[0];
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            // An administrator is granted everything before any processor is asked, so such
            // requests never reach the cache.
            bool isGranted = IsAdministrator();
            if(!isGranted) {
                isGranted = IsGrantedCore(permissionRequest);
            }
            return isGranted;
        }
        bool IsGrantedCore(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            bool isGranted = false;
            // The processor is chosen by the type of the inner request, and its result is
            // deliberately not cached, so each call asks the processor again.
            if(permissionRequest is NoCacheablePermissionRequest) {
                var request = ((NoCacheablePermissionRequest)permissionRequest).permissionRequest;
                isGranted = GetRequestProcessor(request.GetType()).IsGranted(request);
            }
            else if(!requestCache.TryGetValue(permissionRequest, out isGranted)) {
                isGranted = GetRequestProcessor(permissionRequest.GetType()).IsGranted(permissionRequest);
                requestCache.Set(permissionRequest, isGranted);
            }
            return isGranted;
        }
        public IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            Guard.ArgumentNotNull(permissionRequests, "permissionRequests");
            // The results keep the input order. A null element fails the check in IsGrantedCore,
            // except for an administrator, where it yields true.
            List<bool> result = new List<bool>(permissionRequests.Count);
            for(int i = 0; i < permissionRequests.Count; i++) {
                result.Add(IsGranted(permissionRequests[i]));
            }
            return result;
        }
    }
}
