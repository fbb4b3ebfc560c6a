using System;
using System.Collections.Generic;
using Seagull.Services.Deployment;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// A deployment as the deployment screen shows it: a copy of the service's deployment, its messages
    /// in one string.
    /// </summary>
    public class Deployment
    {
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Port { get; set; }
        public string ServiceInstanceName { get; set; }
        public IntegrationDeploymentStatus Status { get; set; }
        public string SourcePath { get; set; }
        public string ContentXML { get; set; }
        public bool IsTest { get; set; }
        public DateTime DeploymentTimestamp { get; set; }
        public DeploymentSchedule DeploymentSchedule { get; set; }
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }
        public string DeploymentPlanName { get; set; }
        public string Checksum { get; set; }
        public bool Overwrite { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A deployment made to one server (the history).
    /// </summary>
    public class IntegrationDeployment : Deployment
    {
        public string TargetServer { get; set; }
    }

    /// <summary>
    /// A deployment scheduled for its target servers.
    /// </summary>
    public class ScheduledIntegrationDeployment : Deployment
    {
        public List<string> TargetServers { get; set; }
    }
}
