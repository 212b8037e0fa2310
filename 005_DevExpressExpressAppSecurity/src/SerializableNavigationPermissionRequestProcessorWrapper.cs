/*
 * Turns a serializable navigation request, which names its target object by a handle string, into
 * a NavigationPermissionRequest. The new request is bound to the object space given at
 * construction and passed to the wrapped processor. A null or empty handle gives a null target
 * object, and a request of any other type fails at the cast.
 */
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security {
	public class SerializableNavigationPermissionRequestProcessorWrapper : IPermissionRequestProcessor {
		private IPermissionRequestProcessor requestProcessor;
		private IObjectSpace objectSpace;
		public SerializableNavigationPermissionRequestProcessorWrapper(IPermissionRequestProcessor requestProcessor, IObjectSpace objectSpace) {
			Guard.ArgumentNotNull(requestProcessor, "requestProcessor");
			Guard.ArgumentNotNull(objectSpace, "objectSpace");
			this.requestProcessor = requestProcessor;
			this.objectSpace = objectSpace;
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
			var request = (SerializableNavigationPermissionRequest)permissionRequest;
			object targetObject = string.IsNullOrEmpty(request.TargetObjectHandle) ? null : objectSpace.GetObjectByHandle(request.TargetObjectHandle);
			var navigatePermissionRequest = new NavigationPermissionRequest(request.ItemPath, request.ObjectType, targetObject, objectSpace);
			return requestProcessor.IsGranted(navigatePermissionRequest);
		}
	}
}
