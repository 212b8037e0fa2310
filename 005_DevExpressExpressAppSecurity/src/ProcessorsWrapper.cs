/*
 * Routes a permission request to the processor registered for its runtime type. The processor is
 * chosen through SelectDataSecurity.GetRequestProcessor from a shared type-to-processor
 * dictionary, and the check is then handed to that processor.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Security {
    class ProcessorsWrapper : IPermissionRequestProcessor {
        /// <summary>
        /// Holds a reference to the caller's dictionary, not a copy. Entries added after
        /// construction, as CreateProcessors does, are therefore visible to later lookups.
        /// </summary>
        Dictionary<Type, IPermissionRequestProcessor> processors;
        public ProcessorsWrapper(Dictionary<Type, IPermissionRequestProcessor> processors) {
            Guard.ArgumentNotNull(processors, "processors");
            this.processors = processors;
        }
        public bool IsGranted(IPermissionRequest permissionRequest) {
            Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
            IPermissionRequestProcessor permissionRequestProcessor = SelectDataSecurity
                .GetRequestProcessor(permissionRequest.GetType(), processors);
            return permissionRequestProcessor.IsGranted(permissionRequest);
        }
    }
}
