using Caliburn.Micro;
using Ninject;
using Seagull.Framework.Logging;
using Seagull.Framework.Metadata.DataPortal;
using Seagull.IntegrationUI.Management.Models;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// Implements the IntegrationActionCollectionViewModel.
    /// </summary>
    public class IntegrationActionCollectionViewModel : Screen, Interfaces.ICollectionViewModel
    {
        #region constructor
        /// <summary>
        /// The injected collection is not stored; ModelCollection or IntegrationActionCollection
        /// must be set before the view shows data.
        /// </summary>
        [Inject]
        public IntegrationActionCollectionViewModel(
            IntegrationActionCollection integrationActionCollection)
        {
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the IModelCollection containing the ViewModel's data.
        /// </summary>
        public Models.Interfaces.IModelCollection ModelCollection
        {
            get { return _integrationActionCollection; }

            set
            {
                // Make sure that the value is an IntegrationActionCollection
                if (!(value is IntegrationActionCollection))
                {
                    // Values of any other type, including null, are ignored and no change is
                    // raised.
                    return;
                }

                if (value is IntegrationActionCollection)
                {
                    _integrationActionCollection
                        = value as IntegrationActionCollection;
                }

                // Notify that there was a change
                NotifyOfPropertyChange(() => this.ModelCollection);
                // The derived properties depend on the collection, so they are re-raised together
                // with it.
                NotifyOfPropertyChange(() => this.ShowRootIndentForActions);
                NotifyOfPropertyChange(() => this.IntegrationActionCollection);
                NotifyOfPropertyChange(() => this.StatusColumnWidth);
                NotifyOfPropertyChange(() => this.IsAnyActionDisabled);
            }
        }

        /// <summary>
        /// Gets the associated IntegrationActionCollection.
        /// </summary>
        public IntegrationActionCollection IntegrationActionCollection
        {
            get { return _integrationActionCollection; }
            set
            {
                _integrationActionCollection = value;
                NotifyOfPropertyChange(() => this.IntegrationActionCollection);
            }
        }



        /// <summary>
        /// Gets or sets whether the view should show the root indent
        /// of the ActionGroups.
        /// </summary>
        public bool ShowRootIndentForActions
        {
            get
            {
                // Check if any of the actions on this deployment are actionGroups
                if (IntegrationActionCollection != null)
                {
                    foreach (IntegrationAction action in IntegrationActionCollection)
                    {
                        if (action.IsActionGroup)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the size of the buttons column. We can't use auto, because when
        /// the properties for the integration are changed, the size of the
        /// column does not increase.
        /// </summary>
        public int StatusColumnWidth
        {
            get
            {
                if (this.IntegrationActionCollection == null)
                {
                    // 50 is the narrow width used when no action is disabled.
                    return 50;
                }

                foreach (IntegrationAction action in this.IntegrationActionCollection)
                {
                    if (!action.IsEnabled)
                    {
                        // One disabled action widens the column to 95 for every row, since auto
                        // sizing does not grow once the column is laid out.
                        return 95;
                    }
                }
                return 50;
            }
        }

        /// <summary>
        /// Gets whether any action has been disabled.
        /// </summary>
        public bool IsAnyActionDisabled
        {
            get
            {
                if (this.IntegrationActionCollection == null)
                {
                    return false;
                }

                foreach (IntegrationAction action in this.IntegrationActionCollection)
                {
                    if (!action.IsEnabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Show the error messages dialog.
        /// </summary>
        /// <param name="integrationAction"></param>
        public void ShowErrorMessagesDialog(IntegrationAction integrationAction)
        {
            // A null action is ignored without opening the dialog.
            if(integrationAction == null)
            {
                return;
            }

            ErrorMessagesViewModel dialog = new ErrorMessagesViewModel();
            dialog.Name = integrationAction.Name;
            dialog.LastErrorMessage = integrationAction.LastErrorMessage;

            dialog.ShowDialog();
        }
        #endregion

        #region Fields
        private static Log _log = new Log();

        IntegrationActionCollection _integrationActionCollection;
        #endregion
    }
}
