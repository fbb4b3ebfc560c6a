/*
 * Serializable settings for one deployment held in a DeploymentPlan, aimed at a list of servers
 * rather than one. Like Deployment, the constructor reads the port from the
 * ServiceSettings.DefaultPort config key, falling back to ServiceConstants.DefaultServicePort. It
 * also creates an immediate schedule, default retries and an empty plan name. Name, Description,
 * SourcePath and both content members start null.
 */
using System;
using System.Collections.Generic;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Deployment
{
    [Serializable]
    public class IntegrationDeploymentSettings
    {
        public IntegrationDeploymentSettings()
        {
            ServicePort = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            IsTest = false;

            DeploymentSchedule = new DeploymentSchedule();

            DeploymentRetrySettings = new DeploymentRetrySettings();

            TargetServers = new List<string>();
            DeploymentPlanName = String.Empty;

            Overwrite = false;
        }

        public String Name { get; set; }
        /// <summary>
        /// This starts as an empty list rather than null, so callers can add servers directly.
        /// </summary>
        public List<String> TargetServers { get; set; }
        public Int32 ServicePort { get; set; }
        public String Description { get; set; }
        public DeploymentSchedule DeploymentSchedule { get; set; }

        public String SourcePath { get; set; }

        public Byte[] ContentBytes { get; set; }

        public String ContentXML { get; set; }

        public Boolean IsTest { get; set; }

        public DateTime DeploymentTimestamp { get; set; }

        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        public String DeploymentPlanName { get; set; }

        public Boolean Overwrite { get; set; }
    }
}
