/*
 * Management-side wrapper around IntegrationServiceClient that deploys, finds, lists and removes
 * integration files, lists integrations and their actions, reads action status, starts and stops
 * integrations and replays recorded events. Every operation opens its own client through
 * CreateServiceClient inside a using block, so no connection stays open between calls. The
 * endpoint is either the configured one or one built from Server, Port and InstanceName, and the
 * constructors and the Server and Port setters decide which. Service contracts are copied into the
 * local IntegrationFile, Integration, AutomationAction and ActionStatusPoint types by the private
 * copy helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Seagull.Framework.Extensions;
using Seagull.Services.Integration.Contracts.Management;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Seagull.Services.Integration.Management
{
    public class IntegrationService
    {
        #region Members
        private const string _endpointConfigurationName = "IntegrationEndpointConfiguration";
        /// <summary>
        /// Server and port used when the explicit endpoint is chosen; the default constructor fills
        /// them from IntegrationServiceClient's defaults.
        /// </summary>
        private string _serverName;
        private int _portNumber;
        /// <summary>
        /// Stays true until a constructor with a server argument runs or Server or Port is set.
        /// While it is true, CreateServiceClient uses the configured endpoint and ignores Server,
        /// Port and InstanceName.
        /// </summary>
        private bool _useConfigurationEndpoint = true;
        /// <summary>
        /// Read from the app setting ServiceSettings.DefaultInstanceName, falling back to
        /// "Service". The field initializer runs before every constructor body, so the second and
        /// third constructors overwrite this value.
        /// </summary>
        private string _instanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
        #endregion

        #region Constructors
        /// <summary>
        /// Keeps the configured endpoint, but still records the default server and port, because
        /// IsAlive always builds an explicit endpoint from them.
        /// </summary>
        public IntegrationService()
        {
            _serverName = IntegrationServiceClient.ServerName;
            _portNumber = IntegrationServiceClient.Port;
        }

        /// <summary>
        /// Selects the explicit endpoint on the default port. serviceInstanceName is stored as
        /// given, without the blank-name fallback that the InstanceName setter applies.
        /// </summary>
        public IntegrationService(string integrationServer, string serviceInstanceName)
        {
            _serverName = integrationServer;
            _portNumber = IntegrationServiceClient.Port;
            _instanceName = serviceInstanceName;
            _useConfigurationEndpoint = false;
        }

        /// <summary>
        /// Same as the previous constructor with an explicit port. Port is stored as given, so zero
        /// or negative values are not replaced here as they are in the Port setter.
        /// </summary>
        public IntegrationService(string integrationServer, int port, string serviceInstanceName)
        {
            _serverName = integrationServer;
            _portNumber = port;
            _instanceName = serviceInstanceName;
            _useConfigurationEndpoint = false;
        }
        #endregion

        #region Properties
        public string Server
        {
            get
            {
                return _serverName;
            }
            set
            {
                // A null, empty or whitespace server falls back to the default server name. In
                // both cases the instance switches to the explicit endpoint.
                if (string.IsNullOrWhiteSpace(value) == true)
                {
                    _serverName = IntegrationServiceClient.ServerName;
                }
                else
                {
                    _serverName = value;
                }
                _useConfigurationEndpoint = false;
            }
        }

        public int Port
        {
            get
            {
                return _portNumber;
            }
            set
            {
                // Zero or negative ports fall back to the default; for example, Port = 0 stores
                // IntegrationServiceClient.Port. As with Server, setting the port selects the
                // explicit endpoint.
                if (value <= 0)
                {
                    _portNumber = IntegrationServiceClient.Port;
                }
                else
                {
                    _portNumber = value;
                }
                _useConfigurationEndpoint = false;
            }
        }

        public string InstanceName
        {
            get
            {
                return _instanceName;
            }
            // Unlike Server and Port, setting the instance name does not switch endpoints. On a
            // default-constructed instance it only affects CreateServiceClient once Server or Port
            // has been set, while IsAlive uses it in every case.
            set
            {
                // A blank name re-reads the configured default instance name and its "Service"
                // fallback.
                if (string.IsNullOrWhiteSpace(value) == true)
                {
                    _instanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
                }
                else
                {
                    _instanceName = value;
                }
            }
        }
        #endregion

        #region Service methods
        /// <summary>
        /// Reachability probe. It returns true only if the Ping round trip and the client's
        /// disposal both finish without an exception; connection failures, timeouts and faults all
        /// return false instead of propagating.
        /// </summary>
        public bool IsAlive()
        {
            try
            {
                // Uses its own binding with a two-second send timeout, so an unreachable server
                // fails fast instead of waiting out the normal timeout.
                NetTcpBinding bindingWithQuickSendTimeout = new NetTcpBinding() { SendTimeout = TimeSpan.FromSeconds(2), Name = "QuickTCPSendTimeout" };

                // Always targets Server, Port and InstanceName directly, even when the other calls
                // would use the configured endpoint.
                using (IntegrationServiceClient client = IntegrationServiceClient.CreateClient(bindingWithQuickSendTimeout, Server, Port, InstanceName))
                {
                    client.Ping();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends XML content with the test and overwrite flags and returns the stored file, or null
        /// when the response carries none. outDeployMethod reports how the service handled the
        /// deployment and is assigned only if AddIntegrationFile returns.
        /// </summary>
        public IntegrationFile DeployIntegrationFileFromContent(DeploySettings deploySettings, out DeployMethod outDeployMethod)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                AddIntegrationFileRequest addRequest = new AddIntegrationFileRequest()
                {
                    ContentXml = deploySettings.XMLContent,
                    SourcePath = deploySettings.SourcePath,
                    IsTestInstance = deploySettings.IsTest,
                    Overwrite = deploySettings.Overwrite
                };

                AddIntegrationFileResponse fileResponse = client.AddIntegrationFile(addRequest);

                // This cast converts by numeric value, so the values of the contract's deploy
                // method and the local DeployMethod must stay aligned.
                outDeployMethod = (DeployMethod)fileResponse.DeployMethod;

                if (fileResponse.IntegrationFile != null)
                {
                    IntegrationFile integrationFile = new IntegrationFile();
                    this.CopyIntegrationFileContractToIntegrationFile(fileResponse.IntegrationFile, integrationFile);

                    return integrationFile;
                }

                return null;
            }
        }

        /// <summary>
        /// Variant of the deploy call that sends the file as raw bytes instead of XML and leaves
        /// IsTestInstance at its default. It also returns the service's deploy messages.
        /// </summary>
        public IntegrationFile DeployLegacyCommanderFileFromContent(byte[] commanderTlFile, string sourcePath, bool overwrite, out DeployMethod outDeployMethod, out List<string> deployMessages)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                AddIntegrationFileRequest addRequest = new AddIntegrationFileRequest()
                {
                    ContentBytes = commanderTlFile,
                    SourcePath = sourcePath,
                    Overwrite = overwrite
                };

                AddIntegrationFileResponse fileResponse = client.AddIntegrationFile(addRequest);

                outDeployMethod = (DeployMethod)fileResponse.DeployMethod;
                // The response's list reference is handed to the caller unchanged.
                deployMessages = fileResponse.Messages;

                if (fileResponse.IntegrationFile != null)
                {
                    IntegrationFile integrationFile = new IntegrationFile();
                    this.CopyIntegrationFileContractToIntegrationFile(fileResponse.IntegrationFile, integrationFile);

                    return integrationFile;
                }

                return null;
            }
        }

        public bool RemoveIntegrationFile(Guid integrationFileGuid)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                RemoveIntegrationFileRequest removeRequest = new RemoveIntegrationFileRequest()
                {
                    GUID = integrationFileGuid
                };

                RemoveIntegrationFileResponse removeResponse = client.RemoveIntegrationFile(removeRequest);

                return removeResponse.DocumentRemoved;
            }
        }

        /// <summary>
        /// Convenience overload that asks the service not to return each file's XML content.
        /// </summary>
        public List<IntegrationFile> GetIntegrationFileCollection()
        {
            bool returnXmlContent = false;
            return GetIntegrationFileCollection(returnXmlContent);
        }

        /// <summary>
        /// Copies each returned contract into a new IntegrationFile, keeping the service's order;
        /// an empty response yields an empty list.
        /// </summary>
        public List<IntegrationFile> GetIntegrationFileCollection(bool returnXmlContentForEachIntegrationFile)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                IntegrationFileCollectionRequest request = new IntegrationFileCollectionRequest();
                request.ReturnXmlContent = returnXmlContentForEachIntegrationFile;

                IntegrationFileCollectionResponse collectionResponse = client.GetIntegrationFileCollection(request);

                List<IntegrationFile> integrationFiles = new List<IntegrationFile>();

                foreach (IntegrationFileContract integrationFileContract in collectionResponse.IntegrationFiles)
                {
                    IntegrationFile integrationFile = new IntegrationFile();
                    this.CopyIntegrationFileContractToIntegrationFile(integrationFileContract, integrationFile);
                    integrationFiles.Add(integrationFile);
                }

                return integrationFiles;
            }
        }

        /// <summary>
        /// Asks the service to remove every integration file in a single call.
        /// </summary>
        public void RemoveAllIntegrationFiles()
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                client.RemoveAllIntegrationFiles();
            }
        }

        /// <summary>
        /// Looks a file up by GUID and returns null when the response's Found flag is false. That
        /// null return comes after the using block, so the client is already disposed.
        /// </summary>
        public IntegrationFile FindIntegrationFile(Guid integrationFileGUID, bool returnXmlContent = false)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                FindIntegrationFileRequest request = new FindIntegrationFileRequest();
                request.SearchMethod = IntegrationFileSearchMethod.ByGUID;
                request.GUID = integrationFileGUID;
                request.ReturnXmlContent = returnXmlContent;

                FindIntegrationFileResponse response = client.FindIntegrationFile(request);
                if (response.Found == true)
                {
                    IntegrationFile integrationFile = new IntegrationFile();
                    this.CopyIntegrationFileContractToIntegrationFile(response.IntegrationFile, integrationFile);
                    return integrationFile;
                }
            }
            return null;
        }

        /// <summary>
        /// The same lookup, by name instead of GUID.
        /// </summary>
        public IntegrationFile FindIntegrationFile(string integrationFileName, bool returnXmlContent = false)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                FindIntegrationFileRequest request = new FindIntegrationFileRequest();
                request.SearchMethod = IntegrationFileSearchMethod.ByName;
                request.Name = integrationFileName;
                request.ReturnXmlContent = returnXmlContent;

                FindIntegrationFileResponse response = client.FindIntegrationFile(request);
                if (response.Found == true)
                {
                    IntegrationFile integrationFile = new IntegrationFile();
                    this.CopyIntegrationFileContractToIntegrationFile(response.IntegrationFile, integrationFile);
                    return integrationFile;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts the local file back into a contract before requesting its integrations. Only
        /// the fields that CopyIntegrationFileToIntegrationFileContract sets reach the service.
        /// </summary>
        public List<Integration> GetIntegrationCollection(IntegrationFile integrationFile)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                IntegrationFileContract integrationFileContract = new IntegrationFileContract();
                this.CopyIntegrationFileToIntegrationFileContract(integrationFile, integrationFileContract);

                List<IntegrationContract> integrationContracts = client.GetIntegrationCollection(integrationFileContract);
                return this.CopyIntegrationrContractListToIntegrationList(integrationContracts);
            }
        }

        /// <summary>
        /// Asks for a file's integrations by GUID alone, without sending any other file details.
        /// </summary>
        public List<Integration> GetIntegrationCollection(Guid integrationFileGUID)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                List<IntegrationContract> integrationContracts = client.GetIntegrationCollection(integrationFileGUID);

                return this.CopyIntegrationrContractListToIntegrationList(integrationContracts);
            }
        }

        public List<Integration> GetIntegrationCollection(IntegrationCollectionStatusFilter statusFilter)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                // This enum cast works by numeric value, so each IntegrationCollectionStatusFilter
                // member must have the same value as its IntegrationCollectionFilter counterpart.
                IntegrationCollectionFilter filter = (IntegrationCollectionFilter)statusFilter;

                List<IntegrationContract> integrationContracts = client.GetIntegrationCollection(filter);

                return CopyIntegrationrContractListToIntegrationList(integrationContracts);
            }
        }

        /// <summary>
        /// Unfiltered list of every integration the service reports.
        /// </summary>
        public List<Integration> GetIntegrationCollection()
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                List<IntegrationContract> integrationContracts = client.GetIntegrationCollection();

                return CopyIntegrationrContractListToIntegrationList(integrationContracts);
            }
        }

        /// <summary>
        /// Fetches one action's status and run statistics.
        /// GetIntegrationActionStatusPointCollection repeats the same contract-to-ActionStatusPoint
        /// mapping, so any change must be made in both places.
        /// </summary>
        public ActionStatusPoint GetIntegrationActionStatusPoint(Guid integrationFileGUID, Guid integrationGUID, Guid integrationActionGUID)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                IntegrationActionStatusPointRequest isspr = new IntegrationActionStatusPointRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    ActionGUID = integrationActionGUID
                };

                IntegrationActionStatusPointResponse response = client.GetIntegrationActionStatusPoint(isspr);

                IntegrationActionStatusPointContract integrationActionStatusPointContract = response.StatusPoint;

                ActionStatusPoint actionStatusPoint = new ActionStatusPoint()
                {
                    Valid = integrationActionStatusPointContract.Valid,
                    Name = integrationActionStatusPointContract.Name,
                    GUID = integrationActionStatusPointContract.GUID,
                    Status = (ActionStatus)integrationActionStatusPointContract.Status,
                    ErrorCountSinceStart = integrationActionStatusPointContract.ErrorCountSinceStart,
                    LastErrorMessage = integrationActionStatusPointContract.LastErrorMessage,
                    EventCountSinceStart = integrationActionStatusPointContract.EventCountSinceStart
                };

                // The durations are always copied; only the timestamps below are treated as
                // optional.
                actionStatusPoint.RunStatistics.RunTimeMilliseconds = integrationActionStatusPointContract.RunTimeMilliseconds;
                actionStatusPoint.RunStatistics.WaitToRunMilliseconds = integrationActionStatusPointContract.WaitToRunMilliseconds;

                // A tick count of zero marks a timestamp the service did not set, so the
                // RunStatistics value is left untouched. Any other count becomes new
                // DateTime(ticks), with Kind Unspecified, and this includes the Utc fields.
                if (integrationActionStatusPointContract.StartDateTimeTicks != 0)
                {
                    actionStatusPoint.RunStatistics.StartDateTime = new DateTime(integrationActionStatusPointContract.StartDateTimeTicks);
                }

                if (integrationActionStatusPointContract.StartDateTimeUtcTicks != 0)
                {
                    actionStatusPoint.RunStatistics.StartDateTimeUtc = new DateTime(integrationActionStatusPointContract.StartDateTimeUtcTicks);
                }

                if (integrationActionStatusPointContract.StopDateTimeTicks != 0)
                {
                    actionStatusPoint.RunStatistics.StopDateTime = new DateTime(integrationActionStatusPointContract.StopDateTimeTicks);
                }

                if (integrationActionStatusPointContract.StopDateTimeUtcTicks != 0)
                {
                    actionStatusPoint.RunStatistics.StopDateTimeUtc = new DateTime(integrationActionStatusPointContract.StopDateTimeUtcTicks);
                }

                if (integrationActionStatusPointContract.LastExecutedEventDateTimeTicks != 0)
                {
                    actionStatusPoint.RunStatistics.LastExecutedEventDateTime = new DateTime(integrationActionStatusPointContract.LastExecutedEventDateTimeTicks);
                }

                if (integrationActionStatusPointContract.LastExecutedEventDateTimeUtcTicks != 0)
                {
                    actionStatusPoint.RunStatistics.LastExecutedEventDateTimeUtc = new DateTime(integrationActionStatusPointContract.LastExecutedEventDateTimeUtcTicks);
                }

                return actionStatusPoint;
            }
        }

        /// <summary>
        /// Batch form of the status lookup. guids is passed to the service as given, and one
        /// ActionStatusPoint is built for each returned contract in response order, using the same
        /// zero-tick rule as the single lookup.
        /// </summary>
        public List<ActionStatusPoint> GetIntegrationActionStatusPointCollection(Guid integrationFileGUID, Dictionary<Guid, Guid> guids)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                IntegrationActionStatusPointCollectionRequest isspr = new IntegrationActionStatusPointCollectionRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    GUIDs = guids
                };

                List<ActionStatusPoint> statusPointCollection = new List<ActionStatusPoint>();

                IntegrationActionStatusPointCollectionResponse response = client.GetIntegrationActionStatusPointCollection(isspr);
                List<IntegrationActionStatusPointContract> statusPoints = response.StatusPointCollection;

                foreach (IntegrationActionStatusPointContract integrationActionStatusPointContract in statusPoints)
                {
                    ActionStatusPoint actionStatusPoint = new ActionStatusPoint()
                    {
                        Valid = integrationActionStatusPointContract.Valid,
                        Name = integrationActionStatusPointContract.Name,
                        GUID = integrationActionStatusPointContract.GUID,
                        Status = (ActionStatus)integrationActionStatusPointContract.Status,
                        ErrorCountSinceStart = integrationActionStatusPointContract.ErrorCountSinceStart,
                        LastErrorMessage = integrationActionStatusPointContract.LastErrorMessage,
                        EventCountSinceStart = integrationActionStatusPointContract.EventCountSinceStart
                    };

                    actionStatusPoint.RunStatistics.RunTimeMilliseconds = integrationActionStatusPointContract.RunTimeMilliseconds;
                    actionStatusPoint.RunStatistics.WaitToRunMilliseconds = integrationActionStatusPointContract.WaitToRunMilliseconds;


                    if (integrationActionStatusPointContract.StartDateTimeTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.StartDateTime = new DateTime(integrationActionStatusPointContract.StartDateTimeTicks);
                    }

                    if (integrationActionStatusPointContract.StartDateTimeUtcTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.StartDateTimeUtc = new DateTime(integrationActionStatusPointContract.StartDateTimeUtcTicks);
                    }

                    if (integrationActionStatusPointContract.StopDateTimeTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.StopDateTime = new DateTime(integrationActionStatusPointContract.StopDateTimeTicks);
                    }

                    if (integrationActionStatusPointContract.StopDateTimeUtcTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.StopDateTimeUtc = new DateTime(integrationActionStatusPointContract.StopDateTimeUtcTicks);
                    }

                    if (integrationActionStatusPointContract.LastExecutedEventDateTimeTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.LastExecutedEventDateTime = new DateTime(integrationActionStatusPointContract.LastExecutedEventDateTimeTicks);
                    }

                    if (integrationActionStatusPointContract.LastExecutedEventDateTimeUtcTicks != 0)
                    {
                        actionStatusPoint.RunStatistics.LastExecutedEventDateTimeUtc = new DateTime(integrationActionStatusPointContract.LastExecutedEventDateTimeUtcTicks);
                    }

                    statusPointCollection.Add(actionStatusPoint);
                }

                return statusPointCollection;
            }
        }

        /// <summary>
        /// Starts an integration. ActionGUID is also filled with the integration's own GUID, so the
        /// request names no separate action.
        /// </summary>
        public void StartIntegration(Guid integrationFileGUID, Guid integrationGUID)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                StartIntegrationRequest request = new StartIntegrationRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    ActionGUID = integrationGUID
                };

                client.StartIntegration(request);
            }
        }

        /// <summary>
        /// Mirrors StartIntegration and again sends the integration GUID as ActionGUID.
        /// </summary>
        public void StopIntegration(Guid integrationFileGUID, Guid integrationGUID)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                StopIntegrationRequest request = new StopIntegrationRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    ActionGUID = integrationGUID
                };

                client.StopIntegration(request);
            }
        }

        /// <summary>
        /// Lists the actions under the given file, integration and action GUIDs and converts them
        /// into AutomationAction objects.
        /// </summary>
        public List<AutomationAction> GetIntegrationActionCollection(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                GetActionCollectionRequest request = new GetActionCollectionRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    ActionGUID = actionGUID
                };

                GetActionCollectionResponse collectionResponse = client.GetActionCollection(request);

                List<IntegrationActionContract> actionContracts = collectionResponse.ActionCollection;

                return CopyActionContractListToActionList(actionContracts);
            }
        }

        /// <summary>
        /// Replays the recorded state XML against an integration and returns the response's Found
        /// flag.
        /// </summary>
        public bool PlaybackIntegration(Guid integrationFileGUID, Guid integrationGUID, string integrationActionStateXml)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                PlaybackIntegrationEventRequest request = new PlaybackIntegrationEventRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    IntegrationActionStateXml = integrationActionStateXml
                };

                PlaybackIntegrationEventResponse response = client.PlaybackIntegrationEvent(request);
                return response.Found;
            }
        }

        /// <summary>
        /// The same replay, aimed at a single action inside the integration.
        /// </summary>
        public bool PlaybackAction(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID, string integrationActionStateXml)
        {
            using (IntegrationServiceClient client = CreateServiceClient())
            {
                PlaybackActionEventRequest request = new PlaybackActionEventRequest()
                {
                    IntegrationFileGUID = integrationFileGUID,
                    IntegrationGUID = integrationGUID,
                    ActionGUID = actionGUID,
                    IntegrationActionStateXml = integrationActionStateXml
                };

                PlaybackActionEventResponse response = client.PlaybackActionEvent(request);
                return response.Found;
            }
        }
        #endregion

        #region Client Information
        /// <summary>
        /// Each read opens and disposes a new client only to read its ServiceAccountName.
        /// </summary>
        public string ServiceAccountName
        {
            get
            {
                using (IntegrationServiceClient client = CreateServiceClient())
                {
                    return client.ServiceAccountName;
                }
            }
        }
        #endregion

        #region Integration Copy
        /// <summary>
        /// Copies contract fields onto an existing IntegrationFile; every caller here passes a
        /// newly created instance.
        /// </summary>
        private void CopyIntegrationFileContractToIntegrationFile(IntegrationFileContract from, IntegrationFile to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.Description = from.Description;
            to.SourcePath = from.SourcePath;
            to.ContextXml = from.ContextXml;
            to.Checksum = from.Checksum;
            to.IsInteractive = from.IsInteractive;
        }

        private void CopyIntegrationFileToIntegrationFileContract(IntegrationFile from, IntegrationFileContract to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.Description = from.Description;
            to.ContextXml = from.ContextXml;
            to.Checksum = from.Checksum;
            to.IsInteractive = from.IsInteractive;
        }

        private void CopyIntegrationContractToIntegration(IntegrationContract from, Integration to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.IntegrationFileGUID = from.IntegrationFileGUID;
            to.Description = from.Description;
            to.ErrorCountSinceStart = from.ErrorCountSinceStart;
            to.Status = (ActionStatus)from.Status;
            // AddRange appends to the target's list, so the target must start empty or the names
            // are duplicated. ToList throws ArgumentNullException if the contract's list is null.
            to.PerformanceCounterPathNames.AddRange(from.PerformanceCounterPathNames.ToList<string>());
            to.TypeName = from.TypeName;
            to.IsActionGroup = from.IsActionGroup;
            to.IsEnabled = from.IsEnabled;
        }

        /// <summary>
        /// Builds a new Integration for each contract in input order; a null list throws as soon as
        /// the foreach begins.
        /// </summary>
        private List<Integration> CopyIntegrationrContractListToIntegrationList(List<IntegrationContract> integrationContracts)
        {
            List<Integration> integrations = new List<Integration>();

            foreach (IntegrationContract fromIntegrationFile in integrationContracts)
            {
                Integration integration = new Integration();
                this.CopyIntegrationContractToIntegration(fromIntegrationFile, integration);
                integrations.Add(integration);
            }

            return integrations;
        }

        private void CopyActionContractToAction(IntegrationActionContract from, AutomationAction to)
        {
            to.GUID = from.GUID;
            to.Name = from.Name;
            to.Description = from.Description;
            to.ErrorCountSinceStart = from.ErrorCountSinceStart;
            // The same append rule as for integrations; a new AutomationAction gets an empty list
            // from its constructor.
            to.PerformanceCounterPathNames.AddRange(from.PerformanceCounterPathNames.ToList<string>());
            to.TypeName = from.TypeName;
            to.IsActionGroup = from.IsActionGroup;
            to.IsEnabled = from.IsEnabled;
        }

        /// <summary>
        /// Maps each action contract to a new AutomationAction in input order; an empty input gives
        /// an empty list.
        /// </summary>
        private List<AutomationAction> CopyActionContractListToActionList(List<IntegrationActionContract> actionContracts)
        {
            List<AutomationAction> actions = new List<AutomationAction>();

            foreach (IntegrationActionContract fromIntegrationFile in actionContracts)
            {
                AutomationAction action = new AutomationAction();
                this.CopyActionContractToAction(fromIntegrationFile, action);
                actions.Add(action);
            }

            return actions;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Creates a new client for each call, which the caller owns and disposes. The explicit
        /// endpoint is used once a constructor with a server argument or the Server or Port setter
        /// has run; otherwise the configured endpoint is used.
        /// </summary>
        private IntegrationServiceClient CreateServiceClient()
        {
            if (_useConfigurationEndpoint == false)
            {
                return IntegrationServiceClient.CreateClient(this.Server, this.Port, this.InstanceName);
            }
            else
            {
                return IntegrationServiceClient.CreateClient();
            }
        }
        #endregion
    }
}
