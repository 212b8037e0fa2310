/*
 * Turns client-side permission requests into ServerPermissionRequest objects and passes them to an
 * inner processor. Types that are not secured are granted immediately. Read checks on a member of
 * an object first consult the adapter facade's cached answer. Otherwise the target object is
 * mapped to its real object and object space through the adapter facade. That mapping is memoized
 * per object space and per object for the wrapper's lifetime. A SecurityExpressionEvaluator is
 * reused while it is bound to the same object space the request runs in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using DevExpress.ExpressApp.Utils;
using DevExpress.Data.Utils.ServiceModel;
namespace DevExpress.ExpressApp.Security {
	[DXHelpExclude(true)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PermissionRequestProcessorWrapper : IPermissionRequestProcessor {
		private IPermissionRequestProcessor requestProcessor;
		private IObjectSpace objectSpace;
		private IAdapterFacade adapterFacade;
		private SecurityExpressionEvaluator expressionEvaluator;
		/// <summary>
		/// Maps an object space to a map of target object to its resolved real object and object
		/// space, so GetRealObject runs at most once per pair.
		/// </summary>
		private Dictionary<object, Dictionary<object, RealObjectContainer>> realObjectDictionary = new Dictionary<object, Dictionary<object, RealObjectContainer>>();
#pragma warning disable 618
		public PermissionRequestProcessorWrapper(IPermissionRequestProcessor requestProcessor, IObjectSpace objectSpace, IAdapterFacade adapterFacade) {
			Guard.ArgumentNotNull(requestProcessor, "requestProcessor");
			Guard.ArgumentNotNull(adapterFacade, "adapterFacade");
			this.requestProcessor = requestProcessor;
			this.objectSpace = objectSpace;
			this.adapterFacade = adapterFacade;
		}
		/// <summary>
		/// Returns the owning ObjectView's object type only when the requested type is not
		/// assignable from it. Otherwise it returns null. Example: a check on a detail type made
		/// from a view of a different type yields the view type.
		/// </summary>
		private Type GetAssociatedType(IObjectSpace objectSpace, Type type) {
			BaseObjectSpace castedObjectSpace = objectSpace as BaseObjectSpace;
			if(castedObjectSpace != null) {
				ObjectView ownerView = castedObjectSpace.Owner as ObjectView;
				if(ownerView != null) {
					Type viewObjectType = ownerView.ObjectTypeInfo != null ? ownerView.ObjectTypeInfo.Type : null;
					if(viewObjectType != null && !type.IsAssignableFrom(viewObjectType)) {
						return viewObjectType;
					}
				}
			}
			return null;
		}
		private bool TryGetResultInCache(object targetObject, string memberName, out bool isGrantedResult) {
			bool result = false;
			isGrantedResult = false;
			// Without a target object and a member name there is no per-member cache entry, so the
			// method reports no hit and leaves the answer false.
			if(targetObject != null && !string.IsNullOrEmpty(memberName)) {
				result = adapterFacade.TryGetIsGrantedCache(targetObject, memberName, out isGrantedResult);
			}
			return result;
		}
		public bool IsGranted(IPermissionRequest permissionRequest) {
			Guard.ArgumentNotNull(permissionRequest, "permissionRequest");
			// The direct cast requires the concrete PermissionRequest; any other
			// IPermissionRequest implementation throws InvalidCastException here.
			PermissionRequest castedPermissionRequest = (PermissionRequest)permissionRequest;
			bool result = !SecurityStrategy.IsSecuredType(castedPermissionRequest.ObjectType);
			if(!result) {
				// Only Read requests may use the cache; every other operation, and any Read that
				// misses the cache, goes through full evaluation.
				if(castedPermissionRequest.Operation != "Read" || !TryGetResultInCache(castedPermissionRequest.TargetObject, castedPermissionRequest.MemberName, out result)) {
					object realObject = null;
					// The request's own object space takes precedence over the one given to the
					// constructor.
					IObjectSpace ctxObjectSpace = castedPermissionRequest.ObjectSpace != null ? castedPermissionRequest.ObjectSpace : objectSpace;
					Type associatedType = GetAssociatedType(ctxObjectSpace, castedPermissionRequest.ObjectType);
					// New objects are not resolved, so realObject stays null and the server
					// request carries no target object.
					if(ctxObjectSpace != null && castedPermissionRequest.TargetObject != null && !ctxObjectSpace.IsNewObject(castedPermissionRequest.TargetObject)) {
						realObject = castedPermissionRequest.TargetObject;
						// IObjectRecord instances are passed through as they are, without
						// resolving a real object.
						if(!(realObject is IObjectRecord)) {
							Dictionary<object, RealObjectContainer> containerDictionary;
							RealObjectContainer objectContainer = null;
							if(!realObjectDictionary.TryGetValue(ctxObjectSpace, out containerDictionary)) {
								containerDictionary = new Dictionary<object, RealObjectContainer>();
								realObjectDictionary.Add(ctxObjectSpace, containerDictionary);
							}
							if(!containerDictionary.TryGetValue(realObject, out objectContainer)) {
								objectContainer = new RealObjectContainer();
								IObjectSpace realObjectSpace;
								objectContainer.RealObject = adapterFacade.GetRealObject(realObject, ctxObjectSpace, out realObjectSpace);
								objectContainer.RealObjectSpace = realObjectSpace;
								containerDictionary.Add(realObject, objectContainer);
							}
							// After resolution, both evaluation and the evaluator choice use the
							// real object space rather than the request's.
							ctxObjectSpace = objectContainer.RealObjectSpace;
							realObject = objectContainer.RealObject;
						}
					}
					// The evaluator is rebuilt when the object space changes or when the adapter
					// cannot handle it, so an unhandled object space never reuses an old
					// evaluator.
					if(expressionEvaluator == null || !adapterFacade.CanHandle(ctxObjectSpace) || expressionEvaluator.ObjectSpace != ctxObjectSpace) {
						expressionEvaluator = new SecurityExpressionEvaluator(ctxObjectSpace);
					}
					ServerPermissionRequest serverPermissionRequest = new ServerPermissionRequest(castedPermissionRequest.ObjectType, associatedType, realObject, castedPermissionRequest.MemberName, castedPermissionRequest.Operation, expressionEvaluator);
					// The final verdict comes entirely from the inner processor.
					result = requestProcessor.IsGranted(serverPermissionRequest);
				}
			}
			return result;
		}
		/// <summary>
		/// Holds one resolved pair, the real object and the object space it lives in, as returned
		/// together by GetRealObject.
		/// </summary>
		private class RealObjectContainer {
			public IObjectSpace RealObjectSpace { get; set; }
			public object RealObject { get; set; }
		}
	}
}
