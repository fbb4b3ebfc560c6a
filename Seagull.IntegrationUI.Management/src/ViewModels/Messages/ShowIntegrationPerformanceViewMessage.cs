using Seagull.IntegrationUI.Management.Models;

namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    /// <summary>
    /// This message is fired when an IntegrationPerformanceView
    /// of a specific integration is requested.
    /// </summary>
    public class ShowIntegrationPerformanceViewMessage
    {
        /// <summary>
        /// The integration that you wish to view
        /// </summary>
        public Models.Integration Integration { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ShowIntegrationPerformanceViewMessage(Models.Integration integration)
        {
            // Stored as given. A null integration is not rejected here, so it reaches handlers as
            // null.
            Integration = integration;
        }
    }
}
