/*
 * WCF instance provider that builds service instances through a supplied delegate, which receives
 * the incoming message, and disposes released instances that implement IDisposable.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Security.ClientServer {
	public class WcfInstanceProvider : IInstanceProvider {
		Func<InstanceContext, Message, object> instanceProvider;
		public WcfInstanceProvider(Func<InstanceContext, Message, object> instanceProvider) {
			Guard.ArgumentNotNull(instanceProvider, "instanceProvider");
			this.instanceProvider = instanceProvider;
		}
		/// <summary>
		/// Only the overload that receives the message can create instances. The overload without a
		/// message always throws.
		/// </summary>
		public object GetInstance(InstanceContext instanceContext) {
			throw new NotSupportedException();
		}
		public object GetInstance(InstanceContext instanceContext, Message message) {
			return instanceProvider(instanceContext, message);
		}
		public void ReleaseInstance(InstanceContext instanceContext, object instance) {
			IDisposable disposable = instance as IDisposable;
			if(disposable != null) {
				disposable.Dispose();
			}
		}
	}
}
