using System;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Integrations;
using Seagull.Services.Integration.Contracts;

namespace Seagull.Services.Integration.Server
{
    /// <summary>
    /// The automation service: runs the actions of an IntegrationActionRequest XML on this service
    /// and answers with the IntegrationActionResponse XML, waiting for the actions to end unless the
    /// request says not to.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class IntegrationAutomationService : IIntegrationAutomationService
    {
        private static Log _log = new Log();

        public ExecuteActionResponse ExecuteAction(ExecuteActionRequest request)
        {
            IntegrationActionRequest actionRequest;
            try
            {
                actionRequest = IntegrationActionRequest.FromXML(request.XML);
            }
            catch (Exception e)
            {
                _log.Error("The action request is not valid. Details: {0}", e.FlattenMessage());
                throw new FaultException(e.FlattenMessage());
            }

            var response = new IntegrationActionResponse { Version = "1.0", WaitStatus = WaitStatus.None };
            actionRequest.Run(response, new ActionContext(), true);
            if (actionRequest.WaitForResponse)
            {
                response.WaitStatus = actionRequest.Wait();
            }
            response = actionRequest.GetResponse(response) as IntegrationActionResponse;
            if (actionRequest.WaitForResponse)
            {
                // The response was filled while the actions ran: it takes the status they ended with.
                response.ActionStatus = actionRequest.Status;
            }
            if (string.IsNullOrEmpty(response.LastErrorMessage))
            {
                response.LastErrorMessage = actionRequest.LastErrorMessage;
            }

            return new ExecuteActionResponse
            {
                Status = (int)response.ActionStatus,
                WaitStatus = (int)response.WaitStatus,
                LastErrorMessage = response.LastErrorMessage,
                ResultXml = response.ToXml()
            };
        }
    }
}
