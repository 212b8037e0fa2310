/*
 * Adds the client's logon parameters to outgoing WCF requests as a message header named
 * "LogonParameters". In session mode the header is sent once and then withheld until
 * SetLogonParameters resets the flag. In the other mode it goes with every request.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security.ClientServer {
	class WcfClientMessageInspector : IClientMessageInspector {
		private bool isSessionMode;
		private bool logonParameterSent;
		private Func<object> logonParametersProvider;
		public void SetLogonParameters(Func<object> logonParametersProvider, bool isSessionMode) {
			Guard.ArgumentNotNull(logonParametersProvider, "logonParametersProvider");
			this.isSessionMode = isSessionMode;
			this.logonParametersProvider = logonParametersProvider;
			this.logonParameterSent = false;
		}
		#region IClientMessageInspector Members
		public void AfterReceiveReply(ref Message reply, object correlationState) { }
		public object BeforeSendRequest(ref Message request, IClientChannel channel) {
			// Until SetLogonParameters is called, the provider is null and requests pass through
			// unchanged.
			if(logonParametersProvider != null && !logonParameterSent) {
				// The provider runs each time a header is built, so it yields the value current at
				// send time.
				object logonParameter = logonParametersProvider();
				request.Headers.Add(MessageHeader.CreateHeader("LogonParameters", "http://tempuri.org", logonParameter));
				this.logonParameterSent = isSessionMode;
			}
			return null;
		}
		#endregion
	}
}
