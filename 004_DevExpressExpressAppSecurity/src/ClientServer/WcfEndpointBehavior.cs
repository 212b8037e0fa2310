/*
 * Endpoint behavior that places a WcfClientMessageInspector on the client runtime and passes logon
 * parameter providers on to it. The inspector exists only after WCF calls ApplyClientBehavior, so
 * SetLogonParameter must come after that.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
namespace DevExpress.ExpressApp.Security.ClientServer {
	class WcfEndpointBehavior : IEndpointBehavior {
		private WcfClientMessageInspector inspector;
		/// <summary>
		/// The flag becomes the inspector's session mode. True sends the header only with the next
		/// request, and false sends it with every request.
		/// </summary>
		public void SetLogonParameter(Func<object> logonParameterProvider, bool onlyForNextRequest) {
			this.inspector.SetLogonParameters(logonParameterProvider, onlyForNextRequest);
		}
		#region IEndpointBehavior Members
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
			inspector = new WcfClientMessageInspector();
			// Mono's ClientRuntime lacks ClientMessageInspectors (NotImplementedException); its MessageInspectors runs the inspector alike.
			try { clientRuntime.ClientMessageInspectors.Add(inspector); } catch(NotImplementedException) { clientRuntime.MessageInspectors.Add(inspector); }
		}
		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
		public void Validate(ServiceEndpoint endpoint) { }
		#endregion
	}
}
