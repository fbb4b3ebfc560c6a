/*
 * Holds the settings for one deployment in XML form: target servers, schedule, source path or
 * content, retry settings, test flag and an optional plan name. The constructor gives each
 * collection and nested object a non-null starting value. It takes the service port from
 * application configuration and falls back to ServiceConstants.DefaultServicePort.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Provides XML serialization for an integration deployment.
    /// </summary>
    [XmlRoot("IntegrationDeploymentSettings")]
    [Serializable]
    public class IntegrationDeploymentSettings
    {
        public IntegrationDeploymentSettings()
            : base()
        {
            // ServicePort is marked XmlIgnore, so it is never written to or read from XML. A
            // deserialized instance keeps the configured value set here.
            this.ServicePort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            this.IsTest = false;
            this.DeploymentSchedule = new DeploymentSchedule();
            this.DeploymentRetrySettings = new DeploymentRetrySettings();
            this.TargetServers = new List<string>();
            this.DeploymentPlanName = string.Empty;
			this.Overwrite = false;
        }

        /// <summary>
        /// Name, Description, SourcePath, ContentBytes and ContentXML are not set by the
        /// constructor, so they start as null.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string Name { get; set; }

        [XmlArray("TargetServers")]
        public List<string> TargetServers { get; set; }

        [XmlIgnore]
        public int ServicePort { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string Description { get; set; }

        [XmlElement]
        public DeploymentSchedule DeploymentSchedule { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SourcePath { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public byte[] ContentBytes { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string ContentXML { get; set; }

        [XmlElement]
        public bool IsTest { get; set; }

        /// <summary>
        /// The constructor does not set the timestamp, so it stays DateTime.MinValue until
        /// assigned.
        /// </summary>
        [XmlElement]
        public DateTime DeploymentTimestamp { get; set; }

        [XmlElement]
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        [XmlElement]
        public string DeploymentPlanName { get; set; }

		/// <summary>
		/// Gets or sets a bool that represents whether to overwrite the target file if it exists. Not used if DeploymentPlanName is used.
		/// </summary>
		[XmlElement]
		public bool Overwrite { get; set; }
    }
}
