namespace BarTender.Services.Integrations
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    using Seagull.Services.Integration.Contracts;

    /// <summary>
    /// A wcf client of the Integration Service.
    /// </summary>
    internal class IntegrationAutomationServiceWebClient : WebChannelFactory<IIntegrationAutomationService>, IIntegrationAutomationService, IDisposable
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseAddress">The Url endpoint address of the service to connect with.</param>
        public IntegrationAutomationServiceWebClient(Uri baseAddress)
            : base(baseAddress)
        {
            // Create a new channel to execute the service operations on.
            _channel = CreateChannel();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpoint configuration name to look for in the caller's app.config file.</param>
        public IntegrationAutomationServiceWebClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
            // Create a new channel to execute the service operations on.
            _channel = CreateChannel();
        }
        #endregion Constructors

        /// <summary>
        /// Executes an Engine operation.
        /// </summary>
        /// <param name="request">An instance of ExecuteActionRequest containing the data necessary 
        /// to execute the operation.</param>
        /// <returns>An instance of ExecuteActionResponse containing the result of the operation.</returns>
        public ExecuteActionResponse ExecuteAction(ExecuteActionRequest request)
        {
            // All calls go through the single channel created in the constructor.
            return _channel.ExecuteAction(request);
        }

        /// <summary>
        /// Cleans up any resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            // Close can throw; in that case success stays false and the finally block aborts the
            // channel, so resources are always released.
            bool success = false;
            try
            {
                // A faulted channel cannot be closed cleanly, so it goes straight to Abort.
                if (State != CommunicationState.Faulted)
                {
                    Close();
                    success = true;
                }
            }
            finally
            {
                if (!success)
                {
                    this.Abort();
                }
            }
        }

        #region Private Members

        /// <summary>
        /// The service channel being used for sending requests.
        /// </summary>
        private IIntegrationAutomationService _channel;

        #endregion
    }
}
