using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations
{
    /// <summary>
    /// Represents IntegrationDeploymentSettings information.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationDeploymentSettings")]
    public class IntegrationDeploymentSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegrationDeploymentSettings"/> class.
        /// </summary>
        public IntegrationDeploymentSettings()
        {
            // The port comes from the "ServiceSettings.DefaultPort" app setting, with a fallback
            // constant. It is not serialized, so every deserialized instance gets this value
            // again.
            this.ServicePort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            this.IsTest = false;
            // The collections and nested settings are created here, so a newly constructed object
            // has no null members apart from the strings, ContentBytes and the timestamp.
            DeploymentSchedule = new DeploymentSchedule();
            DeploymentRetrySettings = new DeploymentRetrySettings();
            // The list is created here because XmlSerializer adds deserialized entries to an
            // existing list.
            this.TargetServers = new List<string>();
            this.DeploymentPlanName = string.Empty;
            this.Overwrite = false;
        }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <value>
        /// The Name.
        /// </value>
        [DefaultValue("")]
        [XmlElement]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the TargetServers.
        /// </summary>
        /// <value>
        /// The TargetServers.
        /// </value>
        [XmlArray("TargetServers")]
        public List<string> TargetServers { get; set; }

        /// <summary>
        /// Gets or sets the ServicePort.
        /// </summary>
        /// <value>
        /// The ServicePort.
        /// </value>
        [XmlIgnore]
        public int ServicePort { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        [XmlElement]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the deployment schedule.
        /// </summary>
        /// <value>
        /// The deployment schedule.
        /// </value>
        [XmlElement]
        public DeploymentSchedule DeploymentSchedule { get; set; }

        /// <summary>
        /// Gets or sets the source path.
        /// </summary>
        /// <value>
        /// The source path.
        /// </value>
        [XmlElement]
        [DefaultValue("")]
        public string SourcePath { get; set; }


        /// <summary>
        /// Gets or sets the contentBytes.
        /// </summary>
        /// <value>
        /// The contentBytes.
        /// </value>
        [DefaultValue("")]
        [XmlElement]
        public byte[] ContentBytes { get; set; }

        /// <summary>
        /// Gets or sets the IntegrationDeployContentXML.
        /// </summary>
        /// <value>
        /// The IntegrationDeployContentXML.
        /// </value>
        [XmlElement]
        [DefaultValue("")]
        public string ContentXML { get; set; }


        /// <summary>
        /// Gets or sets the boolean value indicates whether the deployment is test.
        /// </summary>
        [XmlElement]
        public bool IsTest { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the deployment.
        /// </summary>
        /// <value>
        /// The deployment timestamp.
        /// </value>
        [XmlElement]
        public DateTime DeploymentTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the retry settings.
        /// </summary>
        [XmlElement]
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }


        /// <summary>
        /// Gets or sets the plan of the deployment.
        /// </summary>
        [XmlElement]
        public string DeploymentPlanName { get; set; }

        /// <summary>
        /// Gets or sets overwrite;
        /// </summary>
        [XmlElement]
        public bool Overwrite { get; set; }

    }
}
