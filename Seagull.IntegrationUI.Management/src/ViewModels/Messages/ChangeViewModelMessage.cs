/*
 * A message carrying a screen and its model collection; IntegrationServerCollectionViewModel
 * publishes it on every selection change, with a null screen when the selection is cleared.
 */
namespace Seagull.IntegrationUI.Management.ViewModels.Messages
{
    using Caliburn.Micro;

    using Seagull.IntegrationUI.Management.Models.Interfaces;

    public class ChangeViewModelMessage
    {
        #region Constructors

        public ChangeViewModelMessage(IScreen viewModel, IModelCollection modelCollection)
        {
            ViewModel = viewModel;
            ModelCollection = modelCollection;    
        }

        #endregion Constructors
        #region Public Properties

        public IScreen ViewModel { get; set; }
        public IModelCollection ModelCollection { get; set; }

        #endregion Public Properties
    }
}
