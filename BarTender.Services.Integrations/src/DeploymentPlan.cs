/*
 * Names a deployment plan and carries the list of IntegrationDeploymentSettings it contains,
 * serialized under a Deployments element.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace BarTender.Services.Integrations
{
    [XmlRoot("DeploymentPlan")]
    [Serializable]
    public class DeploymentPlan
    {
        public DeploymentPlan()
        {
            InitializeProperties_DeploymentPlan();
        }

        public void InitializeProperties_DeploymentPlan()
        {
            this.Name = string.Empty;
            this.DeploymentName = string.Empty;
            // Deployments starts as an empty list rather than null, so callers can add entries
            // without checking for null first.
            this.Deployments = new List<IntegrationDeploymentSettings>();
        }

        [XmlElement]
        [DefaultValue("")]
        public string Name { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string DeploymentName { get; set; }

        /// <summary>
        /// GUID has no XML attribute, so XmlSerializer writes it as a child element named GUID by
        /// default.
        /// </summary>
        public Guid GUID { get; set; }

        [XmlArray("Deployments")]
        public List<IntegrationDeploymentSettings> Deployments { get; set; }

        [XmlElement]
        public int PositionID { get; set; }
    }
}
