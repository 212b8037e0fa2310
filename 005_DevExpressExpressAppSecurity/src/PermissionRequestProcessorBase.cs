/*
 * Adapts the untyped request-processor contract to a typed abstract IsGranted: a null request, or
 * one of another type, is denied without reaching the subclass.
 */
namespace DevExpress.ExpressApp.Security {
	public abstract class PermissionRequestProcessorBase<ProcessorPermissionRequestType> : IPermissionRequestProcessor where ProcessorPermissionRequestType : class, IPermissionRequest {
		public abstract bool IsGranted(ProcessorPermissionRequestType permissionRequest);
		bool IPermissionRequestProcessor.IsGranted(IPermissionRequest permissionRequest) {
			var castedRequest = permissionRequest as ProcessorPermissionRequestType;
			return castedRequest != null && IsGranted(castedRequest);
		}
	}
}
