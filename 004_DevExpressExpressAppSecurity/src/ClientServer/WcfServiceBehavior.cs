/*
 * Configures a WCF service host in three ways: endpoints whose service type implements
 * IWcfXafDataServer get their service objects from a supplied delegate, all channel dispatchers
 * share one error handler, and the service runs in a chosen instance context mode.
 * WcfXafServiceHost adds this behavior to its description with its own GetInstance method as the
 * delegate.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace DevExpress.ExpressApp.Security.ClientServer {
    internal class WcfServiceBehavior : IServiceBehavior {
        private readonly InstanceContextMode contextMode;
        private readonly WcfErrorHandler wcfErrorHandler;
        private readonly Func<InstanceContext, Message, Object> instanceProvider;

        public WcfServiceBehavior(Func<InstanceContext, Message, Object> instanceProvider, InstanceContextMode contextMode) {
            this.contextMode = contextMode;
            this.instanceProvider = instanceProvider;
            this.wcfErrorHandler = new WcfErrorHandler();
        }
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) {
            // Replaces the InstanceContextMode declared by the service's ServiceBehaviorAttribute
            // with the mode passed to the constructor.
            var behavior = serviceDescription.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.InstanceContextMode = this.contextMode;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers) {
                // The same WcfErrorHandler instance is added to every channel dispatcher.
                dispatcher.ErrorHandlers.Add(wcfErrorHandler);

                foreach (var endpointDispatcher in dispatcher.Endpoints) {
                    // System endpoints, and endpoints whose service type does not implement
                    // IWcfXafDataServer, keep WCF's default instance provider.
                    if (!endpointDispatcher.IsSystemEndpoint && typeof(IWcfXafDataServer).IsAssignableFrom(endpointDispatcher.DispatchRuntime.Type)) {
                        endpointDispatcher.DispatchRuntime.InstanceProvider = new WcfInstanceProvider(this.instanceProvider);
                    }
                }
            }
        }
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {
        }
    }
}
