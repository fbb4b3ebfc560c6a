/*
 * Wraps the remote integration management service for one server, deploying files to it and
 * turning the files, integrations and actions it reports into the UI model tree.
 * LoadIntegrationFile and LoadIntegrationFileCollection both build their models through
 * CreateModelIntegrationFileFromServiceIntegrationFile. That calls AddModelIntegrationCollection,
 * which calls GetAllActions recursively to build nested action groups. Each model object created
 * here gets this instance as its ServiceClient. Service states are mapped to
 * IntegrationActionStatus, and items reported as disabled get the status Stopped.
 */
namespace Seagull.IntegrationUI.Management.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Seagull.Framework.Extensions;
    using Seagull.Services.Integration.Management;
    using Seagull.Framework.Logging;

    public class IntegrationServiceClient
    {
        #region Members
        /// <summary>
        /// The proxy's Server, Port and InstanceName are set only in the constructor, from the
        /// connection info.
        /// </summary>
        private IntegrationService _serviceClient;
        private static Log _log = new Log();
        #endregion

        #region Constructors
        public IntegrationServiceClient(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            _serviceClient = new IntegrationService();

            _serviceClient.Server = serviceConnectionInfo.Address;
            _serviceClient.Port = serviceConnectionInfo.ServicePort;
            _serviceClient.InstanceName = serviceConnectionInfo.ServiceInstanceName;

            this.ServiceConnectionInfo = serviceConnectionInfo;
            // GUID is a new random value for each instance and does not come from the server, so
            // two clients built from the same connection info still have different GUIDs.
            this.GUID = Guid.NewGuid();
        }
       #endregion

        #region Properties

        public Guid GUID { get; set; }

        public IntegrationServiceConnectionInfo ServiceConnectionInfo { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deploys a file to the server and appends the resulting model to
        /// integrationFileCollection, returning that model. If the service returns no file, the
        /// failure is only logged and the method returns null. A missing file, or any exception, is
        /// logged and then rethrown.
        /// </summary>
        public IntegrationFile LoadIntegrationFile(string integrationFilePathName, IList<IntegrationFile> integrationFileCollection, bool overwrite, out List<string> messages)
        {
            try
            {
                var file = Seagull.Repository.RepositoryFile.FromPath(integrationFilePathName);

                // A null or missing file is thrown as RepositoryFileNotFoundException, and the
                // catch below logs it a second time before rethrowing it.
                if (file == null || !file.Exists())
                {
                    String error = String.Format(Properties.Resources.IntegrationFile_NotFound, integrationFilePathName);
                    _log.Error(error);
                    throw new Seagull.Repository.Exceptions.RepositoryFileNotFoundException(error);
                }

                Seagull.Services.Integration.Management.IntegrationFile serviceIntegrationFile = null;

                // The service sets method through an out parameter, and method decides below
                // whether an earlier entry is replaced.
                DeployMethod method = DeployMethod.None;

                // Only the ".tl" extension, matched case-sensitively, selects the legacy path,
                // which sends raw bytes and gets its messages from the server. Every other file is
                // read as UTF-8 text and sent as XML, and messages stays
                // empty.
                if (file.FullName.EndsWith(".tl")) // if legacy
                {
                    var content = file.ReadAllBytes();
                    serviceIntegrationFile = _serviceClient.DeployLegacyCommanderFileFromContent(content, integrationFilePathName, overwrite, out method, out messages);
                }
                else
                {
                    messages = new List<string>();
               
                    var content = file.ReadAllText(Encoding.UTF8);
                    var settings = new DeploySettings();
                    settings.SourcePath = integrationFilePathName;
                    settings.XMLContent = content;
                    settings.Overwrite = overwrite;

                    serviceIntegrationFile = _serviceClient.DeployIntegrationFileFromContent(settings, out method);
                }

                if (serviceIntegrationFile != null)
                {
                    // An earlier entry with the same GUID is removed only when the service
                    // reported a deploy method other than None. With None, the new model is
                    // appended and nothing is removed.
                    if (method != DeployMethod.None)
                    {
                        // Only the first entry with a matching GUID is removed.
                        var integrationFileToRemove = integrationFileCollection.Where(item => item.GUID == serviceIntegrationFile.GUID).FirstOrDefault();

                        if (integrationFileToRemove != null)
                        {
                            integrationFileCollection.Remove(integrationFileToRemove);
                        }
                    }

                    // Building the model also asks the server for the file's integrations and all
                    // their actions, so this step makes further service calls.
                    var newIntegrationFile = CreateModelIntegrationFileFromServiceIntegrationFile(serviceIntegrationFile);

                    integrationFileCollection.Add(newIntegrationFile);

                    _log.Trace("Successfully loaded integration file {0} for integration server {1}.", integrationFilePathName, this.ServiceConnectionInfo.ToString());

                    return newIntegrationFile;
                }
                else
                {
                    // A null result is not treated as an exception: no entry is added and the
                    // caller gets null.
                    String error = String.Format("Unable to create an Integration File object for file {0} for integration server {1}. Please check the deployment schedule for the file.", integrationFilePathName, this.ServiceConnectionInfo.Address);
                    _log.Error(error);

                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Unable to load integration file {0} for server {1}. Details: {2}", integrationFilePathName, this.ServiceConnectionInfo.Address, ex.FlattenMessage());
                throw ex;
            }           
        }

        /// <summary>
        /// Only asks the server to remove the file and does not change any local model list. A
        /// service exception is logged and rethrown.
        /// </summary>
        public bool RemoveIntegrationFile(Guid guid)
        {
            try
            {
                return _serviceClient.RemoveIntegrationFile(guid);
            }
            catch (Exception ex)
            {
                _log.Error("Unable to remove integration file from the collection for server {0}. Reason: ID {1} was not found. Details: {2}", this.ServiceConnectionInfo.Address, guid.ToString(), ex.FlattenMessage());
                throw ex;
            }
        }

        /// <summary>
        /// Appends a model for every file on the server, or only for files whose GUID is in the
        /// connection's IntegrationFileFilterList when that list is non-empty. For example, with
        /// the filter holding A and the server holding A and B, only A is added. The target list is
        /// not cleared first, so calling this twice adds each file twice.
        /// </summary>
        public void LoadIntegrationFileCollection(IList<IntegrationFile> integrationFileCollection)
        {
            var serviceFileCollection = _serviceClient.GetIntegrationFileCollection();

            foreach (var serviceIntegrationFile in serviceFileCollection)
            {
                if ((ServiceConnectionInfo.IntegrationFileFilterList.Count < 1) || (ServiceConnectionInfo.IntegrationFileFilterList.Contains(serviceIntegrationFile.GUID)))
                {
                    var newIntegrationFile = CreateModelIntegrationFileFromServiceIntegrationFile(serviceIntegrationFile);

                    integrationFileCollection.Add(newIntegrationFile);
                }
            }
        }

        /// <summary>
        /// An integration is addressed by its file's GUID together with its own GUID.
        /// </summary>
        public void StartIntegration(Guid integrationFileGUID, Guid integrationGUID)
        {          
            _serviceClient.StartIntegration(integrationFileGUID, integrationGUID);
        }

        public void StopIntegration(Guid integrationFileGUID, Guid integrationGUID)
        {
            _serviceClient.StopIntegration(integrationFileGUID, integrationGUID);
        }

        public bool IsAlive()
        {
            return _serviceClient.IsAlive();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps service states onto fewer UI states. Aborted becomes Canceled, Completed and
        /// Stopped become Stopped, and Waiting, Starting and Stopping become WaitingToRun. Any
        /// value not listed keeps the default Stopped.
        /// </summary>
        private IntegrationActionStatus IntegrationStatusFromServiceActionStatus(Seagull.Services.Integration.Management.ActionStatus status)
        {
            IntegrationActionStatus actionStatus = IntegrationActionStatus.Stopped;
            switch (status)
            {
                case Seagull.Services.Integration.Management.ActionStatus.Aborted:
                    actionStatus = IntegrationActionStatus.Canceled;
                    break;
                case Seagull.Services.Integration.Management.ActionStatus.Completed:
                case Seagull.Services.Integration.Management.ActionStatus.Stopped:
                    actionStatus = IntegrationActionStatus.Stopped;
                    break;
                case Seagull.Services.Integration.Management.ActionStatus.Faulted:
                    actionStatus = IntegrationActionStatus.Faulted;
                    break;
                case Seagull.Services.Integration.Management.ActionStatus.Running:
                    actionStatus = IntegrationActionStatus.Running;
                    break;
                case Seagull.Services.Integration.Management.ActionStatus.Waiting:
                case Seagull.Services.Integration.Management.ActionStatus.Starting:
                case Seagull.Services.Integration.Management.ActionStatus.Stopping:
                    actionStatus = IntegrationActionStatus.WaitingToRun;
                    break;
            }

            return actionStatus;
        }

        /// <summary>
        /// Fills the file model's IntegrationCollection from the service. A null integrationFile
        /// returns before any service call.
        /// </summary>
        private void AddModelIntegrationCollection(IntegrationFile integrationFile, Seagull.Services.Integration.Management.IntegrationFile serviceIntegrationFile)
        {            
            if (integrationFile == null) return;

            var serviceIntegrationCollection = _serviceClient.GetIntegrationCollection(serviceIntegrationFile);

            foreach (var serviceIntegration in serviceIntegrationCollection)
            {
                var newIntegration = CreateIntegrationFromServiceIntegration(serviceIntegration);
                newIntegration.IntegrationFileGUID = integrationFile.GUID;
                // Each integration's IntegrationGUID is its own GUID.
                newIntegration.IntegrationGUID = newIntegration.GUID;

                // The integration's own GUID is passed as both integrationGUID and actionGUID, so
                // the first level of actions is requested under the integration itself.
                var actionCollection = GetAllActions(newIntegration.IntegrationFileGUID, newIntegration.GUID, newIntegration.GUID);

                if (actionCollection != null)
                {
                  newIntegration.ActionCollection.AddRange(actionCollection);
                }

                integrationFile.IntegrationCollection.Add(newIntegration);
            }

            // Set after the loop, so the collection carries the client and file GUID even when the
            // service returned no integrations.
            integrationFile.IntegrationCollection.ServiceClient = this;
            integrationFile.IntegrationCollection.IntegrationFileGUID = integrationFile.GUID;          
        }

        private IntegrationActionCollection GetAllActions(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID)
        {            
            var serviceIntegrationActionCollection = _serviceClient.GetIntegrationActionCollection(integrationFileGUID, integrationGUID, actionGUID);           

            var actionCollection = new IntegrationActionCollection();

            foreach (var serviceIntegrationAction in serviceIntegrationActionCollection)
            {
                if (serviceIntegrationAction.IsActionGroup)
                {
                    var actionGroup = CreateActionGroupFromServiceIntegrationAction(serviceIntegrationAction);

                    if (actionGroup != null)
                    {
                        actionGroup.IntegrationFileGUID = integrationFileGUID;
                        actionGroup.IntegrationGUID = integrationGUID;
                        actionGroup.Actions = GetAllActions(integrationFileGUID, integrationGUID, serviceIntegrationAction.GUID);
                        actionCollection.Add(actionGroup);
                    }
                }
                else
                {
                    var newIntegrationAction = CreateIntegrationActionFromServiceIntegrationAction(serviceIntegrationAction);

                    if (newIntegrationAction != null)
                    {
                        newIntegrationAction.IntegrationFileGUID = integrationFileGUID;
                        newIntegrationAction.IntegrationGUID = integrationGUID;

                        actionCollection.Add(newIntegrationAction);
                    }
                }
            }

            // The returned collection carries this client and both GUIDs even when it is empty.
            actionCollection.ServiceClient = this;
            actionCollection.IntegrationFileGUID = integrationFileGUID;
            actionCollection.IntegrationGUID = integrationGUID;           

            return actionCollection;
        }

        private ActionGroup CreateActionGroupFromServiceIntegrationAction(Seagull.Services.Integration.Management.AutomationAction serviceIntegrationAction)
        {
            bool actionEnabled = serviceIntegrationAction.IsEnabled;
            // A disabled action shows as Stopped whatever status the service reports.
            var actionStatus = serviceIntegrationAction.IsEnabled ? IntegrationStatusFromServiceActionStatus(serviceIntegrationAction.Status) : IntegrationActionStatus.Stopped;

            #region Create the UI model type action group
            var actionGroup = new ActionGroup()
            {
                Name = serviceIntegrationAction.Name,
                Description = serviceIntegrationAction.Description,
                GUID = serviceIntegrationAction.GUID,
                Status = actionStatus,
                ServiceClient = this,
                TypeName = serviceIntegrationAction.TypeName,
                IsActionGroup = serviceIntegrationAction.IsActionGroup,
                IsEnabled = actionEnabled
            };

            // The counter path names are appended to the model's own PerformanceCounterPathNames
            // list.
            actionGroup.PerformanceCounterPathNames.AddRange(serviceIntegrationAction.PerformanceCounterPathNames);

            #endregion

            return actionGroup;
        }

        /// <summary>
        /// Uses the same field mapping as the action-group helper but produces a leaf
        /// IntegrationAction. GetAllActions sets its file and integration GUIDs afterwards.
        /// </summary>
        private IntegrationAction CreateIntegrationActionFromServiceIntegrationAction(Seagull.Services.Integration.Management.AutomationAction serviceIntegrationAction)
        {
            bool actionEnabled = serviceIntegrationAction.IsEnabled;
            var actionStatus = serviceIntegrationAction.IsEnabled ? IntegrationStatusFromServiceActionStatus(serviceIntegrationAction.Status): IntegrationActionStatus.Stopped;

            #region Create the UI model type action
            var integrationAction = new IntegrationAction()
            {
                Name = serviceIntegrationAction.Name,
                Description = serviceIntegrationAction.Description,
                GUID = serviceIntegrationAction.GUID,
                Status = actionStatus,
                ServiceClient = this,
                TypeName = serviceIntegrationAction.TypeName,
                IsActionGroup = serviceIntegrationAction.IsActionGroup,
                IsEnabled = actionEnabled
            };

            integrationAction.PerformanceCounterPathNames.AddRange(serviceIntegrationAction.PerformanceCounterPathNames);

            #endregion

            return integrationAction;
        }

        private Integration CreateIntegrationFromServiceIntegration(Seagull.Services.Integration.Management.AutomationAction serviceIntegration)
        {
            // IsEnabled is read from the Integration subtype when the service object is one, and
            // defaults to true otherwise. The status below uses IsEnabled as seen through the base
            // AutomationAction type.
            var integrationIsEnabled = serviceIntegration is Seagull.Services.Integration.Management.Integration ? ((serviceIntegration as Seagull.Services.Integration.Management.Integration)).IsEnabled : true;
            var integrationActionStatus = serviceIntegration.IsEnabled ? IntegrationStatusFromServiceActionStatus(serviceIntegration.Status) : IntegrationActionStatus.Stopped;
                    
            #region Create the UI model type integration

            var integration = new Integration()
            {
                Name = serviceIntegration.Name,
                Description = serviceIntegration.Description,
                GUID = serviceIntegration.GUID,
                Status = integrationActionStatus, 
                ServiceClient = this,
                TypeName = serviceIntegration.TypeName,
                IsActionGroup = serviceIntegration.IsActionGroup,
                IsEnabled = integrationIsEnabled
            };

            integration.PerformanceCounterPathNames.AddRange(serviceIntegration.PerformanceCounterPathNames);

            #endregion

            return integration;
        }

        /// <summary>
        /// Copies the service file's fields into a new model with an empty Status string, then
        /// fills in its integrations and actions through AddModelIntegrationCollection. The model's
        /// ContentXml is taken from the service's ContextXml property.
        /// </summary>
        private IntegrationFile CreateModelIntegrationFileFromServiceIntegrationFile(Seagull.Services.Integration.Management.IntegrationFile serviceIntegrationFile)
        {
            var integrationFile = new IntegrationFile();
            integrationFile.Name = serviceIntegrationFile.Name;
            integrationFile.Description = serviceIntegrationFile.Description;
            integrationFile.SourcePath = serviceIntegrationFile.SourcePath;
            integrationFile.GUID = serviceIntegrationFile.GUID;
            integrationFile.Status = string.Empty;
            integrationFile.ServiceClient = this;
            integrationFile.IsInteractive = (serviceIntegrationFile.IsInteractive);
            integrationFile.Checksum = serviceIntegrationFile.Checksum;
            integrationFile.ContentXml = serviceIntegrationFile.ContextXml;

            AddModelIntegrationCollection(integrationFile, serviceIntegrationFile);

            return integrationFile;
        }              

        #endregion
    }
}
