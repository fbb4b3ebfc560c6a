/*
 * Holds one deployment's settings and outcome. The constructor reads the default port and instance
 * name from the ServiceSettings config keys, falling back to ServiceConstants.DefaultServicePort
 * and "Service". It also creates an immediate schedule, default retry settings, an empty message
 * list and an empty plan name, so those members start non-null.
 */
using System;
using System.Collections.Generic;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Deployment
{
    public class Deployment
    {
        public Deployment()
        {
            Port = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            ServiceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
            IsTest = false;

            DeploymentSchedule = new DeploymentSchedule();
            Messages = new List<String>();

            DeploymentRetrySettings = new DeploymentRetrySettings();

            DeploymentPlanName = String.Empty;

            Overwrite = false;
        }

        /// <summary>
        /// The constructor does not set this, so it stays Guid.Empty until assigned. Status
        /// likewise stays at its zero value, Scheduled.
        /// </summary>
        public Guid GUID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public Int32 Port { get; set; }
        public String ServiceInstanceName { get; set; }
        public IntegrationDeploymentStatus Status { get; set; }
        public String SourcePath { get; set; }
        public String ContentXML { get; set; }
        public Boolean IsTest { get; set; }
        public DateTime DeploymentTimestamp { get; set; }

        public DeploymentSchedule DeploymentSchedule { get; set; }
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        public List<String> Messages { get; set; }
        public String DeploymentPlanName { get; set; }

        public String Checksum { get; set; }
        public Boolean Overwrite { get; set; }
    }
}
