/*
 * A Deployment aimed at several target servers. The list starts empty, and the base constructor
 * supplies every other default.
 */
using System.Collections.Generic;

namespace Seagull.Services.Deployment
{
    public class ScheduledIntegrationDeployment : Deployment
    {
        public ScheduledIntegrationDeployment()
        {
            TargetServers = new List<string>();
        }

        public List<string> TargetServers { get; set; }
    }
}
