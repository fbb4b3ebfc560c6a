/*
 * A performance client for the PrintScheduler service. It first tries the named client endpoint
 * and, only when that name is not configured, falls back to localhost with the configured default
 * port and instance name. ServiceName is assigned last, so explicit mode holds even if either
 * default comes back blank.
 */
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

namespace Seagull.Services.Performance
{
    public class PrintSchedulerPerformanceService : PerformanceService
    {
        public PrintSchedulerPerformanceService()
        {
            EndPointConfigurationName = "Seagull.Services.Hosts.PrintScheduler.PrintSchedulerPerformanceService";

			if (!UsingEndPointConfiguration)
			{
				Server = "localhost";
				Port = "ServiceSettings.DefaultPort".Get<int>(ServiceConstants.DefaultServicePort);
				ServiceInstanceName = "ServiceSettings.DefaultInstanceName".Get<string>("Service");
				ServiceName = "PrintScheduler";
			}
        }
    }
}
