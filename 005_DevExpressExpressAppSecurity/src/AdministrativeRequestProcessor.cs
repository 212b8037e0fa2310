/*
 * Answers administrative permission requests by looking for an administrator permission among the
 * given permissions; the request's own content is never read. Each constructor except the
 * dictionary one first turns its permission source into a dictionary through the extractor, so
 * every lookup takes the same path.
 */
using System.Collections.Generic;
using DevExpress.Persistent.Base;
namespace DevExpress.ExpressApp.Security {
    public class AdministrativeRequestProcessor : PermissionRequestProcessorBase<AdministrativePermissionRequest> {
        private IPermissionDictionary permissionDictionary;
        public AdministrativeRequestProcessor(IPermissionPolicyUser permissionProvider) : this(PermissionsExtractor.GetPermissionDictionary(permissionProvider)) { }
        public AdministrativeRequestProcessor(IOperationPermissionProvider permissionProvider) : this(PermissionsExtractor.GetPermissionDictionary(permissionProvider)) { }
        public AdministrativeRequestProcessor(IEnumerable<IOperationPermission> permissionProvider) : this(PermissionsExtractor.GetPermissionDictionary(permissionProvider)) { }
        public AdministrativeRequestProcessor(IPermissionDictionary permissionProvider) {
            this.permissionDictionary = permissionProvider;
        }
        public override bool IsGranted(AdministrativePermissionRequest permissionRequest) {
            // Granted when at least one administrator permission is present; an empty dictionary
            // means denied.
            return permissionDictionary.FindFirst<IsAdministratorPermission>() != null;
        }
    }
}
