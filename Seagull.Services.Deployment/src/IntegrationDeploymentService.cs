/*
 * Gives callers one object for talking to the remote deployment service. It holds a target server,
 * port and instance name, and each public operation opens a new
 * IntegrationDeploymentServiceClient, makes one call and disposes the client when its using block
 * ends. CreateServiceClient picks the endpoint according to _useConfigurationEndpoint, which
 * starts true only for the parameterless constructor and turns false once a server or port is
 * given. Outgoing calls copy IntegrationDeploymentSettings into request contracts. Incoming
 * contracts are copied back into local deployment, schedule, retry and plan objects by the private
 * Copy helpers, with enums converted by numeric cast.
 */
using System.Xml.Serialization;
using Seagull.Services.Deployment.Contracts;
using System.Collections.Generic;
using System.Security.Principal;
using System;
using System.ServiceModel;
using System.Security.Cryptography;
using Seagull.Framework.Services.Client;
using Seagull.Framework.Services;
using Seagull.Framework.Extensions;
using Seagull.Services.Integration.Management;

namespace Seagull.Services.Deployment
{
    public class IntegrationDeploymentService
    {
        #region -- Private Members --
        private const string _endpointConfigurationName = "DeploymentEndpointConfiguration";

        /// <summary>
        /// _serverName and _portNumber are the explicit target. CreateServiceClient ignores them
        /// while _useConfigurationEndpoint is true, but IsAlive always uses them.
        /// </summary>
        private string _serverName;
        private int _portNumber;
        /// <summary>
        /// When true, CreateServiceClient uses whatever the client finds in the application
        /// configuration. The Server and Port setters and the two explicit constructors clear it,
        /// and nothing sets it back to true.
        /// </summary>
        private bool _useConfigurationEndpoint = true;

        /// <summary>
        /// Read from application settings when the instance is built, with "Service" passed as the
        /// default; the InstanceName setter repeats the same lookup for blank values.
        /// </summary>
        private string _instanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Server and port come from the client's static properties, whose getters read the
        /// configuration first, so they hold a configured endpoint's host and port when one exists.
        /// _useConfigurationEndpoint stays true, so calls go through the configured endpoint
        /// itself.
        /// </summary>
        public IntegrationDeploymentService()
        {
            this._serverName = IntegrationDeploymentServiceClient.ServerName;
            this._portNumber = IntegrationDeploymentServiceClient.Port;
        }

        /// <summary>
        /// Targets the given server on the default client port and always bypasses the
        /// configuration endpoint. A blank integrationServer is stored as given, not defaulted, and
        /// only replaced by the default server later inside CreateClient.
        /// </summary>
        public IntegrationDeploymentService(string integrationServer, string serviceInstanceName)
        {
            this._serverName = integrationServer;
            this._portNumber = IntegrationDeploymentServiceClient.Port;
            this._instanceName = serviceInstanceName;
            this._useConfigurationEndpoint = false;
        }

        /// <summary>
        /// Unlike the Server and Port setters, this constructor stores the server and port as
        /// given. A port of zero or less stays in the field and is only swapped for the default
        /// inside CreateClient.
        /// </summary>
        public IntegrationDeploymentService(string integrationServer, int port, string serviceInstanceName)
        {
            this._serverName = integrationServer;
            this._portNumber = port;
            this._instanceName = serviceInstanceName;
            this._useConfigurationEndpoint = false;
        }
        #endregion

        #region -- Server Property --
        /// <summary>
        /// Gets or sets the deployment server.
        /// </summary>
        /// <value>The deployment server.</value>
        public string Server
        {
            get { return this._serverName; }
            set
            {
                // Blank input falls back to the default server rather than being stored. The
                // instance still switches to explicit server/port mode below, so even assigning an
                // empty string stops use of the configuration endpoint.
                if (String.IsNullOrWhiteSpace(value))
                {
                    this._serverName = IntegrationDeploymentServiceClient.ServerName;
                }
                else
                {
                    this._serverName = value;
                }

                this._useConfigurationEndpoint = false;
            }
        }
        #endregion

