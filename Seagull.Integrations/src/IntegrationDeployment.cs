using Seagull.Framework.Utility;
using Seagull.Framework.Utility.Diagnostics;
using System;
using System.Collections.Generic;

namespace Seagull.Integrations
{
    /// <summary>
    /// Class that represents an Integration Deployment
    /// </summary>
    /// <remarks> 
    /// Contract class
    /// </remarks>
    public class IntegrationDeployment : Deployment
    {
        /// <summary>
        /// Gets or sets the target server.
        /// </summary>
        /// <value>The target server.</value>
        public string TargetServer { get; set; }

        #region Functions

        /// <summary>
        /// Returns a clone of this instance of entity.
        /// </summary>
        /// <returns>A clone of this instance of entity.</returns>
        public IntegrationDeployment Clone()
        {
            IntegrationDeployment copiedEntity = new IntegrationDeployment
            {
                GUID = Guid.NewGuid(),
                Name = this.Name,
                TargetServer = this.TargetServer,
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
