/*
 * Groups several IntegrationDeploymentSettings under one plan. The constructor gives each new plan
 * a fresh random GUID, empty name strings and an empty list, so only Checksum starts null and
 * PositionID zero.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Services.Deployment
{
    public class DeploymentPlan
    {
        public DeploymentPlan()
        {
            Name = String.Empty;
            DeploymentName = String.Empty;
            GUID = Guid.NewGuid();

            Deployments = new List<IntegrationDeploymentSettings>();
        }

        public String Name { get; set; }
        public String DeploymentName { get; set; }
        public Guid GUID { get; set; }

        public String Checksum { get; set; }

        public List<IntegrationDeploymentSettings> Deployments { get; set; }
        public Int32 PositionID { get; set; }
    }
}
