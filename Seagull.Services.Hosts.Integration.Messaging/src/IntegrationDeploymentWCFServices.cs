using System;
using System.Collections.Generic;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Host;
using Seagull.Services.Deployment.Contracts;
using Seagull.Services.Deployment.Server;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// Hosts the deployment service of the default instance beside its integration services, on net.tcp at
    /// /Deployment of the server ServiceSettings.DefaultServerName, on port P+13 from the config parameter
    /// IntegrationPort P (the next port after the integration services': Mono can't share one port between hosts).
    /// </summary>
    public class IntegrationDeploymentWCFServices : IWcfService
    {
        public const int DeploymentPortOffset = 13;

        private static readonly Log _log = new Log();
        private readonly string _instanceName;
        private readonly Dictionary<string, string> _configParameters;
        private ServiceHost _host;

        public IntegrationDeploymentWCFServices(string instanceName, Dictionary<string, string> configParameters)
        {
            _instanceName = instanceName;
            _configParameters = configParameters ?? new Dictionary<string, string>();
        }

        public void Start()
        {
            string portParameter;
            int port = _configParameters.TryGetValue("IntegrationPort", out portParameter) ? int.Parse(portParameter) : AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            string address = string.Format("net.tcp://{0}:{1}/Deployment", AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost"), port + DeploymentPortOffset);
            _host = new ServiceHost(new IntegrationDeploymentService());
            _host.AddServiceEndpoint(typeof(IIntegrationDeploymentService), new NetTcpBinding(), address);
            _host.Open();
            _log.Info("The {0} service listens at {1}.", typeof(IIntegrationDeploymentService).Name, address);
        }

        public void Stop()
        {
            if (_host == null)
            {
                return;
            }
            try
            {
                _host.Close();
            }
            catch (Exception ex)
            {
                _log.Error("{0} failed to stop: {1}", _host.Description.Name, ex.FlattenMessage());
                _host.Abort();
            }
            _host = null;
        }
    }
}
