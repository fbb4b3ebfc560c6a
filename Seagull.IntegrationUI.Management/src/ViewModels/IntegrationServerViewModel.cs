using Caliburn.Micro;
using Seagull.IntegrationUI.Management.Models;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// A connected integration server with the list of its integration files.
    /// </summary>
    public class IntegrationServerViewModel : Screen
    {
        public IntegrationServerViewModel(IntegrationServer integrationServer)
        {
            IntegrationServer = integrationServer;
            IntegrationFileCollectionViewModel = new IntegrationFileCollectionViewModel(integrationServer.IntegrationFileCollection);
            IntegrationFileCollectionViewModel.ConductWith(this);
            DisplayName = Name;
        }

        public IntegrationServer IntegrationServer { get; private set; }

        public IntegrationFileCollectionViewModel IntegrationFileCollectionViewModel { get; private set; }

        public string Name
        {
            get { return IntegrationServer.ServiceConnectionInfo.Address; }
        }

        public string ServiceInstanceName
        {
            get { return IntegrationServer.ServiceConnectionInfo.ServiceInstanceName; }
        }

        public bool IsConnected
        {
            get { return IntegrationServer.IsAlive(); }
        }

        /// <summary>
        /// Reloads the server's integration files, keeping the selected one.
        /// </summary>
        public void RefreshConnection()
        {
            IntegrationFileCollectionViewModel.RefreshConnection();
            NotifyOfPropertyChange(() => IsConnected);
        }
    }
}
