using System;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// An action's performance counters as the monitor reads them from the performance service.
    /// </summary>
    public class ActionPerformanceCounter
    {
        public string Name { get; set; }

        public TimeSpan ActionRunTime { get; set; }

        public TimeSpan AverageRunTime { get; set; }

        public long ActionExecutions { get; set; }

        public long ActionErrorCountSinceStart { get; set; }
    }
}
