/*
 * Turns a navigation request into a server permission check for the "Navigate" operation. The
 * check is made on the target type and object, with member name null, and is evaluated through the
 * request's object space. A request without a target type is granted outright. A request of any
 * other type fails at the cast.
 */
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security {
	public class RequestProcessorNavigationWrapper : IPermissionRequestProcessor {
		private IPermissionRequestProcessor permissionRequestProcessor;
		public RequestProcessorNavigationWrapper(IPermissionRequestProcessor permissionRequestProcessor) {
			Guard.ArgumentNotNull(permissionRequestProcessor, "permissionRequestProcessor");
			this.permissionRequestProcessor = permissionRequestProcessor;
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			var request = (NavigationPermissionRequest)permissionRequest;
			if(request.TargetType != null) {
				var serverRequest = new ServerPermissionRequest(request.TargetType, request.TargetObject, null, "Navigate", new SecurityExpressionEvaluator(request.ObjectSpace));
				return permissionRequestProcessor.IsGranted(serverRequest);
			}
			else {
				return true;
			}
		}
	}
}
