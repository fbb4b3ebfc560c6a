using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Seagull.Framework.Logging;

namespace Seagull.Framework.Services
{
    /// <summary>
    /// Service behavior (registered in config through ServiceErrorHandlerElement) that logs every
    /// unhandled service exception and sends it to the client as a fault carrying its message.
    /// </summary>
    public class ServiceErrorHandler : IErrorHandler, IServiceBehavior
    {
        private readonly Log _log = new Log();

        public bool HandleError(Exception error)
        {
            _log.Error("Unhandled service exception: {0}", error);
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Faults the service raised itself go to the client as they are.
            if (error is FaultException)
            {
                return;
            }
            MessageFault messageFault = MessageFault.CreateFault(new FaultCode("Receiver"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, messageFault, null);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher != null)
                {
                    dispatcher.ErrorHandlers.Add(this);
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
