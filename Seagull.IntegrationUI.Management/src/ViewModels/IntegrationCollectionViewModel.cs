using Caliburn.Micro;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels.Messages;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// The integrations of one integration file; selecting one shows its performance chart on the files page.
    /// </summary>
    public class IntegrationCollectionViewModel : Screen
    {
        private IntegrationCollection _integrationCollection;

        public IntegrationCollection IntegrationCollection
        {
            get { return _integrationCollection; }
            set
            {
                _integrationCollection = value;
                NotifyOfPropertyChange(() => IntegrationCollection);
            }
        }

        public Models.Integration SelectedIntegration
        {
            get { return IntegrationCollection == null ? null : IntegrationCollection.ActiveItem; }
            set
            {
                if (IntegrationCollection == null || value == null)
                    return;

                IntegrationCollection.ActiveItem = value;
                IoC.Get<IEventAggregator>().Publish(new ShowIntegrationPerformanceViewMessage(value));
                NotifyOfPropertyChange(() => SelectedIntegration);
            }
        }

        public void RefreshConnection()
        {
            NotifyOfPropertyChange(() => IntegrationCollection);
            NotifyOfPropertyChange(() => SelectedIntegration);
        }
    }
}
