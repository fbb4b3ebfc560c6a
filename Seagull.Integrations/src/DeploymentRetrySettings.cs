using System;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// Class that contains all deployment retry logic and settings.
    /// </summary>
    /// <remarks>
    /// Contract class
    /// </remarks>
    [Serializable()]
    [XmlRoot("DeploymentRetrySettings")]
    public class DeploymentRetrySettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentRetrySettings"/> class.
        /// </summary>
        public DeploymentRetrySettings()
        {
            this.RetryDeployment = true;
            this.RetryWhenServiceStarts = true;
            this.DeploymentRetries = 3;
            this.TimeBetweenRetries = 30;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentRetrySettings"/> class.
        /// </summary>
        /// <param name="retryDeployment">if set to <c>true</c> [retry deployment].</param>
        /// <param name="retryWhenServiceStarts">if set to <c>true</c> [retry when service starts].</param>
        /// <param name="deploymentRetries">The deployment retries.</param>
        /// <param name="timeBetweenRetries">The time between retries.</param>
        public DeploymentRetrySettings(bool retryDeployment, bool retryWhenServiceStarts, int deploymentRetries, int timeBetweenRetries)
        {
            this.RetryDeployment = retryDeployment;
            this.RetryWhenServiceStarts = retryWhenServiceStarts;
            this.DeploymentRetries = deploymentRetries;
            this.TimeBetweenRetries = timeBetweenRetries;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [retry deployment].
        /// </summary>
        /// <value><c>true</c> if [retry deployment]; otherwise, <c>false</c>.</value>
        [XmlElement]
        public bool RetryDeployment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [retry when service starts].
        /// </summary>
        /// <value>
        /// <c>true</c> if [retry when service starts]; otherwise, <c>false</c>.
        /// </value>
        [XmlElement]
        public bool RetryWhenServiceStarts { get; set; }

        /// <summary>
        /// Gets or sets the deployment retries.
        /// </summary>
        /// <value>The deployment retries.</value>
        [XmlElement]
        public int DeploymentRetries { get; set; }

        /// <summary>
        /// Gets or sets the seconds between retries.
        /// </summary>
        /// <value>The seconds between retries.</value>
        [XmlElement]
        public int TimeBetweenRetries { get; set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A copy of this DeploymentRetrySettings object.</returns>
        public DeploymentRetrySettings Clone()
        {
            DeploymentRetrySettings clone = new DeploymentRetrySettings
            {
                RetryDeployment = this.RetryDeployment,
                RetryWhenServiceStarts = this.RetryWhenServiceStarts,
                DeploymentRetries = this.DeploymentRetries,
                TimeBetweenRetries = this.TimeBetweenRetries
            };

            return clone;
        }
    }

}
