/*
 * Sends an integration action request for execution and returns the parsed reply. The request is
 * serialized to XML, wrapped in an ExecuteActionRequest, passed to a client from
 * GetIntegrationAutomationServiceClient, and the ResultXml is parsed back. OnRun catches every
 * exception, including cancellation, and returns an error response instead.
 */
using System;
using System.Threading;
using Seagull.Framework.Extensions;

namespace BarTender.Services.Integrations
{
    public class ExecuteAction : IntegrationAutomationAction
    {
        public ExecuteAction()
		{
        }

        public ExecuteAction(IntegrationActionRequest request)
            : base(request)
        {
        }

        public ExecuteAction(string requestXml)
            : base(requestXml)
        {
        }

        protected override IntegrationActionResponse OnRun(CancellationToken cancelToken)
        {
            try
            {
                return Execute(Request, cancelToken);
            }
            catch (Exception err)
            {
                // A cancellation thrown by ThrowIfCancellationRequested is also caught here and
                // returned as an error response, not rethrown.
                return CreateErrorResponse(err.FlattenMessage(), Request);
            }
        }

        private IntegrationActionResponse Execute(IntegrationActionRequest request, CancellationToken cancelToken)
        {
            // A null request throws ArgumentException, which OnRun turns into an error response.
            if (request == null)
            {
                throw new ArgumentException("The Request property value must not be null or empty.");
            }

            cancelToken.ThrowIfCancellationRequested();

            return Execute(request.ToXML(), cancelToken);
        }

        private IntegrationActionResponse Execute(string integrationActionRequestXml, CancellationToken cancelToken)
        {
            // The client is disposed when the block exits, even if the call or the parsing throws.
            using (var executeActionClient = GetIntegrationAutomationServiceClient())
            {
                // This second check happens after the client is created, so a cancel that arrives
                // during that step still stops the remote call.
                cancelToken.ThrowIfCancellationRequested();

                var request = new Seagull.Services.Integration.Contracts.ExecuteActionRequest
                {
                    XML = integrationActionRequestXml
                };

                var response = executeActionClient.ExecuteAction(request);

                var integrationResponse = ActionResponse.FromXML<IntegrationActionResponse>(response.ResultXml);
                // The raw result XML is stored on the parsed response next to its parsed fields.
                integrationResponse.XML = response.ResultXml;
                return integrationResponse;
            }
        }
    }
}
