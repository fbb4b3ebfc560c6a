using Seagull.Framework.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

namespace Seagull.Integrations
{
    /// <summary> 
    /// Class that represents all common Deployment properties.
    /// </summary>
    /// <remarks>
    /// Contract Class 
    /// </remarks>
    public class Deployment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Deployment"/> class.
        /// </summary>
        public Deployment()
        {
            Port = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            ServiceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
            IsTest = false;
            DeploymentSchedule = new DeploymentSchedule();
            Messages = new List<string>();
            DeploymentRetrySettings = new DeploymentRetrySettings();
            DeploymentPlanName = string.Empty;
            Overwrite = false;
        }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public Guid GUID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the name of the service instance.
        /// </summary>
        /// <value>
        /// The name of the service instance (Default: "Service").
        /// </value>
        public string ServiceInstanceName { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public IntegrationDeploymentStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the source path.
        /// </summary>
        /// <value>The source path.</value>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets or sets the content XML.
        /// </summary>
        /// <value>The content XML.</value>
        public string ContentXML { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is test.
        /// </summary>
        /// <value><c>true</c> if this instance is test; otherwise, <c>false</c>.</value>
        public bool IsTest { get; set; }

        /// <summary>
        /// Gets or sets the deployment timestamp.
        /// </summary>
        /// <value>The deployment timestamp.</value>
        public DateTime DeploymentTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the deployment schedule.
        /// </summary>
        /// <value>The deployment schedule.</value>
        public DeploymentSchedule DeploymentSchedule { get; set; }

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public List<String> Messages { get; set; }

        /// <summary>
        /// Gets or sets the deployment retry settings.
        /// </summary>
        /// <value>The settings for deployment retires.</value>
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        /// <summary>
        /// Gets or sets the deployment plan name.
        /// </summary>
        /// <value>The deployment plan name.</value>
        public string DeploymentPlanName { get; set; }

        /// <summary>
        /// Gets the checksum for this deployment (stored in the DB).
        /// </summary>
        /// <value>The checksum.</value>
        public String Checksum { get { return this.GetChecksum(Serializer.ToString(this)); } }

        /// <summary>
        /// Gets or sets a value indicating whether [overwrite].
        /// </summary>
        /// <value><c>true</c> if [overwrite]; otherwise, <c>false</c>.</value>
        public bool Overwrite { get; set; }

        #region Functions

        /// <summary>
        /// Gets the checksum of the passed string. Used for checking whether a file has changed.
        /// </summary>
        private String GetChecksum(string xml)
        {
            var checksum = String.Empty;

            using (var md5 = MD5.Create())
            {
                checksum = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(xml))).Replace("-", String.Empty);
            }

            return checksum;
        }

        #endregion Functions
    }
}
