/*
 * Answers model operation requests from one IPermissionDictionary. Each constructor reduces its
 * source to that dictionary: a ready dictionary, a user, a permission provider or a plain
 * permission list.
 */
using System.Collections.Generic;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Security {
	public class ModelPermissionRequestProcessor : PermissionRequestProcessorBase<ModelOperationPermissionRequest> {
		private IPermissionDictionary permissionDictionary;
		public ModelPermissionRequestProcessor(IPermissionDictionary permissions) {
			permissionDictionary = permissions;
		}
		public ModelPermissionRequestProcessor(IPermissionPolicyUser permissionsProvider) {
			permissionDictionary = PermissionsExtractor.GetPermissionDictionary(permissionsProvider);
		}
		public ModelPermissionRequestProcessor(IOperationPermissionProvider permissionsProvider) {
			permissionDictionary = PermissionsExtractor.GetPermissionDictionary(permissionsProvider);
		}
		public ModelPermissionRequestProcessor(IEnumerable<IOperationPermission> permissionsProvider) {
			permissionDictionary = PermissionsExtractor.GetPermissionDictionary(permissionsProvider);
		}
		/// <summary>
		/// The request's contents are never read. The answer is true exactly when FindFirst finds a
		/// ModelOperationPermission, so it is the same for every request to one processor.
		/// </summary>
		public override bool IsGranted(ModelOperationPermissionRequest permissionRequest) {
			return permissionDictionary.FindFirst<ModelOperationPermission>() != null;
		}
	}
}
