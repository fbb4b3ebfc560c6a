using System;
using Seagull.Wpf.Mvvm;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// An integration service instance the dashboard is connected to, with its integration files.
    /// </summary>
    public class IntegrationServer : PropertyNotifierBase
    {
        private IntegrationServiceClient _serviceClient;
        private IntegrationFileCollection _integrationFileCollection = new IntegrationFileCollection();

        public IntegrationServer()
        {
            GUID = Guid.NewGuid();
            ServiceConnectionInfo = new IntegrationServiceConnectionInfo();
        }

        /// <summary>
        /// The server's identifier; once connected, that of its service client, which the models
        /// below it carry.
        /// </summary>
        public Guid GUID { get; set; }

        public IntegrationServiceConnectionInfo ServiceConnectionInfo { get; set; }

        public IntegrationFileCollection IntegrationFileCollection
        {
            get { return _integrationFileCollection; }
            set { SetProperty(ref _integrationFileCollection, value, () => IntegrationFileCollection); }
        }

        /// <summary>
        /// Creates the service client for the connection and loads the server's integration files.
        /// </summary>
        public void Connect(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            ServiceConnectionInfo = serviceConnectionInfo;
            _serviceClient = new IntegrationServiceClient(serviceConnectionInfo);
            GUID = _serviceClient.GUID;
            IntegrationFileCollection.ServiceClient = _serviceClient;
            RefreshConnection();
        }

        /// <summary>
        /// Reloads the integration files from the service; the list is left empty while the service
        /// does not answer.
        /// </summary>
        public void RefreshConnection()
        {
            IntegrationFileCollection.Clear();
            if (IsAlive())
            {
                _serviceClient.LoadIntegrationFileCollection(IntegrationFileCollection);
            }
        }

        public bool IsAlive()
        {
            try
            {
                return _serviceClient != null && _serviceClient.IsAlive();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