        #region -- Port Property --
        /// <summary>
        /// Gets or sets the port number.
        /// </summary>
        /// <value>The port number.</value>
        public int Port
        {
            get { return this._portNumber; }
            set
            {
                // Zero or negative ports count as unset. For example, Port = 0 stores
                // IntegrationDeploymentServiceClient.Port, which is the configured endpoint's port
                // if one was found and otherwise the app-setting default.
                if (value <= 0)
                {
                    this._portNumber = IntegrationDeploymentServiceClient.Port;
                }
                else
                {
                    this._portNumber = value;
                }

                this._useConfigurationEndpoint = false;
            }
        }
        #endregion

        #region -- InstanceName Property --
        /// <summary>
        /// Gets or sets the name of the integration service instance.
        /// </summary>
        /// <value>The name of the integration service instance.</value>
        public string InstanceName
        {
            get { return this._instanceName; }
            // Unlike Server and Port, changing the instance name leaves _useConfigurationEndpoint
            // untouched.
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    this._instanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
                }
                else
                {
                    this._instanceName = value;
                }
            }
        }
        #endregion

        #region -- IsAlive --
        /// <summary>
        /// Determines whether this instance is alive.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is alive; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAlive()
        {
            try
            {
                // Uses its own NetTcpBinding with a send timeout of 2.0 seconds so an unreachable
                // host fails quickly. It always dials Server and Port directly, even when the
                // other calls would go through the configured endpoint.
                NetTcpBinding binding = new NetTcpBinding();
                binding.SendTimeout = TimeSpan.FromSeconds(Convert.ToDouble(2));
                binding.Name = "QuickTCPSendTimeout";

                using (IntegrationDeploymentServiceClient serviceClient = IntegrationDeploymentServiceClient.CreateClient(binding, this.Server, this.Port))
                {
                    // Only whether Ping completes without an exception matters; its boolean result
                    // is not examined.
                    serviceClient.Ping();
                }
                return true;
            }
            catch
            {
                // Every exception, from binding setup through channel creation, the call itself or
                // disposal, is swallowed and reported as not alive.
                return false;
            }
        }
        #endregion

        #region -- AddIntegrationDeployment --
        /// <summary>
        /// Sends a new deployment built from integrationDeploymentSettings and passes the service's
        /// DeployMethod, messages and already-deployed server list back through the out parameters.
        /// It returns true whenever the call completes; failures surface only as exceptions, so
        /// callers must catch them rather than test the result. The settings and their
        /// TargetServers, DeploymentRetrySettings and DeploymentSchedule must all be non-null,
        /// since each is dereferenced or copied here.
        /// </summary>
        public bool AddDeployment(IntegrationDeploymentSettings integrationDeploymentSettings, out DeployMethod outDeployMethod, out List<string> deployMessages, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                // TargetServers is copied into a new list, so the request holds its own list
                // instance rather than the caller's.
                AddDeploymentRequest addIntegrationDeploymentRequest = new AddDeploymentRequest
                {
                    Name = integrationDeploymentSettings.Name,
                    ContentBytes = integrationDeploymentSettings.ContentBytes,
                    Description = integrationDeploymentSettings.Description,
                    TargetServers = new List<string>(integrationDeploymentSettings.TargetServers),
                    Port = integrationDeploymentSettings.ServicePort,
                    IsTest = integrationDeploymentSettings.IsTest,
                    ContentXML = integrationDeploymentSettings.ContentXML,
                    SourcePath = integrationDeploymentSettings.SourcePath,
                    DeploymentTimestamp = integrationDeploymentSettings.DeploymentTimestamp,
                    DeploymentRetrySettingsContract = new DeploymentRetrySettingsContract(integrationDeploymentSettings.DeploymentRetrySettings.RetryDeployment,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.RetryWhenServiceStarts,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.DeploymentRetries,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.TimeBetweenRetries),
                    Overwrite = integrationDeploymentSettings.Overwrite
                };

                // The schedule contract is created first and then filled in place, because the
                // copy helper writes into its existing Schedule object instead of returning a new
                // one.
                addIntegrationDeploymentRequest.DeploymentScheduleContract = new DeploymentScheduleContract();
                this.CopyDeploymentScheduleToDeploymentScheduleContract(integrationDeploymentSettings.DeploymentSchedule, addIntegrationDeploymentRequest.DeploymentScheduleContract);

                AddDeploymentResponse addIntegrationDeploymentResponse = serviceClient.AddDeployment(addIntegrationDeploymentRequest);

                // The response lists are handed out as received, not copied.
                outDeployMethod = addIntegrationDeploymentResponse.DeployMethod;
                deployMessages = addIntegrationDeploymentResponse.Messages;
                targetServersWithAlreadyDeployedIntegrationFile = addIntegrationDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile;

                return true;
            }
        }
        #endregion

        #region -- DeployScheduledIntegrationDeploymentNow --
        /// <summary>
        /// The out list is filled by the service call, and the returned boolean is the service's
        /// own answer, passed through unchanged.
        /// </summary>
        public bool DeployScheduledDeploymentNow(Guid integrationDeploymentGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.DeployScheduledDeploymentNow(integrationDeploymentGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
            }
        }
        #endregion

        #region -- RemoveScheduledIntegrationDeployment --
        public bool RemoveScheduledDeployment(Guid integrationDeploymentGUID)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                // The service's boolean is returned unchanged; this class adds no check that the
                // GUID exists.
                return serviceClient.RemoveScheduledDeployment(integrationDeploymentGUID);
            }
        }
        #endregion

        #region -- UpdateScheduledIntegrationDeployment --
        /// <summary>
        /// Builds the same request shape as AddDeployment plus the GUID of the scheduled deployment
        /// being replaced. It returns true whenever the call completes without throwing, and the
        /// same non-null rules for the settings apply.
        /// </summary>
        public bool UpdateScheduledDeployment(Guid integrationDeploymentGUID, IntegrationDeploymentSettings integrationDeploymentSettings, out DeployMethod outDeployMethod, out List<string> deployMessages, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                UpdateScheduledDeploymentRequest updateIntegrationDeploymentRequest = new UpdateScheduledDeploymentRequest
                {
                    GUID = integrationDeploymentGUID,
                    Name = integrationDeploymentSettings.Name,
                    ContentBytes = integrationDeploymentSettings.ContentBytes,
                    Description = integrationDeploymentSettings.Description,
                    TargetServers = new List<string>(integrationDeploymentSettings.TargetServers),
                    Port = integrationDeploymentSettings.ServicePort,
                    IsTest = integrationDeploymentSettings.IsTest,
                    ContentXML = integrationDeploymentSettings.ContentXML,
                    SourcePath = integrationDeploymentSettings.SourcePath,
                    DeploymentTimestamp = integrationDeploymentSettings.DeploymentTimestamp,
                    DeploymentRetrySettingsContract = new DeploymentRetrySettingsContract(integrationDeploymentSettings.DeploymentRetrySettings.RetryDeployment,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.RetryWhenServiceStarts,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.DeploymentRetries,
                                                                                          integrationDeploymentSettings.DeploymentRetrySettings.TimeBetweenRetries),
                    Overwrite = integrationDeploymentSettings.Overwrite
                };

                // Filled in place by the helper, as in AddDeployment.
                updateIntegrationDeploymentRequest.DeploymentScheduleContract = new DeploymentScheduleContract();
                this.CopyDeploymentScheduleToDeploymentScheduleContract(integrationDeploymentSettings.DeploymentSchedule, updateIntegrationDeploymentRequest.DeploymentScheduleContract);

                UpdateScheduledDeploymentResponse updateScheduledDeploymentResponse = serviceClient.UpdateScheduledDeployment(updateIntegrationDeploymentRequest);

                outDeployMethod = updateScheduledDeploymentResponse.DeployMethod;
                deployMessages = updateScheduledDeploymentResponse.Messages;
                targetServersWithAlreadyDeployedIntegrationFile = updateScheduledDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile;

                return true;
            }
        }
        #endregion

        #region -- GetIntegrationDeployments --
        /// <summary>
        /// The service must return a list, possibly empty, because the converter walks it with
        /// foreach and a null result would throw NullReferenceException.
        /// </summary>
        public List<IntegrationDeployment> GetDeploymentCollection()
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                List<IntegrationDeploymentContract> deployments = serviceClient.GetDeploymentCollection();
                return CopyDeploymentContractListToDeploymentList(deployments);
            }
        }
        #endregion

        #region -- GetScheduledIntegrationDeployments --
        /// <summary>
        /// Same rule as GetDeploymentCollection: an empty result must arrive as an empty list, not
        /// null.
        /// </summary>
        public List<ScheduledIntegrationDeployment> GetScheduledDeploymentCollection()
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                List<ScheduleIntegrationDeploymentContract> deployments = serviceClient.GetScheduledDeploymentCollection();
                return CopyScheduledDeploymentContractListToScheduledDeploymentList(deployments);
            }
        }
        #endregion

        #region -- AddDeploymentPlan --
        /// <summary>
        /// planXML is forwarded as a string, with no parsing or validation in this class.
        /// </summary>
        public bool AddDeploymentPlan(string planXML, bool hasSpecificOrder)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.AddDeploymentPlan(planXML, hasSpecificOrder);
            }
        }
        #endregion

        #region -- RemoveDeploymentPlan --
        public bool RemoveDeploymentPlan(Guid planGUID)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.RemoveDeploymentPlan(planGUID);
            }
        }
        #endregion

        #region -- UpdateDeploymentPlan --
        public bool UpdateDeploymentPlan(string planXML)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.UpdateDeploymentPlan(planXML);
            }
        }
        #endregion

        #region -- SubmitDeploymentPlan --
        /// <summary>
        /// Works like DeployScheduledDeploymentNow, but for a whole plan identified by planGUID,
        /// with the overwrite choice and the already-deployed server list handled the same way.
        /// </summary>
        public bool SubmitDeploymentPlan(Guid planGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.SubmitDeploymentPlan(planGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
            }
        }
        #endregion

        #region -- GetDeploymentPlanNames --
        public List<DeploymentPlan> GetDeploymentPlanCollection()
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                List<DeploymentPlanContract> deploymentPlans = serviceClient.GetDeploymentPlanCollection();
                return CopyDeploymentPlanContractListToDeploymentPlanList(deploymentPlans);
            }
        }
        #endregion

        #region -- GetUniqueDeploymentPlanName --
        /// <summary>
        /// The uniqueness decision is made by the remote call; this method only relays planName and
        /// the reply.
        /// </summary>
        public string GetUniqueDeploymentPlanName(string planName)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                return serviceClient.GetUniqueDeploymentPlanName(planName);
            }
        }
        #endregion

        #region -- ChangeDeploymentPlansOrder --
        /// <summary>
        /// Each pair couples a plan GUID with an integer. The list is forwarded as is, with no
        /// check for duplicate GUIDs or integers.
        /// </summary>
        public void ChangeDeploymentPlansOrder(List<KeyValuePair<Guid, int>> guids)
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                serviceClient.ChangeDeploymentPlansOrder(guids);
            }
        }
        #endregion

        #region -- ClearDeploymentHistory --
        /// <summary>
        /// No confirmation comes back, so a failed call shows up only as an exception.
        /// </summary>
        public void ClearDeploymentHistory()
        {
            using (IntegrationDeploymentServiceClient serviceClient = this.CreateServiceClient())
            {
                serviceClient.ClearDeploymentHistory();
            }
        }
        #endregion

        #region -- CreateServiceClient --
        /// <summary>
        /// The one place that picks the endpoint. With _useConfigurationEndpoint false, it connects
        /// to Server and Port over the client's default TCP binding. Otherwise the parameterless
        /// factory uses the configured endpoint name if one matched, or the default server and port
        /// if none did.
        /// </summary>
        private IntegrationDeploymentServiceClient CreateServiceClient()
        {
            if (!this._useConfigurationEndpoint)
            {
                return IntegrationDeploymentServiceClient.CreateClient(this.Server, this.Port);
            }

            return IntegrationDeploymentServiceClient.CreateClient();
        }
        #endregion

        #region -- CopyDeploymentContractListToDeploymentList --
        /// <summary>
        /// Builds a new IntegrationDeployment for each contract, keeping the service's order. An
        /// empty input gives an empty list and a null input throws.
        /// </summary>
        private List<IntegrationDeployment> CopyDeploymentContractListToDeploymentList(List<IntegrationDeploymentContract> deploymentContracts)
        {
            List<IntegrationDeployment> deployments = new List<IntegrationDeployment>();
            IntegrationDeployment deployment;

            foreach (IntegrationDeploymentContract deploymentContract in deploymentContracts)
            {
                deployment = new IntegrationDeployment();
                this.CopyDeploymentContractToDeployment(deploymentContract, deployment);

                deployments.Add(deployment);
            }

            return deployments;
        }
        #endregion

        #region -- CopyDeploymentContractToDeployment --
        /// <summary>
        /// Copies field by field into an existing object. Messages is duplicated into a new list
        /// and must not be null. Schedule and retry settings are written into objects the target
        /// already holds, so a new IntegrationDeployment must come with both set. Status is
        /// converted by numeric cast, so IntegrationDeploymentStatus must agree numerically with
        /// what the contract carries; an unmatched number is kept as is rather than rejected.
        /// </summary>
        private void CopyDeploymentContractToDeployment(IntegrationDeploymentContract from, IntegrationDeployment to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.Description = from.Description;
            to.IsTest = from.IsTest;
            to.ContentXML = from.ContentXML;
            to.SourcePath = from.SourcePath;
            to.Port = from.Port;
            to.TargetServer = from.TargetServer;
            to.ServiceInstanceName = from.ServiceInstanceName;
            to.Status = (IntegrationDeploymentStatus)from.Status;
            to.DeploymentTimestamp = from.DeploymentTimestamp;
            to.Messages = new List<string>(from.Messages);
            to.DeploymentPlanName = from.DeploymentPlanName;
            to.Checksum = from.Checksum;
            to.Overwrite = from.Overwrite;
            this.CopyDeploymentScheduleContractToDeploymentSchedule(from.DeploymentScheduleContract, to.DeploymentSchedule);
            this.CopyDeploymentRetrySettingsContractToToDeploymentRetrySettings(from.DeploymentRetrySettingsContract, to.DeploymentRetrySettings);

        }
        #endregion

        #region -- CopyScheduledDeploymentContractListToScheduledDeploymentList --
        /// <summary>
        /// Same pattern as CopyDeploymentContractListToDeploymentList, for scheduled deployments; a
        /// null input throws.
        /// </summary>
        private List<ScheduledIntegrationDeployment> CopyScheduledDeploymentContractListToScheduledDeploymentList(List<ScheduleIntegrationDeploymentContract> deploymentContracts)
        {
            List<ScheduledIntegrationDeployment> deployments = new List<ScheduledIntegrationDeployment>();
            ScheduledIntegrationDeployment deployment;

            foreach (ScheduleIntegrationDeploymentContract deploymentContract in deploymentContracts)
            {
                deployment = new ScheduledIntegrationDeployment();
                this.CopyScheduledDeploymentContractToScheduledDeployment(deploymentContract, deployment);

                deployments.Add(deployment);
            }

            return deployments;
        }
        #endregion

        #region -- CopyScheduledDeploymentContractToScheduledDeployment --
        /// <summary>
        /// Differs from CopyDeploymentContractToDeployment in carrying a list of target servers,
        /// copied into a new list, instead of a single TargetServer. TargetServers and Messages
        /// must both be non-null, and schedule and retry data again fill objects the target already
        /// holds.
        /// </summary>
        private void CopyScheduledDeploymentContractToScheduledDeployment(ScheduleIntegrationDeploymentContract from, ScheduledIntegrationDeployment to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.Description = from.Description;
            to.IsTest = from.IsTest;
            to.ContentXML = from.ContentXML;
            to.SourcePath = from.SourcePath;
            to.Port = from.Port;
            to.TargetServers = new List<string>(from.TargetServers);
            to.ServiceInstanceName = from.ServiceInstanceName;
            to.Status = (IntegrationDeploymentStatus)from.Status;
            to.DeploymentTimestamp = from.DeploymentTimestamp;
            to.Messages = new List<String>(from.Messages);
            to.DeploymentPlanName = from.DeploymentPlanName;
            to.Checksum = from.Checksum;

            this.CopyDeploymentScheduleContractToDeploymentSchedule(from.DeploymentScheduleContract, to.DeploymentSchedule);
            this.CopyDeploymentRetrySettingsContractToToDeploymentRetrySettings(from.DeploymentRetrySettingsContract, to.DeploymentRetrySettings);
            to.Overwrite = from.Overwrite;
        }
        #endregion

        #region -- CopyDeploymentScheduleToDeploymentScheduleContract --
        /// <summary>
        /// Fills an existing schedule contract from the local schedule. Each enum is cast by
        /// numeric value between the local and Contracts types, so both sets of definitions must
        /// keep identical numbers. For example, a DaysOfWeek value of 3 becomes whatever the
        /// contract type means by 3, named member or not.
        /// </summary>
        private void CopyDeploymentScheduleToDeploymentScheduleContract(DeploymentSchedule from, DeploymentScheduleContract to)
        {
            to.DeploymentScheduleMethod = (Contracts.DeploymentScheduleMethod)from.DeploymentScheduleMethod;

            to.Schedule.StartTime = from.Schedule.StartTime;
            to.Schedule.DaysOfWeek = (Contracts.DaysOfTheWeek)from.Schedule.DaysOfWeek;
            to.Schedule.MonthsOfYear = (Contracts.Months)from.Schedule.MonthsOfYear;
            // CopyTo at index 0 overwrites the destination in place. The destination must already
            // exist and hold at least as many elements as the source, or CopyTo throws. Any
            // destination elements beyond the source's length keep their old values.
            from.Schedule.DaysOfMonth.CopyTo(to.Schedule.DaysOfMonth, 0);
            to.Schedule.WeeksInterval = from.Schedule.WeeksInterval;
            to.Schedule.WeeksOfMonth = (Contracts.WeeksOfTheMonth)from.Schedule.WeeksOfMonth;
            to.Schedule.RunOnLastDayOfMonth = from.Schedule.RunOnLastDayOfMonth;
        }
        #endregion

        #region -- CopyDeploymentScheduleContractToDeploymentSchedule --
        /// <summary>
        /// Mirror of the method above for data coming back from the service, casting Contracts
        /// enums to their local counterparts under the same numeric-match rule.
        /// </summary>
        private void CopyDeploymentScheduleContractToDeploymentSchedule(DeploymentScheduleContract from, DeploymentSchedule to)
        {
            to.DeploymentScheduleMethod = (DeploymentScheduleMethod)from.DeploymentScheduleMethod;

            to.Schedule.StartTime = from.Schedule.StartTime;
            to.Schedule.DaysOfWeek = (DaysOfTheWeek)from.Schedule.DaysOfWeek;
            to.Schedule.MonthsOfYear = (Months)from.Schedule.MonthsOfYear;
            // Same in-place copy rule: the target schedule's DaysOfMonth must already be allocated
            // and at least as long as the source.
            from.Schedule.DaysOfMonth.CopyTo(to.Schedule.DaysOfMonth, 0);
            to.Schedule.WeeksInterval = from.Schedule.WeeksInterval;
            to.Schedule.WeeksOfMonth = (WeeksOfTheMonth)from.Schedule.WeeksOfMonth;
            to.Schedule.RunOnLastDayOfMonth = from.Schedule.RunOnLastDayOfMonth;
        }
        #endregion

        #region -- CopyDeploymentRetrySettingsContractToToDeploymentRetrySettings --
        /// <summary>
        /// Plain value copy into an existing retry settings object; both from and to must be
        /// non-null.
        /// </summary>
        private void CopyDeploymentRetrySettingsContractToToDeploymentRetrySettings(DeploymentRetrySettingsContract from, DeploymentRetrySettings to)
        {
            to.RetryDeployment = from.RetryDeployment;
            to.RetryWhenServiceStarts = from.RetryWhenServiceStarts;
            to.DeploymentRetries = from.DeploymentRetries;
            to.TimeBetweenRetries = from.TimeBetweenRetries;
        }
        #endregion

        #region -- CopyDeploymentPlanContractListToDeploymentPlanList --
        /// <summary>
        /// One DeploymentPlan per contract, in the order the service returned them; a null input
        /// throws.
        /// </summary>
        private List<DeploymentPlan> CopyDeploymentPlanContractListToDeploymentPlanList(List<DeploymentPlanContract> deploymentPlanContracts)
        {
            List<DeploymentPlan> deploymentPlans = new List<DeploymentPlan>();
            DeploymentPlan deploymentPlan;

            foreach (DeploymentPlanContract deploymentPlanContract in deploymentPlanContracts)
            {
                deploymentPlan = new DeploymentPlan();
                this.CopyDeploymentPlanContractToDeploymentPlan(deploymentPlanContract, deploymentPlan);

                deploymentPlans.Add(deploymentPlan);
            }

            return deploymentPlans;
        }
        #endregion

        #region -- CopyDeploymentPlanContractToDeploymentPlan --
        /// <summary>
        /// Appends to to.Deployments rather than replacing it, so the target must arrive with a
        /// non-null, empty list; running this twice on the same plan would duplicate every entry.
        /// Each entry gets a new IntegrationDeploymentSettings whose schedule and retry objects are
        /// filled in place, as with deployments.
        /// </summary>
        private void CopyDeploymentPlanContractToDeploymentPlan(DeploymentPlanContract from, DeploymentPlan to)
        {
            to.Name = from.Name;
            to.DeploymentName = from.DeploymentName;
            to.GUID = from.GUID;
            to.PositionID = from.PositionID;
            to.Checksum = from.Checksum;

            IntegrationDeploymentSettings integrationDeploymentSettings;
            foreach (IntegrationDeploymentSettingsContract integrationDeploymentSettingsContract in from.DeploymentsContract)
            {
                integrationDeploymentSettings = new IntegrationDeploymentSettings();
                integrationDeploymentSettings.Name = integrationDeploymentSettingsContract.Name;
                integrationDeploymentSettings.Description = integrationDeploymentSettingsContract.Description;
                integrationDeploymentSettings.IsTest = integrationDeploymentSettingsContract.IsTest;
                integrationDeploymentSettings.SourcePath = integrationDeploymentSettingsContract.SourcePath;
                // Copied into a new list, so the contract's TargetServers must be non-null.
                integrationDeploymentSettings.TargetServers = new List<string>(integrationDeploymentSettingsContract.TargetServers);
                integrationDeploymentSettings.ServicePort = integrationDeploymentSettingsContract.ServicePort;
                integrationDeploymentSettings.ContentXML = integrationDeploymentSettingsContract.ContentXML;
                integrationDeploymentSettings.DeploymentTimestamp = integrationDeploymentSettingsContract.DeploymentTimestamp;

                this.CopyDeploymentScheduleContractToDeploymentSchedule(integrationDeploymentSettingsContract.DeploymentScheduleContract, integrationDeploymentSettings.DeploymentSchedule);
                this.CopyDeploymentRetrySettingsContractToToDeploymentRetrySettings(integrationDeploymentSettingsContract.DeploymentRetrySettingsContract, integrationDeploymentSettings.DeploymentRetrySettings);

                integrationDeploymentSettings.DeploymentPlanName = integrationDeploymentSettingsContract.DeploymentPlanName;
                integrationDeploymentSettings.Overwrite = integrationDeploymentSettingsContract.Overwrite;

                to.Deployments.Add(integrationDeploymentSettings);
            }
        } 
        #endregion
    }
}
