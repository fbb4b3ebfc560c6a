/*
 * Holds a named deployment plan for the management UI. GUID, Name, DeploymentName and Checksum
 * raise change notifications through the base class's SetProperty, while the deployment settings
 * list and PositionID are plain properties. The three Friendly properties build display text for
 * bindings. The schedule and target-server texts read only the first deployment setting, so a plan
 * with a null or empty list shows empty strings for both. The class is marked serializable, and
 * the service client passes it to Serializer.ToString when a plan is added or updated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ValueConverters;
using Seagull.Services.Deployment;
using Seagull.Wpf.Mvvm;

namespace Seagull.IntegrationUI.Management.Models
{
    [Serializable]
    public class DeploymentPlan : PropertyNotifierBase
    {
        private Guid _guid = Guid.Empty;
        private string _name = string.Empty;
        private string _deploymentName = string.Empty;
        private string _checksum = string.Empty;        

        private static Log _log = new Log();

        /// <summary>
        /// A new plan gets a fresh GUID and an empty, non-null list, so the Friendly getters start
        /// out returning empty strings; plans built from service data overwrite the GUID
        /// afterwards.
        /// </summary>
        public DeploymentPlan()
        {
            this.GUID = Guid.NewGuid();
            this.Deployments = new List<IntegrationDeploymentSettings>();
            this.PositionID = 0;
        }

        public Guid GUID
        {
            get { return this._guid; }
            set { SetProperty(ref this._guid, value, () => GUID); }
        }

        public string Name
        {
            get { return this._name; }
            set {SetProperty(ref this._name, value, () => Name); }
        }

        public string DeploymentName
        {
            get { return this._deploymentName; }
            set { SetProperty(ref this._deploymentName, value, () => DeploymentName); }
        }

        public string Checksum
        {
            get { return this._checksum; }
            set { SetProperty(ref this._checksum, value, () => Checksum); }
        }        

        public string FriendlyDeploymentScheduleDescription 
        { 
            get 
            {
                string friendlyDescription = string.Empty;
                // Only the first setting's schedule is shown; the other deployments in the plan do
                // not change this text.
                if (Deployments != null && Deployments.Count() > 0)
                {
                    IntegrationDeploymentSettings deploymentSetting = Deployments[0];
                    friendlyDescription = deploymentSetting.DeploymentSchedule.ToString();
                }
                return friendlyDescription;
            }
            
        }

        public string FriendlyTargetServerDescription 
        {
            get
            {
                string friendlyDescription = string.Empty;
                if (Deployments != null && Deployments.Count() > 0)
                {
                    IntegrationDeploymentSettings deploymentSetting = Deployments[0];                    
                    // Exactly one target server gives the Deployment_DeployTo format with that
                    // server name passed through StringToSubstringConverter; zero servers and two
                    // or more servers both fall to the Deployment_MultipleServers text.
                    if (deploymentSetting.TargetServers.Count == 1)
                    {
                        friendlyDescription = string.Format(Resources.Deployment_DeployTo, new StringToSubstringConverter().Convert(deploymentSetting.TargetServers[0], typeof(string), null, CultureInfo.CurrentCulture));                        
                    }
                    else
                    {
                        friendlyDescription = Resources.Deployment_MultipleServers;
                    }
                }

                return friendlyDescription;
            }
            
        }

        public string FriendlyName
        {
            get
            {
                // The display name is Name passed through FileHelper.UnEscapeFilenameChars, so
                // escaped characters stored in Name are shown restored.
                return FileHelper.UnEscapeFilenameChars(this.Name);
            }
        }

        /// <summary>
        /// PositionID and Deployments are auto-properties, so assigning them raises no
        /// property-changed notification.
        /// </summary>
        public int PositionID { get; set; }

        public List<IntegrationDeploymentSettings> Deployments { get; set; }
    }
}
