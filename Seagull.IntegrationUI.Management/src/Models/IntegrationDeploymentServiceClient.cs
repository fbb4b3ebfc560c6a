/*
 * Wraps the deployment service proxy for the management UI, pointed at localhost with the port and
 * instance name read from app configuration, defaulting to the service constant and "Service".
 * Most public methods forward straight to the proxy and return its result; adding and updating a
 * plan first serialize the model plan to a string. The load methods turn each service-side
 * deployment, scheduled deployment or plan into a new UI model object through the private Create
 * methods. Those methods copy fields one by one, copy target-server lists into new lists, take
 * schedules and retry settings through clone calls, and join messages into one string.
 */
using System;
using System.Collections.Generic;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Framework.Services;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.Repository;
using Seagull.Services.Deployment;
using Seagull.Services.Integration.Management;
using Seagull.Services.Performance;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// Each instance builds its own proxy in the constructor, and no method here catches
    /// exceptions, so any failure thrown by the proxy reaches the caller.
    /// </summary>
    public class IntegrationDeploymentServiceClient
    {
        private IntegrationDeploymentService _serviceClient;

        private static Log _log = new Log();

        public IntegrationDeploymentServiceClient()
        {
            this._serviceClient = new IntegrationDeploymentService();
            // Only the port and instance name come from configuration, each with a default passed
            // alongside its key; the server is always localhost.
            this._serviceClient.Server = "localhost";
            this._serviceClient.Port = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            this._serviceClient.InstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
        }

        /// <summary>
        /// Result order follows the service's list, and each item goes through the Create overload
        /// taking a plain IntegrationDeployment; an empty service list yields an empty list rather
        /// than null.
        /// </summary>
        public List<IntegrationDeployment> LoadIntegrationDeploymentCollection()
        {
            List<IntegrationDeployment> modelIntegrationDeploymentCollection = new List<IntegrationDeployment>();
            List<Seagull.Services.Deployment.IntegrationDeployment> serviceIntegrationDeploymentCollection = this._serviceClient.GetDeploymentCollection();
            foreach (Seagull.Services.Deployment.IntegrationDeployment serviceIntegrationDeployment in serviceIntegrationDeploymentCollection)
            {
                IntegrationDeployment modelIntegrationDeployment = this.CreateModelIntegrationDeploymentFromServiceIntegrationDeployment(serviceIntegrationDeployment);
                modelIntegrationDeploymentCollection.Add(modelIntegrationDeployment);
            }
            return modelIntegrationDeploymentCollection;
        }

        /// <summary>
        /// Same pattern as the plain load, but overload resolution on the
        /// ScheduledIntegrationDeployment parameter type picks the scheduled mapping, which keeps
        /// the full target-server list instead of a single server.
        /// </summary>
        public List<ScheduledIntegrationDeployment> LoadScheduledIntegrationDeploymentCollection()
        {
            List<ScheduledIntegrationDeployment> modelIntegrationDeploymentCollection = new List<ScheduledIntegrationDeployment>();
            List<Seagull.Services.Deployment.ScheduledIntegrationDeployment> serviceIntegrationDeploymentCollection = this._serviceClient.GetScheduledDeploymentCollection();
            foreach (Seagull.Services.Deployment.ScheduledIntegrationDeployment serviceIntegrationDeployment in serviceIntegrationDeploymentCollection)
            {
                ScheduledIntegrationDeployment modelIntegrationDeployment = this.CreateModelIntegrationDeploymentFromServiceIntegrationDeployment(serviceIntegrationDeployment);
                modelIntegrationDeploymentCollection.Add(modelIntegrationDeployment);
            }
            return modelIntegrationDeploymentCollection;
        }

        public bool AddDeployment(IntegrationDeploymentSettings integrationDeploymentSettings, out DeployMethod deployMethod, out List<string> messages, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            // The empty list is assigned first, but the proxy's own out parameter must assign
            // messages again, so the caller always sees the list the proxy produced.
            messages = new List<string>();
            return this._serviceClient.AddDeployment(integrationDeploymentSettings, out deployMethod, out messages, out targetServersWithAlreadyDeployedIntegrationFile);
        }

        /// <summary>
        /// Passes the overwrite choice through unchanged and hands back the proxy's success flag
        /// and its list of servers already holding the integration file.
        /// </summary>
        public bool DeployScheduledDeploymentNow(Guid integrationDeploymentGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            return this._serviceClient.DeployScheduledDeploymentNow(integrationDeploymentGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
        }

        public bool RemoveScheduledDeployment(Guid integrationDeploymentGUID)
        {
            return this._serviceClient.RemoveScheduledDeployment(integrationDeploymentGUID);
        }

        public bool UpdateScheduledDeployment(Guid deploymentGUID, IntegrationDeploymentSettings integrationDeploymentSettings, out DeployMethod deployMethod, out List<string> messages, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            messages = new List<string>();
            return this._serviceClient.UpdateScheduledDeployment(deploymentGUID, integrationDeploymentSettings, out deployMethod, out messages, out targetServersWithAlreadyDeployedIntegrationFile);
        }

        public bool IsAlive()
        {
            return this._serviceClient.IsAlive();
        }

        /// <summary>
        /// The plan goes over as the string from Serializer.ToString together with
        /// hasSpecificOrder; nothing about the flag is interpreted on this side.
        /// </summary>
        public bool AddDeploymentPlan(DeploymentPlan plan, bool hasSpecificOrder)
        {
            string planXML = Serializer.ToString(plan);
            return this._serviceClient.AddDeploymentPlan(planXML, hasSpecificOrder);
        }

        public bool RemoveDeploymentPlan(Guid planGUID)
        {
            return this._serviceClient.RemoveDeploymentPlan(planGUID);
        }

        /// <summary>
        /// Same serialization as AddDeploymentPlan, but no order flag is sent.
        /// </summary>
        public bool UpdateDeploymentPlan(DeploymentPlan plan)
        {
            string planXML = Serializer.ToString(plan);
            return this._serviceClient.UpdateDeploymentPlan(planXML);
        }

        /// <summary>
        /// Only the plan's GUID is sent, so the plan must already have been stored through
        /// AddDeploymentPlan or UpdateDeploymentPlan for the service to know it.
        /// </summary>
        public bool SubmitDeploymentPlan(Guid planGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            return this._serviceClient.SubmitDeploymentPlan(planGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
        }

        public List<DeploymentPlan> GetDeploymentPlanCollection()
        {
            List<DeploymentPlan> modelPlanCollection = new List<DeploymentPlan>();
            List<Seagull.Services.Deployment.DeploymentPlan> servicePlanCollection = this._serviceClient.GetDeploymentPlanCollection();
            foreach (Seagull.Services.Deployment.DeploymentPlan servicePlan in servicePlanCollection)
            {
                DeploymentPlan modelPlan = this.CreateModelDeploymentPlanFromServiceDeploymentPlan(servicePlan);
                modelPlanCollection.Add(modelPlan);
            }
            return modelPlanCollection;
        }

        public string GetUniqueDeploymentPlanName(string planName)
        {
            return this._serviceClient.GetUniqueDeploymentPlanName(planName);
        }

        /// <summary>
        /// The GUID/int pairs are passed unchanged and no result is returned, so the caller cannot
        /// tell from here whether the reorder took effect.
        /// </summary>
        public void ChangeDeploymentPlansOrder(List<KeyValuePair<Guid, int>> guids)
        {
             this._serviceClient.ChangeDeploymentPlansOrder(guids);
        }

        public void ClearDeploymentHistory()
        {
            this._serviceClient.ClearDeploymentHistory();
        }

        /// <summary>
        /// Scalar fields are assigned directly, while the schedule goes through
        /// ClassUtility.DeepClone and the retry settings through Clone() instead of being assigned
        /// as they stand.
        /// </summary>
        private IntegrationDeployment CreateModelIntegrationDeploymentFromServiceIntegrationDeployment(Seagull.Services.Deployment.IntegrationDeployment serviceIntegrationDeployment)
        {
            IntegrationDeployment modelIntegrationDeployment = new IntegrationDeployment();
            modelIntegrationDeployment.Name = serviceIntegrationDeployment.Name;
            modelIntegrationDeployment.Description = serviceIntegrationDeployment.Description;
            modelIntegrationDeployment.IsTest = serviceIntegrationDeployment.IsTest;
            modelIntegrationDeployment.SourcePath = serviceIntegrationDeployment.SourcePath;
            modelIntegrationDeployment.GUID = serviceIntegrationDeployment.GUID;
            modelIntegrationDeployment.Status = serviceIntegrationDeployment.Status;
            modelIntegrationDeployment.ServiceInstanceName = serviceIntegrationDeployment.ServiceInstanceName;
            modelIntegrationDeployment.TargetServer = serviceIntegrationDeployment.TargetServer;
            modelIntegrationDeployment.Port = serviceIntegrationDeployment.Port;
            modelIntegrationDeployment.ContentXML = serviceIntegrationDeployment.ContentXML;
            modelIntegrationDeployment.DeploymentTimestamp = serviceIntegrationDeployment.DeploymentTimestamp;
            modelIntegrationDeployment.DeploymentSchedule = ClassUtility.DeepClone(serviceIntegrationDeployment.DeploymentSchedule);
            modelIntegrationDeployment.DeploymentRetrySettings = serviceIntegrationDeployment.DeploymentRetrySettings.Clone();
            modelIntegrationDeployment.DeploymentPlanName = serviceIntegrationDeployment.DeploymentPlanName;
            modelIntegrationDeployment.Checksum = serviceIntegrationDeployment.Checksum;
            modelIntegrationDeployment.Overwrite = serviceIntegrationDeployment.Overwrite;

            // Messages are joined with AppendLine, so every message ends with a line terminator:
            // messages "a" and "b" give "a", newline, "b", newline, and an empty list gives an
            // empty string.
            System.Text.StringBuilder messagebuilder = new System.Text.StringBuilder();
            foreach (string message in serviceIntegrationDeployment.Messages)
            {
                messagebuilder.AppendLine(message);
            }
            modelIntegrationDeployment.Message = messagebuilder.ToString();

            return modelIntegrationDeployment;
        }

        /// <summary>
        /// Mirrors the plain mapping except for target servers, which the scheduled form holds as a
        /// list; it is copied into a new List, so adding or removing servers on the model leaves
        /// the service object's list unchanged.
        /// </summary>
        private ScheduledIntegrationDeployment CreateModelIntegrationDeploymentFromServiceIntegrationDeployment(Seagull.Services.Deployment.ScheduledIntegrationDeployment serviceIntegrationDeployment)
        {
            ScheduledIntegrationDeployment modelIntegrationDeployment = new ScheduledIntegrationDeployment();
            modelIntegrationDeployment.Name = serviceIntegrationDeployment.Name;
            modelIntegrationDeployment.Description = serviceIntegrationDeployment.Description;

            modelIntegrationDeployment.IsTest = serviceIntegrationDeployment.IsTest;
            modelIntegrationDeployment.SourcePath = serviceIntegrationDeployment.SourcePath;
            modelIntegrationDeployment.GUID = serviceIntegrationDeployment.GUID;
            modelIntegrationDeployment.Status = serviceIntegrationDeployment.Status;
            modelIntegrationDeployment.ServiceInstanceName = serviceIntegrationDeployment.ServiceInstanceName;
            modelIntegrationDeployment.TargetServers = new List<string>(serviceIntegrationDeployment.TargetServers);
            modelIntegrationDeployment.Port = serviceIntegrationDeployment.Port;
            modelIntegrationDeployment.ContentXML = serviceIntegrationDeployment.ContentXML;
            modelIntegrationDeployment.DeploymentTimestamp = serviceIntegrationDeployment.DeploymentTimestamp;
            modelIntegrationDeployment.DeploymentSchedule = ClassUtility.DeepClone(serviceIntegrationDeployment.DeploymentSchedule);
            modelIntegrationDeployment.DeploymentRetrySettings = serviceIntegrationDeployment.DeploymentRetrySettings.Clone();
            modelIntegrationDeployment.DeploymentPlanName = serviceIntegrationDeployment.DeploymentPlanName;
            modelIntegrationDeployment.Checksum = serviceIntegrationDeployment.Checksum;
            modelIntegrationDeployment.Overwrite = serviceIntegrationDeployment.Overwrite;

            System.Text.StringBuilder messagebuilder = new System.Text.StringBuilder();
            foreach (string message in serviceIntegrationDeployment.Messages)
            {
                messagebuilder.AppendLine(message);
            }
            modelIntegrationDeployment.Message = messagebuilder.ToString();

            return modelIntegrationDeployment;
        }

        private DeploymentPlan CreateModelDeploymentPlanFromServiceDeploymentPlan(Seagull.Services.Deployment.DeploymentPlan serviceDeploymentPlan)
        {
            // The constructor has already created a fresh GUID and an empty Deployments list; the
            // GUID is then overwritten with the service value, and the list is filled by the loop
            // below.
            DeploymentPlan modelDeploymentPlan = new DeploymentPlan();
            modelDeploymentPlan.Name = serviceDeploymentPlan.Name;
            modelDeploymentPlan.DeploymentName = serviceDeploymentPlan.DeploymentName;
            modelDeploymentPlan.GUID = serviceDeploymentPlan.GUID;
            modelDeploymentPlan.PositionID = serviceDeploymentPlan.PositionID;
            modelDeploymentPlan.Checksum = serviceDeploymentPlan.Checksum;
            // Each settings entry is rebuilt field by field into a new
            // IntegrationDeploymentSettings with its own copied target-server list, so the plan's
            // Deployments never holds the service's instances.
            foreach (IntegrationDeploymentSettings deploymentSetting in serviceDeploymentPlan.Deployments)
            {
                IntegrationDeploymentSettings newDeploymentSettings = new IntegrationDeploymentSettings();
                newDeploymentSettings.Name = deploymentSetting.Name;
                newDeploymentSettings.Description = deploymentSetting.Description;
                newDeploymentSettings.IsTest = deploymentSetting.IsTest;
                newDeploymentSettings.SourcePath = deploymentSetting.SourcePath;
                newDeploymentSettings.TargetServers = new List<string>(deploymentSetting.TargetServers);
                newDeploymentSettings.ServicePort = deploymentSetting.ServicePort;
                newDeploymentSettings.ContentXML = deploymentSetting.ContentXML;
                newDeploymentSettings.DeploymentTimestamp = deploymentSetting.DeploymentTimestamp;
                newDeploymentSettings.DeploymentSchedule = ClassUtility.DeepClone(deploymentSetting.DeploymentSchedule);
                newDeploymentSettings.DeploymentRetrySettings = deploymentSetting.DeploymentRetrySettings.Clone();
                newDeploymentSettings.DeploymentPlanName = deploymentSetting.DeploymentPlanName;
                newDeploymentSettings.Overwrite = deploymentSetting.Overwrite;
                modelDeploymentPlan.Deployments.Add(newDeploymentSettings);
            }

            return modelDeploymentPlan;
        }
    }
}
