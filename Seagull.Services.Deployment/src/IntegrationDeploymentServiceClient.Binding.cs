using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;

namespace Seagull.Services.Deployment
{
    partial class IntegrationDeploymentServiceClient
    {
        /// <summary>
        /// Connects to the deployment endpoint on the server and port over the given binding.
        /// </summary>
        private IntegrationDeploymentServiceClient(Binding binding, string serverName, int portNumber)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Deployment", serverName, portNumber)), binding, TokenImpersonationLevel.Identification)
        {
        }
    }
}
