/*
 * A message whose only payload is a single Integration, held in a settable property that handlers
 * can read or replace.
 */
namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    using Seagull.IntegrationUI.Management.Models;


    public class SelectIntegrationMessage
    {
        #region Constructors

        public SelectIntegrationMessage(Integration integration)
        {
            Integration = integration;
        }

        #endregion Constructors
        #region Public Properties

        public Integration Integration { get; set; }

        #endregion Public Properties
    }
}
