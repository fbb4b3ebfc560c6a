/*
 * Thin WCF client for the deployment contract: each instance method forwards one call to the
 * channel, and the static CreateClient factories decide the address. Server and port defaults come
 * from app settings when the type initializes. ReadConfiguration then scans the
 * system.serviceModel/client section once; if it lists an endpoint for the deployment contract, it
 * replaces those defaults with that endpoint's host and port and remembers its name.
 * CreateClient() and the ServerName and Port getters trigger that read, but the overloads taking a
 * server do not, so they see configured values only after one of those has run.
 */
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Services.Deployment.Contracts;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Seagull.Services.Deployment
{
    internal partial class IntegrationDeploymentServiceClient : WcfClientBase<IIntegrationDeploymentService>, IIntegrationDeploymentService
    {
        /// <summary>
        /// Set once the configuration section has been scanned and never reset, so once true the
        /// section is not read again.
        /// </summary>
        private static bool _haveReadConfigurationSettings = false;
        /// <summary>
        /// Empty until a matching endpoint is found; a non-blank value makes CreateClient() build
        /// the client from that named endpoint.
        /// </summary>
        private static string _endPointConfigurationName = String.Empty;
        private static string _serverName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
        private static int _portNumber = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        #region -- Constructors --
        private IntegrationDeploymentServiceClient() { }

        private IntegrationDeploymentServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress, System.Security.Principal.TokenImpersonationLevel.Identification)
        {

        }

        private IntegrationDeploymentServiceClient(string serverName, int portNumber)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/Deployment", serverName, portNumber)), null, System.Security.Principal.TokenImpersonationLevel.Identification)
        {

        }

        private IntegrationDeploymentServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, null, System.Security.Principal.TokenImpersonationLevel.Identification)
        {

        }
        #endregion

        #region -- Create Client --
        /// <summary>
        /// Prefers the named configuration endpoint; without one, it falls back to net.tcp on the
        /// default server and port.
        /// </summary>
        public static IntegrationDeploymentServiceClient CreateClient()
        {
            ReadConfiguration();

            if (!String.IsNullOrWhiteSpace(_endPointConfigurationName))
            {
                return new IntegrationDeploymentServiceClient(_endPointConfigurationName);
            }

            return new IntegrationDeploymentServiceClient(_serverName, _portNumber);
        }
        /// <summary>
        /// Uses _portNumber as it stands, without reading the configuration first.
        /// </summary>
        public static IntegrationDeploymentServiceClient CreateClient(string serverName)
        {
            return CreateClient(serverName, _portNumber);
        }

        public static IntegrationDeploymentServiceClient CreateClient(string serverName, int portNumber)
        {
            return CreateClient(WcfClientBase<IIntegrationDeploymentService>.TcpBinding, serverName, portNumber);
        }

        /// <summary>
        /// Blank server names and ports of zero or less are replaced by the static defaults. For
        /// example, (binding, "", 0) targets the default server on the default port, while
        /// (binding, "hostA", -1) keeps hostA with the default port.
        /// </summary>
        public static IntegrationDeploymentServiceClient CreateClient(Binding binding, string serverName, int portNumber)
        {
            string actualSeverName = _serverName;
            int actualPortNumber = _portNumber;

            if (!String.IsNullOrWhiteSpace(serverName))
            {
                actualSeverName = serverName;
            }

            if (portNumber > 0)
            {
                actualPortNumber = portNumber;
            }

            return new IntegrationDeploymentServiceClient(binding, actualSeverName, actualPortNumber);
        }
        #endregion

        #region -- Server Name (static) --
        /// <summary>
        /// Reads the configuration first, so the value is the configured endpoint's host when one
        /// exists.
        /// </summary>
        public static string ServerName
        {
            get
            {
                ReadConfiguration();
                return _serverName;
            }
        }
        #endregion

        #region -- Port (static) --
        public static int Port
        {
            get
            {
                ReadConfiguration();
                return _portNumber;
            }
        }
        #endregion

        #region -- Ping --
        /// <summary>
        /// This and every following instance method forward straight to Channel; this class adds no
        /// translation or error handling.
        /// </summary>
        public bool Ping()
        {
            return Channel.Ping();
        }
        #endregion

        #region -- AddIntegrationDeployment --
        public AddDeploymentResponse AddDeployment(AddDeploymentRequest request)
        {
            return Channel.AddDeployment(request);
        }
        #endregion

        #region -- RemoveScheduledIntegrationDeployment --
        public bool RemoveScheduledDeployment(Guid deploymentGUID)
        {
            return Channel.RemoveScheduledDeployment(deploymentGUID);
        }
        #endregion

        #region -- DeployScheduledIntegrationDeploymentNow --
        public bool DeployScheduledDeploymentNow(Guid deploymentGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            return Channel.DeployScheduledDeploymentNow(deploymentGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
        }
        #endregion

        #region -- UpdateScheduledIntegrationDeployment --
        public UpdateScheduledDeploymentResponse UpdateScheduledDeployment(UpdateScheduledDeploymentRequest request)
        {
            return Channel.UpdateScheduledDeployment(request);
        }
        #endregion

        #region -- GetIntegrationDeployments --
        public List<IntegrationDeploymentContract> GetDeploymentCollection()
        {
            return Channel.GetDeploymentCollection();
        }
        #endregion

        #region -- GetScheduledIntegrationDeployments --
        public List<ScheduleIntegrationDeploymentContract> GetScheduledDeploymentCollection()
        {
            return Channel.GetScheduledDeploymentCollection();
        }
        #endregion

        #region -- AddDeploymentPlan --
        public bool AddDeploymentPlan(string planXML, bool hasSpecificOrder)
        {
            return Channel.AddDeploymentPlan(planXML, hasSpecificOrder);
        }
        #endregion

        #region -- RemoveDeploymentPlan --
        public bool RemoveDeploymentPlan(Guid planGUID)
        {
            return Channel.RemoveDeploymentPlan(planGUID);
        }
        #endregion

        #region -- UpdateDeploymentPlan --
        public bool UpdateDeploymentPlan(string planXML)
        {
            return Channel.UpdateDeploymentPlan(planXML);
        }
        #endregion

        #region -- SubmitDeploymentPlan --
        public bool SubmitDeploymentPlan(Guid planGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            return Channel.SubmitDeploymentPlan(planGUID, userChoseToOverwrite, out targetServersWithAlreadyDeployedIntegrationFile);
        }
        #endregion

        #region -- GetDeploymentPlanNames --
        public List<DeploymentPlanContract> GetDeploymentPlanCollection()
        {
            return Channel.GetDeploymentPlanCollection();
        }
        #endregion

        #region -- GetUniqueDeploymentPlanName --
        public string GetUniqueDeploymentPlanName(string planName)
        {
            return Channel.GetUniqueDeploymentPlanName(planName);
        }
        #endregion

        #region -- ChangeDeploymentPlansOrder --
        public void ChangeDeploymentPlansOrder(List<KeyValuePair<Guid, int>> guids)
        {
            Channel.ChangeDeploymentPlansOrder(guids);
        }
        #endregion

        #region -- ClearDeploymentHistory --
        public void ClearDeploymentHistory()
        {
            Channel.ClearDeploymentHistory();
        }
        #endregion

        #region -- ReadConfiguration --
        private static void ReadConfiguration()
        {
            if (!_haveReadConfigurationSettings)
            {
                ClientSection clientSection = (System.ServiceModel.Configuration.ClientSection)System.Configuration.ConfigurationManager.GetSection("system.serviceModel/client");
                if (clientSection != null)
                {
                    foreach (ChannelEndpointElement channelEndpointElement in clientSection.Endpoints)
                    {
                        // Matches the full contract name with an ordinal, case-sensitive
                        // comparison. The loop does not stop at the first match, so if several
                        // endpoints name this contract, the last one listed supplies the name,
                        // host and port.
                        if (string.Equals("Seagull.Services.Deployment.Contracts.IIntegrationDeploymentService", channelEndpointElement.Contract))
                        {
                            _endPointConfigurationName = channelEndpointElement.Name;
                            _serverName = channelEndpointElement.Address.Host;
                            _portNumber = channelEndpointElement.Address.Port;
                        }
                    }
                }

                // Set even when there is no section or no matching endpoint, so the app-setting
                // defaults then stay in force.
                _haveReadConfigurationSettings = true;
            }
        }
        #endregion
    }
}
