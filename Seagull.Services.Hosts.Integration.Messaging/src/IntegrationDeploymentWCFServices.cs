using System.Collections.Generic;
using Seagull.Framework.Services.Host;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// Hosts the deployment services of the default instance beside its integration services (the
    /// deployment service part fills Start and Stop).
    /// </summary>
    public class IntegrationDeploymentWCFServices : IWcfService
    {
        private readonly string _instanceName;
        private readonly Dictionary<string, string> _configParameters;

        public IntegrationDeploymentWCFServices(string instanceName, Dictionary<string, string> configParameters)
        {
            _instanceName = instanceName;
            _configParameters = configParameters ?? new Dictionary<string, string>();
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
