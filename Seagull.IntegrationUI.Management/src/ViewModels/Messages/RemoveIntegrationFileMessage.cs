using System.Linq;
using Seagull.IntegrationUI.Management.Models;

namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    /// <summary>
    /// Message for removing IntegrationFileViewModel objects from the
    /// containing collection.
    /// </summary>
    public class RemoveIntegrationFileMessage
    {
        #region constructor
        /// <summary>
        /// Initializes an instance of the RemoveIntegrationFileMessage class.
        /// </summary>
        /// <param name="integrationFileViewModel"></param>
        public RemoveIntegrationFileMessage(IntegrationFileViewModel integrationFileViewModel)
        {
            // The message carries the view model that the receiving collection should remove.
            this.IntegrationFileViewModel = integrationFileViewModel;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the IntegrationFile model.
        /// </summary>
        public IntegrationFileViewModel IntegrationFileViewModel { get; set; }
        #endregion
    }
}
