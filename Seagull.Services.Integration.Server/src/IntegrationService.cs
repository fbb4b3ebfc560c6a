using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Seagull.Framework.Threading;
using Bt = BtSystem.Interfaces;
using SeagullPrint = Seagull.Services.PrintScheduler;
using Seagull.Services.Integration.Contracts.Management;
using Seagull;
using Seagull.Integrations;
using Seagull.Integrations.Converter;
using Seagull.Framework.Logging;
using Seagull.Framework.Extensions;
using Seagull.Services.Integration.Server.Properties;
using Seagull.Services.Integration.Server.Data;
using System.Xml.Serialization;
using BtObjects = BtSystem.Interfaces.Objects;
using SeagullSetup = Seagull.Configuration.Setup;
using System.Security.Principal;


namespace Seagull.Services.Integration.Server
{
    /// <summary>
    /// WCF creates one instance for every client and runs calls on it concurrently, so all shared
    /// state here has to go through _cacheLock. Calls that add or remove integration files take the
    /// write lock. Calls that only look up or act on loaded files take the read lock, so they can
    /// run side by side.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class IntegrationService : IIntegrationService, IDisposable
    {
        private static Log _log = new Log();

        private IntegrationServer _integrationServer = new IntegrationServer();

        /// <summary>
        /// Guards _integrationServer and its IntegrationFiles collection. Enumerating that
        /// collection under the read lock keeps a concurrent add or remove from changing it
        /// mid-loop. Any new method that touches the cache must take one of the two locks.
        /// </summary>
        private ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim();


        /// <summary>
        /// Loading the print scheduler assemblies here makes their types visible to reflection
        /// later. Each load has its own try block, so one failure does not stop the other. A
        /// failure is only logged and the service is still constructed, so a missing assembly shows
        /// up later as a type that reflection cannot resolve.
        /// </summary>
        public IntegrationService()
        {
            string seagullPrintDll = string.Empty;
            string seagullPrintContractsDll = string.Empty;
            try
            {
                //This seemingly unnecccessary code ensures that the assemblies are loaded in the current application domain when executing.
                //This will then allow reflection to get the types successfully
                seagullPrintDll = typeof(SeagullPrint.PrintAction).Assembly.Location;
                Assembly.LoadFrom(seagullPrintDll);
            }
            catch (Exception e)
            {
                _log.Error("Failed to load DLL {0}. Details: {1}", seagullPrintDll, e.Message);
            }

            try
            {
                //This seemingly unnecccessary code ensures that the assemblies are loaded in the current application domain when executing.
                //This will then allow reflection to get the types successfully
                seagullPrintContractsDll = typeof(SeagullPrint.Contracts.PrintSchedulerTask).Assembly.Location;
                Assembly.LoadFrom(seagullPrintContractsDll);
            }
            catch (Exception e)
            {
                _log.Error("Failed to load DLL {0}. Details: {1}", seagullPrintContractsDll, e.Message);
            }
        }

        #region IIntegrationService Members

        /// <summary>
        /// Service alive befehl
        /// </summary>
        /// <returns></returns>
        public bool Ping()
        {
            // Reaching this line proves the service instance is up and answering. It never returns
            // false.
            return true;
        }

		/// <summary>
		/// Name of service account
		/// </summary>
		public string ServiceAccountName
		{
			get
			{
				// This is the account the service process runs under, not the identity of the
				// calling client.
				return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
			}
		}

        /// <summary>
        /// Adds a Seagull Integration XML file to cache and deploys it to database or queue it for deployment depending on setting
        /// </summary>
        public AddIntegrationFileResponse AddIntegrationFile(AddIntegrationFileRequest request)
        {
            try
            {
                //Default
                DeployMethod deployMethod = DeployMethod.Queued;
                
                //Overriding from settings (for backwards compability)
                if (request.Overwrite == true)
                    deployMethod = DeployMethod.Overwrite;

                string integrationFileXML = null;
                // Stays null when XML was supplied directly, so the response has no messages list
                // in that case.
                List<string> messages = null;

                // The task list conversion runs when ContentXml is blank and ContentBytes has at
                // least one byte. If ContentXml is set, it wins even when bytes are also supplied.
                if(string.IsNullOrWhiteSpace(request.ContentXml) && request.ContentBytes != null && request.ContentBytes.Length > 0)
                    {
                        //No XML content, convert TL content
                        integrationFileXML = ConvertCommanderTlToIntegrationFileXml(request.ContentBytes,request.SourcePath,out messages);
                    }
                    else
                    {
                        //Use existing XML
                        integrationFileXML = request.ContentXml;
                    }
                

                IntegrationFileContract integrationFileContract = null;
                // A failed conversion returns null and leaves this block skipped. The response
                // then carries a null IntegrationFile, but the conversion messages still go back
                // to the caller.
                if (string.IsNullOrWhiteSpace(integrationFileXML) == false)
                {
                    integrationFileContract = new IntegrationFileContract();
                    IntegrationFile integrationFile = null;
                    //Deserialize the XML string to a IntegrationFile object and store it in cache
                    using (_cacheLock.ObtainWriteLock())
                    integrationFile = _integrationServer.DeployIntegrationFile(integrationFileXML, request.SourcePath, request.IsTestInstance, request.Overwrite, out deployMethod);
                    if (integrationFile != null)
                    {
						//Copy integration file object to contract
						CopyIntegrationFile(integrationFile, integrationFileContract);
						//Return the content xml for testpurposes
						integrationFileContract.ContextXml = request.ContentXml;

                    }
                    else
                    {
                        integrationFileContract = null;
                    }
                }

                return new AddIntegrationFileResponse()
                {
                    IntegrationFile = integrationFileContract,
                    DeployMethod = (DeployMethodContract)deployMethod,
                    Messages = messages
                };
            }
            catch (InvalidOperationException invalopex)
            {
                var errorMessage = string.Format(IntegrationResources.Msg_IntegrationFile_LoadFailed_XML_Invalid, invalopex.FlattenMessage());
                _log.Error(errorMessage);
                throw new FaultException<InvalidOperationException>(invalopex, errorMessage);
            }
            catch (Exception e)
            {
                var errorMessage = e.FlattenMessage();
                _log.Error(IntegrationResources.Msg_IntegrationFile_LoadFailed, Path.GetFileName(request.SourcePath), errorMessage);
                throw new FaultException<Exception>(e, errorMessage);
            }
        }

        /// <summary>
        /// Remove a loaded integration setup from memory
        /// </summary>
        /// <param name="request">The request holding the GUID of the integration setup to remove</param>
        public RemoveIntegrationFileResponse RemoveIntegrationFile(RemoveIntegrationFileRequest request)
        {
            try
            {
                var removed = false;

                using (_cacheLock.ObtainWriteLock())
                {
                    // Reports false when no loaded file has the GUID. This is not treated as an
                    // error.
                    removed = _integrationServer.RemoveIntegrationFile(request.GUID);
                }

                //Copy integration file object to contract
                return new RemoveIntegrationFileResponse()
                {
                    DocumentRemoved = removed
                };
            }
            catch (Exception e)
            {
                var errorMessage = e.FlattenMessage();
                _log.Error(IntegrationResources.Msg_IntegrationFile_RemoveFailed, errorMessage);
                throw new FaultException<Exception>(e, errorMessage);
            }
        }

        /// <summary>
        /// Remove all loaded integration setups from memory
        /// </summary>
        public void RemoveAllIntegrationFiles()
        {
            try
            {
                using (_cacheLock.ObtainWriteLock())
                {
                    // Runs under the write lock so no enumeration or lookup sees a partly cleared
                    // cache.
                    _integrationServer.RemoveAllIntegrationFiles();
                }
            }
            catch (Exception e)
            {
                var errorMessage = e.FlattenMessage();
                _log.Error(IntegrationResources.Msg_IntegrationFile_RemoveFailed, e.FlattenMessage());
                throw new FaultException<Exception>(e, errorMessage);
            }
        }

        /// <summary>
        /// Starts an integration
        /// </summary>
        /// <param name="request">The request holding the GUIDs of the integration to start</param>
        public StartIntegrationResponse StartIntegration(StartIntegrationRequest request)
        {
            // Starting an integration does not add or remove files, so it takes the read lock.
            // Several starts can therefore run at once, but they wait for any add or remove in
            // progress.
            try
            {
                //Find the document that the integration resides in and start the integration
                using (_cacheLock.ObtainReadLock())
                {
                    _integrationServer.StartIntegration(request.IntegrationFileGUID, request.IntegrationGUID, request.ActionGUID);
                }
                return new StartIntegrationResponse() { };
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Stops an integration
        /// </summary>
        /// <param name="request">The request holding the GUIDs of the integration to stop</param>
        public StopIntegrationResponse StopIntegration(StopIntegrationRequest request)
        {
            // Same lock rule as StartIntegration: stopping does not alter the set of loaded files.
            try
            {
                //Find the document that the integration resides in and stop the integration
                using (_cacheLock.ObtainReadLock())
                {
                    _integrationServer.StopIntegration(request.IntegrationFileGUID, request.IntegrationGUID,request.ActionGUID);
                }
                return new StopIntegrationResponse() { };
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of all defines integrations and actions
        /// </summary>
        public List<IntegrationContract> GetIntegrationCollection()
        {
            try
            {
                var integrationCollection = new List<IntegrationContract>();
                using (_cacheLock.ObtainReadLock())
                {
                    foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                    {
                        foreach (IntegrationAction action in document.Actions)
                        {
                            CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                        }
                    }
                }

                return integrationCollection;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of all defines integrations and actions by their integration file
        /// </summary>
        public List<IntegrationContract> GetIntegrationCollectionByIntegrationFile(IntegrationFileContract document)
        {
            try
            {
                List<IntegrationContract> integrationCollection = new List<IntegrationContract>();
                using (_cacheLock.ObtainReadLock())
                {
                    foreach (IntegrationFile integrationFile in _integrationServer.IntegrationFiles)
                    {
                        // Only the GUID of the passed contract is compared, and its other fields
                        // are ignored.
                        if (integrationFile.GUID == document.GUID)
                        {
                            foreach (IntegrationAction action in integrationFile.Actions)
                            {
                                CopyActionAndAddToCollection(action, integrationCollection, integrationFile.GUID);
                            }
                        }
                    }
                }

                return integrationCollection;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of all defined integrations and actions matching a filter
        /// </summary>
        public List<IntegrationContract> GetIntegrationCollectionByFilter(IntegrationCollectionFilter filter)
        {
            try
            {
                var integrationCollection = new List<IntegrationContract>();
                // A filter value not handled here returns an empty list.
                switch (filter)
                {
                    case IntegrationCollectionFilter.All:
                        using (_cacheLock.ObtainReadLock())
                        {
                            foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                            {
                                foreach (IntegrationAction action in document.Actions)
                                {
                                    CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                                }
                            }
                        }
                        break;
                    case IntegrationCollectionFilter.FailedActions:
                        using (_cacheLock.ObtainReadLock())
                        {
                            foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                            {
                                foreach (IntegrationAction action in document.Actions)
                                {
                                    // Counts errors since the action was last started, so
                                    // restarting an action removes it from this result.
                                    if (action.ErrorCountSinceStart > 0)
                                    {
                                        CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                                    }
                                }
                            }
                        }
                        break;
                    case IntegrationCollectionFilter.StatusFail:
                        using (_cacheLock.ObtainReadLock())
                        {
                            foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                            {
                                foreach (IntegrationAction action in document.Actions)
                                {
                                    if (action.Status == Seagull.Integrations.IntegrationActionStatus.Faulted)
                                    {
                                        CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                                    }
                                }
                            }
                        }
                        break;
                    case IntegrationCollectionFilter.StatusStopped:
                        using (_cacheLock.ObtainReadLock())
                        {
                            foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                            {
                                foreach (IntegrationAction action in document.Actions)
                                {
                                    if (action.Status != Seagull.Integrations.IntegrationActionStatus.Faulted)
                                    {
                                        CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                                    }
                                }
                            }
                        }
                        break;
                }

                return integrationCollection;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of all defined integrations and actions of the integration file with the given GUID
        /// </summary>
        public List<IntegrationContract> GetIntegrationCollectionByGUID(Guid guid)
        {
            try
            {
                var integrationCollection = new List<IntegrationContract>();
                using (_cacheLock.ObtainReadLock())
                {
                    foreach (IntegrationFile document in _integrationServer.IntegrationFiles)
                    {
                        // A GUID that matches no loaded file returns an empty list.
                        if (document.GUID == guid)
                        {
                            foreach (IntegrationAction action in document.Actions)
                            {
                                CopyActionAndAddToCollection(action, integrationCollection, document.GUID);
                            }
                        }
                    }
                }

                return integrationCollection;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets the action collection by GUID. If the integration action is a integration the integrations actions are returned, if it is a action group the action group actions are returned.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public GetActionCollectionResponse GetActionCollection(GetActionCollectionRequest request)
        {
            try
            {
                var actionCollection = new List<IntegrationActionContract>();
                var response = new GetActionCollectionResponse();
                response.ActionCollection = actionCollection;

                //Find the action
                using (_cacheLock.ObtainReadLock())
                {
                    var action = _integrationServer.FindAction(request.IntegrationFileGUID, request.IntegrationGUID, request.ActionGUID);
                    // An unknown file, integration or action yields an empty collection rather
                    // than a fault.
                    if (action == null)
                        return response;

                    //Copy action object to contract
                    if (action is Seagull.Integrations.Integration)
                    {
                        foreach (IntegrationAction integrationAction in (action as Seagull.Integrations.Integration).Actions)
                        {
                            CopyActionAndAddToCollection(integrationAction, actionCollection);
                        }
                    }
                    if (action is ActionGroup)
                    {
                        foreach (IntegrationAction integrationAction in (action as ActionGroup).Actions)
                        {
                            CopyActionAndAddToCollection(integrationAction, actionCollection);
                        }
                    }
                }
                return response;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of all loaded integration setups
        /// </summary>
        public IntegrationFileCollectionResponse GetIntegrationFileCollection(IntegrationFileCollectionRequest request)
        {
            try
            {
                var integrationFileContractCollection = new List<IntegrationFileContract>();
                using (_cacheLock.ObtainReadLock())
                {
                    foreach (IntegrationFile integrationFile in _integrationServer.IntegrationFiles)
                    {
                        //A single integration file
                        IntegrationFileContract integrationFileContract = new IntegrationFileContract();
                        //Copy integration file object to contract
						CopyIntegrationFile(integrationFile, integrationFileContract);
                        // Serializing the XML for each file can be costly, so it happens only when
                        // the caller asks for it.
                        if (request.ReturnXmlContent == true)
                        {
                            //The content of the actual xml file if requested
                            integrationFileContract.ContextXml = integrationFile.ToXML();
                        }
                        integrationFileContractCollection.Add(integrationFileContract);
                    }
                }
                return new IntegrationFileCollectionResponse() { IntegrationFiles = integrationFileContractCollection };
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a loaded integration setup
        /// </summary>
        /// <param name="request">The request describing the integration setup to get</param>
        public FindIntegrationFileResponse FindIntegrationFile(FindIntegrationFileRequest request)
        {
            try
            {
                using (_cacheLock.ObtainReadLock())
                {
                    foreach (IntegrationFile integrationFile in _integrationServer.IntegrationFiles)
                    {
                        // The first file that matches is returned. If several files share a name,
                        // ByName returns whichever comes first in the collection. A search method
                        // not listed here never matches and ends with Found false.
                        switch (request.SearchMethod)
                        {
                            case IntegrationFileSearchMethod.ByGUID:
                                if (integrationFile.GUID == request.GUID)
                                {
                                    //A single integration file
                                    IntegrationFileContract integrationFileContract = new IntegrationFileContract();
                                    //Copy integration file object to contract
									CopyIntegrationFile(integrationFile, integrationFileContract);
                                    if (request.ReturnXmlContent == true)
                                    {
                                        //The content of the actual xml file if requested
                                        integrationFileContract.ContextXml = integrationFile.ToXML();
                                    }
                                    //Return the result
                                    return new FindIntegrationFileResponse() { Found = true, IntegrationFile = integrationFileContract };
                                }
                                break;
                            case IntegrationFileSearchMethod.ByName:
                                if (integrationFile.Name == request.Name)
                                {
                                    //A single integration file
                                    IntegrationFileContract integrationFileContract = new IntegrationFileContract();
                                    //Copy integration file object to contract
									CopyIntegrationFile(integrationFile, integrationFileContract);
                                    if (request.ReturnXmlContent == true)
                                    {
                                        //The content of the actual xml file if requested
                                        integrationFileContract.ContextXml = integrationFile.ToXML();
                                    }
                                    //Return the result
                                    return new FindIntegrationFileResponse() { Found = true, IntegrationFile = integrationFileContract };
                                }
                                break;
                        }
                    }
                }

                //Not found, return a negative response
                return new FindIntegrationFileResponse() { Found = false, IntegrationFile = null };
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a specific action status point
        /// </summary>
        /// <param name="request"></param>
        public IntegrationActionStatusPointResponse GetIntegrationActionStatusPointByGUID(IntegrationActionStatusPointRequest request)
        {
            try
            {
                IntegrationActionStatusPointResponse response = new IntegrationActionStatusPointResponse();

                IntegrationAction action = null;

                using (_cacheLock.ObtainReadLock())
                {
                    // The lock covers only the lookup. The action is then read outside it, so a
                    // concurrent removal can still leave this reference pointing at an unloaded
                    // action.
                    action = _integrationServer.FindAction(request.IntegrationFileGUID, request.IntegrationGUID, request.ActionGUID);
                }

                // When the action is not found, this returns a status point with Valid false
                // rather than a fault. Callers must check Valid before reading other fields.
                response.StatusPoint = ToIntegrationActionStatusPoint(action);

                return response;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Gets a collection of action status points from a collection of guids
        /// </summary>
        /// <param name="request"></param>
        public IntegrationActionStatusPointCollectionResponse GetIntegrationActionStatusPointCollectionByGUID(IntegrationActionStatusPointCollectionRequest request)
        {
            try
            {
                IntegrationActionStatusPointCollectionResponse response = new IntegrationActionStatusPointCollectionResponse();
                response.StatusPointCollection = new List<IntegrationActionStatusPointContract>();

                IntegrationAction action = null;

                // Each key is an action GUID and each value is its integration GUID, both looked
                // up inside the one IntegrationFileGUID of the request. The read lock is taken per
                // entry rather than across the loop. Results follow the dictionary's enumeration
                // order, with one status point per entry, including invalid ones.
                foreach (KeyValuePair<Guid, Guid> guid in request.GUIDs)
                {
                    action = null;
                    using (_cacheLock.ObtainReadLock())
                    {
                        action = _integrationServer.FindAction(request.IntegrationFileGUID, guid.Value, guid.Key);
                    }
                    response.StatusPointCollection.Add(ToIntegrationActionStatusPoint(action));
                }

                return response;
            }
            catch (Exception e)
            {
                throw new FaultException<Exception>(e, e.FlattenMessage());
            }
        }

        /// <summary>
        /// Unlike the other operations, playback is not wrapped in a FaultException, so any
        /// exception reaches the client as a general WCF fault. Found is false when the server
        /// could not locate the target.
        /// </summary>
        public PlaybackIntegrationEventResponse PlaybackIntegrationEvent(PlaybackIntegrationEventRequest request)
        {
            var found = false;

            using (_cacheLock.ObtainReadLock())
            {
                found = _integrationServer.PlaybackIntegrationEvent(request.IntegrationFileGUID, request.IntegrationGUID,request.IntegrationActionStateXml);
            }

            return new PlaybackIntegrationEventResponse() { Found = found };
        }

        /// <summary>
        /// Same behaviour as PlaybackIntegrationEvent, addressed down to a single action.
        /// </summary>
        public PlaybackActionEventResponse PlaybackActionEvent(PlaybackActionEventRequest request)
        {
            var found = false;

            using (_cacheLock.ObtainReadLock())
            {
                found = _integrationServer.PlaybackActionEvent(request.IntegrationFileGUID, request.IntegrationGUID, request.ActionGUID, request.IntegrationActionStateXml);
            }

            return new PlaybackActionEventResponse() { Found = found };
        }

        public ServiceSettingsContract ServiceSettings
        {
            get
            {
                try
                {
                    ServiceSettingsContract settings;

                    // The settings object is read under the read lock and copied into a new
                    // contract, so the caller never holds the live settings.
                    using (_cacheLock.ObtainReadLock())
                    {
                        IntegrationDb database = _integrationServer.Database;
                        settings = new ServiceSettingsContract() { Stub = database.Settings.Stub };
                    }

                    return settings;

                }
                catch (Exception e)
                {
                    throw new FaultException<Exception>(e, e.FlattenMessage());
                }
            }
            set
            {
                try
                {
                    using (_cacheLock.ObtainWriteLock())
                    {
                        IntegrationDb database = _integrationServer.Database;
                        // A null Stub means "leave unchanged", so a client can send a contract
                        // without Stub and keep the stored value.
                        if (value.Stub != null)
                            database.Settings.Stub = value.Stub;
                    }
                }
                catch (Exception e)
                {
                    throw new FaultException<Exception>(e, e.FlattenMessage());
                }
            }
        }

        /// <summary>
        /// Releases resources held by the service
        /// </summary>
        public void Dispose()
        {
            // Disposes the lock only, and _integrationServer is not touched. Calls that arrive
            // after this fail when they try to take the lock.
            _cacheLock.Dispose();
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Copies the integration file to the integration file contract.
        /// </summary>
        /// <param name="from">The integration file.</param>
        /// <param name="to">The integration file contract.</param>
        private void CopyIntegrationFile(IntegrationFile from, IntegrationFileContract to)
        {
            //Document information
            to.Name = from.Name;
            to.Description = from.Description;
            to.SourcePath = from.SourcePath;
            to.GUID = from.GUID;
            to.Checksum = from.Checksum;
			to.IsInteractive = from.IsInteractive;
        }

        /// <summary>
        /// Converts the commander TL to integration file XML.
        /// </summary>
        /// <param name="commanderTl">The commander TL.</param>
        /// <param name="messages">The resulting log messages from the conversion.</param>
        /// <returns>The string with the XML representing an Integration File or NULL if an error occured.</returns>
        private string ConvertCommanderTlToIntegrationFileXml(byte[] commanderTl, string name, out List<string> messages)
        {
            // Set before the try block so the out parameter is always assigned, even if the
            // converter throws.
            messages = new List<string>();
            try
            {
                TaskListToIntegrationFileConverter converter = new TaskListToIntegrationFileConverter();
                bool converted = converter.Convert(commanderTl,name);
                // Replaces the empty list with the converter's messages, so warnings are returned
                // even when Convert reports false.
                messages = converter.Messages;
                if (converted == true)
                    return converter.IntegrationFile.ToXML();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Copies the action and writes it information a new objct that is returned in the queue.
        /// </summary>
        /// <param name="action">The action copied.</param>
        /// <param name="integrationCollection">The integrationCollection supplied by the caller.</param>
        /// <param name="integrationFileGUID">The GUID of the integration file the action belongs to.</param>
        private void CopyActionAndAddToCollection(IntegrationAction action, List<IntegrationContract> integrationCollection,Guid integrationFileGUID)
        {
            // A new contract per action keeps the returned list separate from the cached objects.
            IntegrationContract integrationContract = new IntegrationContract();
            //Copy integration action object to management object
            CopyAction(action, integrationContract,integrationFileGUID);
            //Add to collection
            integrationCollection.Add(integrationContract);
        }

        /// <summary>
        /// Copies the action and writes it information a new objct that is returned in the queue.
        /// </summary>
        /// <param name="action">The action copied.</param>
        /// <param name="actionCollection">The actionCollection supplied by the caller.</param>
        private void CopyActionAndAddToCollection(IntegrationAction action, List<IntegrationActionContract> actionCollection)
        {
            //The action contract
            IntegrationActionContract integrationActionContract = new IntegrationActionContract();
            //Copy integration action object to management object
            CopyAction(action, integrationActionContract);
            //Add to collection
            actionCollection.Add(integrationActionContract);
        }

        /// <summary>
        /// Copies the integration to integration contract.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="documentGUID">The document GUID.</param>
        private void CopyAction(IntegrationAction from, IntegrationContract to,Guid documentGUID)
        {
            to.Name = from.Name;
            to.GUID = from.GUID;
            to.IntegrationFileGUID = documentGUID;
            to.Description = from.Description;
            to.ErrorCountSinceStart = from.ErrorCountSinceStart;
            to.Status = (Seagull.Services.Integration.Contracts.Management.IntegrationActionStatus)from.Status;
            // PerformanceCounterPathNames must already be a non-null list on a new contract,
            // because this appends to it.
            to.PerformanceCounterPathNames.AddRange(from.PerformanceCounters.ToList(true));
            to.TypeName = from.TypeName;
            to.IsActionGroup = from.IsActionGroup;
            // Only an Integration can be disabled here, through its startup type. Every other
            // action reports enabled.
            to.IsEnabled = from is Seagull.Integrations.Integration ? (from as Seagull.Integrations.Integration).StartupType != IntegrationStartupType.Disabled : true;
        }

        /// <summary>
        /// Copies the integration to integration contract.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        private void CopyAction(IntegrationAction from, IntegrationActionContract to)
        {
            to.Name = from.Name;
            to.GUID = from.GUID;
            to.Description = from.Description;
            to.ErrorCountSinceStart = from.ErrorCountSinceStart;
            to.PerformanceCounterPathNames.AddRange(from.PerformanceCounters.ToList(true));
            to.TypeName = from.TypeName;
            to.IsActionGroup = from.IsActionGroup;
            // For plain actions the run type decides the enabled flag: ActionRunType.Never
            // gives false.
            to.IsEnabled = from != null ? from.RunType != ActionRunType.Never : true;
        }

        /// <summary>
        /// Copies an integration action to integration action status.
        /// </summary>
        /// <param name="from">From.</param>
        private IntegrationActionStatusPointContract ToIntegrationActionStatusPoint(IntegrationAction from)
        {
            //Response object
            var response = new IntegrationActionStatusPointContract();

            //The action was not found, return negative result
            if (from == null)
            {
                response.Valid = false;
                return response;
            }

            //Valid result, but possible not initialized
            response.Valid = true;

            //Copy
            response.Name = from.Name;
            response.GUID = from.GUID;
            response.ErrorCountSinceStart = from.ErrorCountSinceStart;
            response.Status = (Seagull.Services.Integration.Contracts.Management.IntegrationActionStatus)from.Status;
            response.ErrorCountSinceStart = from.ErrorCountSinceStart;
            response.LastErrorMessage = from.LastErrorMessage;

            ActionRunStatistics actionRunStatistics = from.RunTimeStatistics;
            response.RunTimeMilliseconds = actionRunStatistics.RunTimeMilliseconds;
            response.WaitToRunMilliseconds = actionRunStatistics.WaitToRunMilliseconds;
            // A start or stop time that was never recorded is sent as 0 ticks, so clients must
            // treat 0 as "not set" rather than as DateTime.MinValue.
            response.StartDateTimeTicks = actionRunStatistics.StartDateTime == null ? 0 : actionRunStatistics.StartDateTime.Value.Ticks;
            response.StartDateTimeUtcTicks = actionRunStatistics.StartDateTimeUtc == null ? 0 : actionRunStatistics.StartDateTimeUtc.Value.Ticks;
            response.StopDateTimeTicks = actionRunStatistics.StopDateTime == null ? 0 : actionRunStatistics.StopDateTime.Value.Ticks;
            response.StopDateTimeUtcTicks = actionRunStatistics.StopDateTimeUtc == null ? 0 : actionRunStatistics.StopDateTimeUtc.Value.Ticks;
        
            //Event counters
            if (from is Seagull.Integrations.Integration)
            {
                Seagull.Integrations.Integration integration = from as Seagull.Integrations.Integration;

                //Copy event information
                response.EventCountSinceStart = integration.TriggerCount;
                // For integrations, the error count copied above is replaced by the failed trigger
                // count. The field therefore counts failed events rather than action errors.
                response.ErrorCountSinceStart = integration.FailedTriggerCount;

                //Event timestamp
                if (integration.TriggerCount == 0)
                {
                    response.LastExecutedEventDateTimeTicks = 0;
                    response.LastExecutedEventDateTimeUtcTicks = 0;
                }
                else
                {
                    var statistics = integration.Actions.RunTimeStatistics;
                    response.LastExecutedEventDateTimeTicks = statistics.InitializedStartDateTime.Ticks;
                    response.LastExecutedEventDateTimeUtcTicks = statistics.InitializedStartDateTimeUtc.Ticks;
                }
            }
            else
            {
                // Plain actions have no triggers, so event count and event timestamps are always
                // 0.
                response.EventCountSinceStart = 0;
                response.LastExecutedEventDateTimeTicks = 0;
                response.LastExecutedEventDateTimeUtcTicks = 0;
            }
            
            return response;

        }

        #endregion
    }
}
