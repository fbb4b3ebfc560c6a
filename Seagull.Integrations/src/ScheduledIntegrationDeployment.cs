using Seagull.Framework.Utility;
using Seagull.Framework.Utility.Diagnostics;
using System;
using System.Collections.Generic;

namespace Seagull.Integrations
{
    /// <summary>
    /// Class that represents a Scheduled Integration Deployment
    /// </summary>
    public class ScheduledIntegrationDeployment : Deployment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledIntegrationDeployment"/> class.
        /// </summary>
        public ScheduledIntegrationDeployment()
        {
            this.TargetServers = new List<string>();
        }

        /// <summary>
        /// Gets or sets the target servers.
        /// </summary>
        /// <value>The target servers.</value>
        public List<string> TargetServers { get; set; }

        #region Functions

        /// <summary>
        /// Returns a clone of this instance of entity.
        /// </summary>
        /// <returns>A clone of this instance of entity.</returns>
        public ScheduledIntegrationDeployment Clone()
        {
            ScheduledIntegrationDeployment copiedEntity = new ScheduledIntegrationDeployment
            {
                GUID = Guid.NewGuid(),
                Name = this.Name,
                TargetServers = new List<string>(this.TargetServers),
                Port = this.Port,
                ServiceInstanceName = this.ServiceInstanceName,
                Status = this.Status,
                SourcePath = this.SourcePath,
                ContentXML = this.ContentXML,
                IsTest = this.IsTest,
                DeploymentTimestamp = this.DeploymentTimestamp,
                DeploymentSchedule = ClassUtility.DeepClone(this.DeploymentSchedule),
                Messages = new List<string>(this.Messages),
                DeploymentRetrySettings = this.DeploymentRetrySettings.Clone(),
                Overwrite = this.Overwrite,
            };

            return copiedEntity;
        }

        #endregion Functions
    }
}
