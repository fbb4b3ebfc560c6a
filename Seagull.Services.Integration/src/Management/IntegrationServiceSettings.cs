/*
 * Holds the management service's settings contract with the server, port and instance used to
 * reach it; Load replaces the local contract with the service's copy and Save sends the local one
 * back. Until Server or Port is assigned, both go through the configured endpoint via the
 * parameterless CreateClient.
 */
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Management
{
    using Seagull.Services.Integration.Contracts.Management;

    public class IntegrationServiceSettings
    {
        private string _serverName;

        private int _portNumber;

        private ServiceSettingsContract _serviceSettingsContract = new ServiceSettingsContract();

        /// <summary>
        /// Any assignment to Server or Port clears this, even a blank or zero value that falls back
        /// to the default.
        /// </summary>
        private bool _useConfigurationEndpoint = true;

        public IntegrationServiceSettings()
        {
            _serverName = IntegrationServiceClient.ServerName;
            _portNumber = IntegrationServiceClient.Port;
            InstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
        }
        
        public string Stub
        {
            // Save sends the whole contract, so saving before Load writes a new contract with only
            // Stub set, and a Stub set before Load is overwritten.
            get { return _serviceSettingsContract.Stub; }
            set { _serviceSettingsContract.Stub = value; }
        }

        public string Server
        {
            get
            {
                return _serverName;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    _serverName = IntegrationServiceClient.ServerName;
                else
                    _serverName = value;

                _useConfigurationEndpoint = false;
            }
        }

        public int Port
        {
            get
            {
                return _portNumber;
            }
            set
            {
                if (value <= 0)
                    _portNumber = IntegrationServiceClient.Port;
                else
                    _portNumber = value;

                _useConfigurationEndpoint = false;
            }
        }

        /// <summary>
        /// Used only once Server or Port has been set; the configured-endpoint path ignores it.
        /// </summary>
        public string InstanceName { get; set; }

        public void Save()
        {
            using (IntegrationServiceClient client = CreateServiceClient())
                client.ServiceSettings = _serviceSettingsContract;
        }

        public void Load()
        {
            using (IntegrationServiceClient client = CreateServiceClient())
                _serviceSettingsContract = client.ServiceSettings;
        }

        private IntegrationServiceClient CreateServiceClient()
        {
            if (_useConfigurationEndpoint == false)
                return IntegrationServiceClient.CreateClient(Server, Port, InstanceName);

            return IntegrationServiceClient.CreateClient();
        }
    }
}
