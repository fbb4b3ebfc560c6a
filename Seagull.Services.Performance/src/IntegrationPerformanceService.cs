using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

namespace Seagull.Services.Performance
{
    public class IntegrationPerformanceService : PerformanceService
    {
        public IntegrationPerformanceService()
        {
            // Used when the endpoint exists in configuration and no other defaults are set.
            EndPointConfigurationName = "Seagull.Services.Hosts.Integration.IntegrationPerformanceService";

			if (!UsingEndPointConfiguration)
			{
				Server = "localhost";
				Port = "ServiceSettings.DefaultPort".Get<int>(ServiceConstants.DefaultServicePort);
				ServiceInstanceName = "ServiceSettings.DefaultInstanceName".Get<string>("Service");
				ServiceName = "Integration";
			}
        }

		/// <summary>
		/// Explicit settings win over a configured endpoint because they are set after it. A blank
		/// or non-positive argument instead switches back to the configured endpoint, keeping any
		/// earlier value for that field.
		/// </summary>
		public IntegrationPerformanceService(string server, int port, string serviceInstanceName)
		{
			EndPointConfigurationName = "Seagull.Services.Hosts.Integration.IntegrationPerformanceService";

			Server = server;
			Port = port;
			ServiceInstanceName = serviceInstanceName;
			ServiceName = "Integration";

			// ServiceName above always picks explicit settings, so with a blank or non-positive
			// argument the configured endpoint is picked again here (a blank Server sets only the mode).
			if (string.IsNullOrWhiteSpace(server) || port <= 0 || string.IsNullOrWhiteSpace(serviceInstanceName))
				Server = null;
		}
    }
}
