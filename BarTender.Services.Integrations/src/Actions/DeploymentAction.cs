using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    [XmlRoot("DeploymentAction")]
    [Serializable]
    public class DeploymentAction : IntegrationAction
    {
        public DeploymentAction()
            : base()
        {
            InitializeProperties_DeploymentAction();
        }

        public void InitializeProperties_DeploymentAction()
        {
            Name = Resources.DefaultValue_DeploymentAction_Name;
            // Defaults to the local machine, so a saved action always names a concrete server.
            this.Server = Environment.MachineName;
            // Port and instance come from app configuration, falling back to built-in values when
            // the settings are absent.
            this.Port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            this.ServiceInstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
            this.SourcePath = string.Empty;
            this.IsTest = false;
            this.RetryDeployment = true;
            this.RetryWhenServiceStarts = true;
            // With retries on, the default is 3 attempts, 30 apart.
            this.DeploymentRetries = 3;
            this.TimeBetweenRetries = 30;
            this.DeploymentPlanName = string.Empty;
            // Overwrite and ScheduledDeploymentGUID have no DefaultValue, so they are always
            // written.
            this.Overwrite = false;
        }

        [XmlElement]
        [DefaultValue("")]
        public string Server { get; set; }

        /// <summary>
        /// The DefaultValue of 5150 only suppresses output when the configured port equals 5150;
        /// any other configured default is written.
        /// </summary>
        [XmlElement]
        [DefaultValue(5150)]
        public int Port { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string ServiceInstanceName { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SourcePath { get; set; }

        [XmlElement]
        public IntegrationFile IntegrationFile { get; set; }

        [XmlElement]
        [DefaultValue(false)]
        public bool IsTest { get; set; }

        [XmlElement]
        [DefaultValue(true)]
        public bool RetryDeployment { get; set; }

        [XmlElement]
        [DefaultValue(true)]
        public bool RetryWhenServiceStarts { get; set; }

        [XmlElement]
        [DefaultValue(3)]
        public int DeploymentRetries { get; set; }

        [XmlElement]
        [DefaultValue(30)]
        public int TimeBetweenRetries { get; set; }

        [XmlElement]
        public string DeploymentPlanName { get; set; }

		/// <summary>
		/// Gets or sets a globally unique identifier that represents the id of the deployment if the action was previously used to create a scheduled deployment.
		/// </summary>
		[XmlElement]
		public Guid ScheduledDeploymentGUID { get; set; }

		/// <summary>
		/// Gets or sets a bool that represents whether to overwrite the target file if it exists. Not used if DeploymentPlanName is used.
		/// </summary>
		[XmlElement]
		public bool Overwrite { get; set; }
    }
}
