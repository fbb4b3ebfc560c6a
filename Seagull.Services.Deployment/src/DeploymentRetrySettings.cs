/*
 * Retry policy for a deployment: whether to retry, whether to retry when the service starts, how
 * many attempts to make and how long to wait between them. The parameterless constructor turns
 * both retries on and sets 3 attempts with an interval of 30. The four-argument constructor stores
 * its values unchecked.
 */
using System;

namespace Seagull.Services.Deployment
{
    [Serializable]
    public class DeploymentRetrySettings
    {
        public DeploymentRetrySettings()
        {
            RetryDeployment = true;
            RetryWhenServiceStarts = true;
            DeploymentRetries = 3;
            TimeBetweenRetries = 30;
        }

        public DeploymentRetrySettings(Boolean retryDeployment, Boolean retryWhenServiceStarts, Int32 deploymentRetries, Int32 timeBetweenRetries)
        {
            RetryDeployment = retryDeployment;
            RetryWhenServiceStarts = retryWhenServiceStarts;
            DeploymentRetries = deploymentRetries;
            TimeBetweenRetries = timeBetweenRetries;
        }

        public Boolean RetryDeployment { get; set; }
        public Boolean RetryWhenServiceStarts { get; set; }
        public Int32 DeploymentRetries { get; set; }
        public Int32 TimeBetweenRetries { get; set; }

        /// <summary>
        /// Every member is a value type, so this field-by-field copy yields an instance that can be
        /// changed without affecting the source.
        /// </summary>
        public DeploymentRetrySettings Clone()
        {
            return new DeploymentRetrySettings()
            {
                RetryDeployment = this.RetryDeployment,
                RetryWhenServiceStarts = this.RetryWhenServiceStarts,
                DeploymentRetries = this.DeploymentRetries,
                TimeBetweenRetries = this.TimeBetweenRetries
            };
        }
    }
}
