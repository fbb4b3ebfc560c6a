using Caliburn.Micro;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Messaging.ViewModels;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// The page of one integration: its server's files, and the selected integration with its actions and its messages.
    /// </summary>
    public class IntegrationsPageViewModel : PageViewModel, Interfaces.IPage<PageIdentifiers>
    {
        private readonly AppSource _appSource;
        private IntegrationServer _integrationServer;

        public IntegrationsPageViewModel(AppSource appSource)
        {
            _appSource = appSource;
        }

        public IntegrationServer IntegrationServer
        {
            get { return _integrationServer; }
            set
            {
                _integrationServer = value;
                NotifyOfPropertyChange(() => IntegrationServer);
                NotifyOfPropertyChange(() => IntegrationFile);
            }
        }

        public IntegrationFile IntegrationFile
        {
            get { return IntegrationServer == null ? null : IntegrationServer.IntegrationFileCollection.ActiveItem; }
        }

        public Models.Integration ActiveIntegration
        {
            get
            {
                var file = IntegrationFile;
                return file == null || file.IntegrationCollection == null ? null : file.IntegrationCollection.ActiveItem;
            }
        }

        public IntegrationViewModel IntegrationViewModel { get; private set; }

        /// <summary>
        /// The messages of the shown integration, from the dashboard's message watcher.
        /// </summary>
        public MessagesViewModel MessagesViewModel { get; private set; }

        /// <summary>
        /// Shows the integration of the file on the server.
        /// </summary>
        public void SelectIntegrationFile(IntegrationFile integrationFile, Models.Integration integration, IntegrationServer server)
        {
            IntegrationServer = server;
            if (IntegrationViewModel == null)
            {
                IntegrationViewModel = new IntegrationViewModel(_appSource, integration);
                IntegrationViewModel.ConductWith(this);
            }
            else
            {
                IntegrationViewModel.DisposeTimer();
                IntegrationViewModel.Integration = integration;
            }

            IntegrationViewModel.CreateTimer();
            ContentViewModel = IntegrationViewModel;
            NotifyOfPropertyChange(() => IntegrationViewModel);

            if (MessagesViewModel == null)
            {
                MessagesViewModel = new MessagesViewModel(IoC.Get<MessageWatcher>());
                MessagesViewModel.ConductWith(this);
            }
            MessagesViewModel.HistoryFilterItems = IoC.Get<MainIntegrationDashboardViewModel>().HistoryFilterItems;
            MessagesViewModel.IntegrationFileFilterKey = integrationFile.GUID;
            MessagesViewModel.IntegrationFilterKey = integration.GUID;
            MessagesViewModel.ServiceInstanceNameFilterKey = server.ServiceConnectionInfo.ServiceInstanceName;
            NotifyOfPropertyChange(() => MessagesViewModel);
            NotifyOfPropertyChange(() => ActiveIntegration);
        }

        public PageIdentifiers ID
        {
            get { return PageIdentifiers.Integrations; }
        }
    }
}
