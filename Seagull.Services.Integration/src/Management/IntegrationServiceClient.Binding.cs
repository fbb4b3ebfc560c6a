using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;

namespace Seagull.Services.Integration.Management
{
    partial class IntegrationServiceClient
    {
        /// <summary>
        /// Connects to the management endpoint of the instance on the server and port over the
        /// given binding.
        /// </summary>
        private IntegrationServiceClient(Binding binding, string serverName, int portNumber, string instanceName)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Integration/{2}/Management", serverName, portNumber, instanceName)), binding, TokenImpersonationLevel.Identification)
        {
        }
    }
}
