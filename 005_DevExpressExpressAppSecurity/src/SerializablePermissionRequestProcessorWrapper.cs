/*
 * Turns a serializable request, which names its target object by a handle string, into a
 * ServerPermissionRequest. The new request carries the original object type, member name and
 * operation. An expression evaluator over the object space given at construction goes with it to
 * the wrapped processor. A null or empty handle gives a null target object, and other request
 * types fail at the cast.
 */
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security {
	public class SerializablePermissionRequestProcessorWrapper : IPermissionRequestProcessor {
		private IPermissionRequestProcessor requestProcessor;
		private IObjectSpace objectSpace;
		public SerializablePermissionRequestProcessorWrapper(IPermissionRequestProcessor requestProcessor, IObjectSpace objectSpace) {
			Guard.ArgumentNotNull(requestProcessor, "requestProcessor");
			Guard.ArgumentNotNull(objectSpace, "objectSpace");
			this.requestProcessor = requestProcessor;
			this.objectSpace = objectSpace;
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
			var request = (SerializablePermissionRequest)permissionRequest;
			object targetObject = string.IsNullOrEmpty(request.TargetObjectHandle) ? null : objectSpace.GetObjectByHandle(request.TargetObjectHandle);
			var serverPermissionRequest = new ServerPermissionRequest(request.ObjectType, targetObject, request.MemberName, request.Operation, new SecurityExpressionEvaluator(objectSpace));
			return requestProcessor.IsGranted(serverPermissionRequest);
		}
	}
}
