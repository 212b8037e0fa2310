/*
 * WCF error handler that turns every exception into a FaultException<ExceptionDetail> fault
 * message, so clients receive the exception details. HandleError returns false, so the error is
 * not reported as handled.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
namespace DevExpress.ExpressApp.Security.ClientServer {
	class WcfErrorHandler : IErrorHandler {
		public virtual bool HandleError(Exception error) {
			return false;
		}
		public virtual void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
			// A fault that already carries ExceptionDetail is reused. Any other exception is
			// wrapped, with its message as the fault reason.
			FaultException<ExceptionDetail> faultXpo = error as FaultException<ExceptionDetail>;
			if(faultXpo == null) {
				ExceptionDetail detail = new ExceptionDetail(error);
				faultXpo = new FaultException<ExceptionDetail>(detail, detail.Message);
			}
			MessageFault messageFault = faultXpo.CreateMessageFault();
			fault = Message.CreateMessage(version, messageFault, faultXpo.Action);
		}
	}
}
