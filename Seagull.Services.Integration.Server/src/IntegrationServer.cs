/*
 * Keeps a live list of integration files in step with a storage backend, starts and stops the
 * integrations they contain, and forwards log entries to a messaging queue. The constructor sets
 * up logging, picks the storage, loads every stored file and can then watch the storage for
 * changes. The initial load, deploys and watcher reloads all go through
 * LoadAndStartIntegrationFile, which swaps out a loaded file with the same GUID, appends the new
 * file and runs its automatic integrations while holding _syncIntegrationFileObject. Removal
 * cancels and waits on each integration before the file leaves the list and the storage. Log
 * entries at Info or above reach IntegrationServer_LogEvent, which turns their fields into an
 * AutomationMessage and sends it.
 */
namespace Seagull.Services.Integration.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Text;
    using Core.Data;
    using Data;
    using Framework.Extensions;
    using Framework.Logging;
    using Framework.Logging.Targets;
    using Framework.Services.Host;
    using Integrations;
    using Logging;
    using Properties;
    using Path = Repository.Path;

    /// <summary>
    /// Holds the loaded integration files for one service host and serves as the single entry point
    /// for deploying, removing, starting, stopping and replaying them.
    /// </summary>
    public class IntegrationServer
    {
        /// <summary>
        /// Shared by every instance, and used both for ordinary logging and, through the method
        /// target, as the source of the messages forwarded to the messaging service.
        /// </summary>
        private static readonly Log _log = new Log();
        /// <summary>
        /// Chosen once in the constructor; every later load, add, delete, last-write-time and watch
        /// call goes through it.
        /// </summary>
        private IIntegrationFileStorage _storage;
        /// <summary>
        /// Read once at construction; decides how much action state IntegrationServer_LogEvent
        /// copies into each outgoing message.
        /// </summary>
        private IntegrationPlaybackStateLogFrequency _integrationPlaybackStateLogFrequency;
        private LoggerConfiguration _logConfiguration = new LoggerConfiguration();
        /// <summary>
        /// The in-memory set of loaded files, searched linearly by GUID;
        /// LoadAndStartIntegrationFile keeps it at one entry per GUID.
        /// </summary>
        private List<IntegrationFile> _integrationFileList = new List<IntegrationFile>();
        private IntegrationDb _integrationDb = new IntegrationDb();
        /// <summary>
        /// Taken by OnChanged so that watcher events are handled one at a time.
        /// </summary>
        private object _syncObject = new object();
        /// <summary>
        /// Taken while a file is swapped in or started by LoadAndStartIntegrationFile and while a
        /// deleted file is removed by OnChanged, so the two cannot interleave.
        /// </summary>
        private object _syncIntegrationFileObject = new object();

        /// <summary>
        /// The order matters: logging comes first so load messages reach the method target, the
        /// storage must exist before LoadIntegrationFiles, and monitoring starts only once the list
        /// is filled.
        /// </summary>
        public IntegrationServer()
        {
            System.AppDomain.CurrentDomain.Load("Seagull.Repository");

            InitializeLogging();

            try
            {
                // Any exception while reading the setting falls back to All, the same value given
                // as the default, so each message then carries the action state.
                _integrationPlaybackStateLogFrequency =
                    "Integration.Messaging.PlaybackStateLogFrequency".Get(IntegrationPlaybackStateLogFrequency.All);
            }
            catch
            {
                _integrationPlaybackStateLogFrequency = IntegrationPlaybackStateLogFrequency.All;
            }

            bool useMemoryStorage = "Integration.Server.UseMemoryStorage".Get<bool>();
            _storage = useMemoryStorage ? (IIntegrationFileStorage) new NullIntegrationFileStorage() : new LocalIntegrationFileStorage();

            LoadIntegrationFiles();

            var useFileMonitoring = "Integration.Server.FileMonitoringEnabled".Get<bool>();
            if (useFileMonitoring)
            {
                StartIntegrationFilesMonitor();
            }
        }


        /// <summary>
        /// Returns the live list, not a copy, so callers see later loads and removals and can
        /// change the list directly.
        /// </summary>
        public List<IntegrationFile> IntegrationFiles 
        {
            get { return _integrationFileList; }
        }


        public IntegrationDb Database 
        {
            get { return _integrationDb;}
        }


        /// <summary>
        /// Rebuilds the list from storage and starts each file's automatic integrations.
        /// </summary>
        public void LoadIntegrationFiles()
        {
            // Emptying the list first means no GUID matches during the loop, so each stored file
            // takes the new-file branch of LoadAndStartIntegrationFile.
            _integrationFileList.Clear();

            List<IntegrationFile> integrationFileList = _storage.GetAllIntegrationFiles();
            foreach(IntegrationFile integrationFile in integrationFileList)
            {
                CreateDocumentPerformanceCounters(integrationFile);
                
                // False because these files were read from storage and must not be written back.
                LoadAndStartIntegrationFile(integrationFile, false);

                _log.Info(IntegrationResources.Msg_IntegrationFile_Loaded, GetNameOfIntegration(integrationFile));
            }
        }


        /// <summary>
        /// Returns null when the XML does not parse; otherwise returns the loaded file and reports
        /// through outDeployMethod whether it was added (Merge) or took over an already loaded GUID
        /// (Replace).
        /// </summary>
        public IntegrationFile DeployIntegrationFile(string integrationFileContentXML, string sourcePath, bool isTestInstance, bool overwrite, out DeployMethod outDeployMethod)
        {
            // Assigned before anything else because an out parameter must be set on every return,
            // including the null return for unparsable XML.
            outDeployMethod = DeployMethod.Merge;

            IntegrationFile newIntegrationFile = IntegrationFile.FromXML(integrationFileContentXML);
            if (newIntegrationFile == null)
            {
                return null;
            }

            // Only the in-memory list is checked; with overwrite set, a duplicate GUID goes on and
            // becomes a Replace.
            if (FindIntegrationFile(newIntegrationFile.GUID) != null && !overwrite)
            {
                string filename = Path.GetFileName(sourcePath);
                string message = string.Format(IntegrationResources.Msg_IntegrationFile_AlreadyDeployed, filename, Environment.MachineName);
                
                // A FaultException reaches a WCF caller as a fault carrying this message, naming
                // the source file and this machine.
                throw new FaultException(message);
            }

            // Set before loading because the integration file variables and GetNameOfIntegration
            // both read SourcePath.
            newIntegrationFile.SourcePath = sourcePath;
            
            CreateDocumentPerformanceCounters(newIntegrationFile);
            
            // A test instance is loaded and started but never added to storage, so it exists only
            // in the in-memory list.
            outDeployMethod = LoadAndStartIntegrationFile(newIntegrationFile, !isTestInstance);

            if (outDeployMethod == DeployMethod.Merge || outDeployMethod == DeployMethod.Replace)
            {
                _log.Info(IntegrationResources.Msg_IntegrationFile_Loaded, GetNameOfIntegration(newIntegrationFile));

                return newIntegrationFile;
            }

            return FindIntegrationFile(newIntegrationFile.GUID);
        }


        /// <summary>
        /// Returns true after removing the first file with that GUID, and false when none is
        /// loaded.
        /// </summary>
        public bool RemoveIntegrationFile(Guid integrationFileGUID)
        {
            foreach (IntegrationFile integrationFile in _integrationFileList)
            {
                if (integrationFile.GUID == integrationFileGUID)
                {
                    // Counters are dropped and integrations stopped while the file is still in the
                    // list, before it leaves the list and the storage.
                    integrationFile.RemovePerformanceCounters();

                    StopIntegrationFileIntegrations(integrationFile);

                    _integrationFileList.Remove(integrationFile);
                    _storage.RemoveIntegrationFile(integrationFile);

                    _log.Info(IntegrationResources.Msg_IntegrationFile_Removed, GetNameOfIntegration(integrationFile));

                    // Returning straight after Remove matters, because moving the foreach on after
                    // changing the list would throw InvalidOperationException.
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Stops every integration first, then empties the storage and the list.
        /// </summary>
        public void RemoveAllIntegrationFiles()
        {
            StopIntegrations();

            _storage.DeleteAllIntegrationFiles();
            _integrationFileList.Clear();

            _log.Info(IntegrationResources.Msg_IntegrationFile_AllRemoved);
        }


        /// <summary>
        /// Starts one integration on demand, whatever its startup type.
        /// </summary>
        public void StartIntegration(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID)
        {
            var integration = FindAction(integrationFileGUID, integrationGUID, actionGUID) as Integration;
            if (integration == null)
            {
                string message = string.Format(IntegrationResources.Msg_CanNotStartTriggerNotFound, actionGUID.ToString());
                // ThrowException always throws, so the run below happens only with a found
                // integration.
                ThrowException(message);
            }

            // With Guid.Empty as the file GUID, FindIntegrationFile usually returns null, and the
            // integration then runs without the file variables.
            RunIntegration(integration, FindIntegrationFile(integrationFileGUID));
        }


        /// <summary>
        /// Runs every integration of every loaded file, including those whose startup type is not
        /// Automatic.
        /// </summary>
        public void StartIntegrations()
        {
            foreach (IntegrationFile integrationFile in _integrationFileList)
            {
                foreach (Integration integration in integrationFile.Actions)
                {
                    RunIntegration(integration, integrationFile);
                }
            }
        }


        public void StopIntegration(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID)
        {
            var integration = FindAction(integrationFileGUID, integrationGUID, actionGUID) as Integration;
            if (integration == null)
            {
                string message = string.Format(IntegrationResources.Msg_CanNotStopTriggerNotFound, actionGUID.ToString());
                ThrowException(message);
            }

            // Resolves to the private overload taking an Integration, which cancels and waits.
            StopIntegration(integration);
        }


        public void StopIntegrations()
        {
            foreach (IntegrationFile integrationFile in _integrationFileList)
            {
                StopIntegrationFileIntegrations(integrationFile);
            }
        }


        /// <summary>
        /// Routes storage change events to OnChanged; the storage decides what is watched.
        /// </summary>
        public void StartIntegrationFilesMonitor()
        {
            FileSystemEventHandler onChanged = OnChanged;
            _storage.WatchIntegrationFiles(onChanged);
        }


        /// <summary>
        /// Guid.Empty as the file GUID matches the first loaded file, and because that file's
        /// result is returned even when null, only that file is searched.
        /// </summary>
        public IntegrationAction FindAction(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID)
        {
            foreach (var integrationFile in _integrationFileList)
            {
                if (integrationFileGUID == Guid.Empty || (integrationFile.GUID == integrationFileGUID))
                {
                    return integrationFile.FindAction(integrationGUID, actionGUID);
                }
            }

            return null;
        }


        /// <summary>
        /// Unlike FindAction, a null result moves on to the next file, so Guid.Empty searches every
        /// loaded file in list order and returns the first match.
        /// </summary>
        public Integration FindIntegration(Guid integrationFileGUID, Guid integrationGUID)
        {
            foreach (var integrationFile in _integrationFileList)
            {
                if (integrationFileGUID == Guid.Empty || (integrationFile.GUID == integrationFileGUID))
                {
                    var integration = integrationFile.FindIntegration(integrationGUID);
                    if (integration != null)
                    {
                        return integration;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// The state XML is parsed only once the integration is found; returns false, leaving the
        /// XML unread, when no integration matches.
        /// </summary>
        public bool PlaybackIntegrationEvent(Guid integrationFileGUID, Guid integrationGUID, string integrationActionStateXml)
        {
            var integration = FindIntegration(integrationFileGUID, integrationGUID);
            if (integration != null)
            {
                var actionState = IntegrationActionState.FromXML<IntegrationActionState>(integrationActionStateXml);

                integration.Playback(actionState);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Same as PlaybackIntegrationEvent, but looks up one action through FindAction, with that
        /// method's Guid.Empty rule.
        /// </summary>
        public bool PlaybackActionEvent(Guid integrationFileGUID, Guid integrationGUID, Guid actionGUID, string integrationActionStateXml)
        {
            var action = FindAction(integrationFileGUID, integrationGUID, actionGUID);
            if (action != null)
            {
                var actionState = IntegrationActionState.FromXML<IntegrationActionState>(integrationActionStateXml);

                action.Playback(actionState);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Paths that are null or empty are ignored, and only Changed and Deleted events are acted
        /// on; Created and Renamed events do nothing here.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (string.IsNullOrEmpty(e.FullPath))
            {
                return;
            }

            lock (_syncObject)
            {
                if (e.ChangeType == WatcherChangeTypes.Changed)
                {
                    // No stored time means the path is not a file the storage tracks, so the event
                    // is dropped.
                    var fileLastWriteTime = _storage.GetIntegrationFileLastWriteTime(e.FullPath);
                    if (!fileLastWriteTime.HasValue)
                    {
                        return;
                    }

                    // A file's last write time equal to the stored one marks a repeat event for a
                    // write already handled; FileSystemWatcher often raises several Changed events
                    // for one save.
                    if (fileLastWriteTime.HasValue && (fileLastWriteTime.GetValueOrDefault() == File.GetLastWriteTime(e.FullPath)))
                    {
                        return;
                    }

                    // Recorded before the reload, so later events for the same write are skipped
                    // even if the reload fails.
                    _storage.SetIntegrationFileLastWriteTime(e.FullPath);

                    ReloadIntegrationFile(e.FullPath);
                }
                else if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    // Nested inside _syncObject; the lock order is always _syncObject then
                    // _syncIntegrationFileObject.
                    lock (_syncIntegrationFileObject)
                    {
                        // Acts only if the file is still gone when the event is handled, so a file
                        // written again in the meantime stays loaded.
                        if (!File.Exists(e.FullPath))
                        {
                            var guid = _storage.GetIntegrationFileGUID(e.FullPath);
                            // Guid.Empty means the storage has no GUID for this path, so nothing
                            // is removed.
                            if (guid != Guid.Empty)
                            {
                                RemoveIntegrationFile(guid);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when the file parsed and was loaded, and false for an empty path, a null
        /// document or any exception.
        /// </summary>
        private bool ReloadIntegrationFile(string fileNameWithFullPath)
        {
            if (string.IsNullOrEmpty(fileNameWithFullPath))
            {
                return false;
            }

            try
            {
                var integrationFile = IntegrationFile.LoadDocument(fileNameWithFullPath);
                if (integrationFile != null)
                {
                    // Reload goes through the same path as deploy, so a known GUID is replaced and
                    // its integrations are restarted. Replacing deletes the stored copy, so a known
                    // GUID is stored again; a new one is already in storage.
                    LoadAndStartIntegrationFile(integrationFile, FindIntegrationFile(integrationFile.GUID) != null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; a parse failure happens before any change,
                // so the loaded copy stays in place.
                _log.Error(IntegrationResources.Msg_IntegrationFile_ReloadFailed, ex.Message);
            }

            return false;
        }


        /// <summary>
        /// Creation output is gathered in a StringBuilder and written at Trace, which is below the
        /// Info threshold of the method target.
        /// </summary>
        private void CreateDocumentPerformanceCounters(IntegrationFile integrationFile)
        {
            var sb = new StringBuilder();
            integrationFile.CreatePerformanceCounters(sb);
            _log.Trace("Performance Counter Creation Log:\n{0}", sb.ToString());
        }


        /// <summary>
        /// Always throws a plain Exception after logging it, so callers can rely on it never
        /// returning.
        /// </summary>
        private void ThrowException(string message)
        {
            _log.Error(message);

            throw new Exception(message);
        }

        
        private void InitializeLogging()
        {
            // The target is added before Initialize so that the configuration it initializes
            // already includes it.
            AddLogMethodTarget(this.IntegrationServer_LogEvent);

            try
            {
                _logConfiguration.Initialize();
            }

            catch (Exception ex)
            {
                _log.Error(IntegrationResources.Msg_Logging_InitializeFailed, ex.Message);
            }
        }


        /// <summary>
        /// Adds a method-backed log target whose event hands the rendered fields to the given
        /// handler.
        /// </summary>
        private void AddLogMethodTarget(EventHandler<LoggerEventArgs> eventHandler)
        {
            var logTarget = new LoggerMethodLogTarget();
            logTarget.Name = "Service.Integration";
            // Entries below Info, such as the Trace output of CreateDocumentPerformanceCounters,
            // never reach the handler.
            logTarget.LowestLogLevel = LogLevel.Info;
            // IntegrationServer_LogEvent reads each value back with the same layout text wrapped
            // in single quotes, so any layout added or renamed here must also be changed there.
            logTarget.LogEventLayouts.Add("${event-context:item=ActionGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=ConnectionGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationEventGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationFileGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=ParentGUID}");
            logTarget.LogEventLayouts.Add("${event-context:item=MessageNumber}");
            logTarget.LogEventLayouts.Add("${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff}");
            logTarget.LogEventLayouts.Add("${windows-identity}");
            logTarget.LogEventLayouts.Add("${level}");          
            logTarget.LogEventLayouts.Add("${event-context:item=ActionName}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationName}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationFileName}");
            logTarget.LogEventLayouts.Add("${message}");
            logTarget.LogEventLayouts.Add("${machinename}");
            logTarget.LogEventLayouts.Add("${event-context:item=Source}");
            logTarget.LogEventLayouts.Add("${event-context:item=MessageTimestampTicks}");
            logTarget.LogEventLayouts.Add("${event-context:item=LoggerCalledFromMethod}");
            logTarget.LogEventLayouts.Add("${event-context:item=MessageType}");
            logTarget.LogEventLayouts.Add("${event-context:item=IntegrationActionState}");

            logTarget.LogEvent += eventHandler;

            _logConfiguration.Targets.Add(logTarget);
        }


        /// <summary>
        /// Turns one log entry into an AutomationMessage and sends it; events raised by any other
        /// kind of sender are ignored.
        /// </summary>
        private void IntegrationServer_LogEvent(object sender, LoggerEventArgs logEventArg)
        {
            var logTarget = sender as LoggerMethodLogTarget;
            if (logTarget == null)
            {
                return;
            }

            try
            {
                Client.Messaging.AutomationMessage message = new Client.Messaging.AutomationMessage();

                // Each key is a layout string from AddLogMethodTarget in single quotes, and
                // ConvertField turns that field into the requested type.
                message.MessageTimestampTicks = IntegrationDb.ConvertField<long>("'${event-context:item=MessageTimestampTicks}'", logEventArg.Fields);
                message.ActionGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=ActionGUID}'", logEventArg.Fields);
                message.IntegrationGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=IntegrationGUID}'", logEventArg.Fields);
                message.ConnectionGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=ConnectionGUID}'", logEventArg.Fields);
                message.IntegrationEventGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=IntegrationEventGUID}'", logEventArg.Fields);
                message.IntegrationFileGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=IntegrationFileGUID}'", logEventArg.Fields);
                message.ParentGUID = IntegrationDb.ConvertField<Guid>("'${event-context:item=ParentGUID}'", logEventArg.Fields);
                message.MessageNumber = IntegrationDb.ConvertField<int>("'${event-context:item=MessageNumber}'", logEventArg.Fields);
                // Derived from the ticks field, so a ticks value of 0 gives DateTime.MinValue.
                message.MessageTimestamp = new DateTime(message.MessageTimestampTicks);
                message.User = IntegrationDb.ConvertField<string>("'${windows-identity}'", logEventArg.Fields);
                // The rendered level name is mapped to the client severity enum.
                message.SeverityLevel = Client.Messaging.AutomationMessageSeverityLevelHelper.FromString(IntegrationDb.ConvertField<string>("'${level}'", logEventArg.Fields));
                message.ActionName = IntegrationDb.ConvertField<string>("'${event-context:item=ActionName}'", logEventArg.Fields);
                message.IntegrationName = IntegrationDb.ConvertField<string>("'${event-context:item=IntegrationName}'", logEventArg.Fields);
                message.IntegrationFileName = IntegrationDb.ConvertField<string>("'${event-context:item=IntegrationFileName}'", logEventArg.Fields);
                message.Message = IntegrationDb.ConvertField<string>("'${message}'", logEventArg.Fields);
                message.MachineName = IntegrationDb.ConvertField<string>("'${machinename}'", logEventArg.Fields);
                message.Source = IntegrationDb.ConvertField<string>("'${event-context:item=Source}'", logEventArg.Fields);
                message.ServiceSource = "Service.Integration.Server";
                message.MessageType = IntegrationDb.ConvertField<int>("'${event-context:item=MessageType}'", logEventArg.Fields);

                // With All, every message carries the action state; with None, none does.
                switch (_integrationPlaybackStateLogFrequency)
                {
                    case IntegrationPlaybackStateLogFrequency.All:
                        message.IntegrationActionState = IntegrationDb.ConvertField<string>("'${event-context:item=IntegrationActionState}'", logEventArg.Fields);
                        break;

                    case IntegrationPlaybackStateLogFrequency.EventsOnly:
                        // EventsOnly copies the action state only for message types 3 and 2; all
                        // other messages go without it.
                        if
                            (
                                message.MessageType == 3 ||
                                message.MessageType == 2
                            )
                        {
                            message.IntegrationActionState = IntegrationDb.ConvertField<string>("'${event-context:item=IntegrationActionState}'", logEventArg.Fields);
                        }
                        break;

                    case IntegrationPlaybackStateLogFrequency.None:
                        break;
                }

                string instanceName = WcfDomainCache.GetValue("InstanceName") as string;
                // A missing or whitespace-only instance name becomes an empty string, never null.
                message.ServiceInstanceName = string.IsNullOrWhiteSpace(instanceName) ? string.Empty : instanceName;

                // A new queue is created for each message and sent over the named binding.
                var mq = new Client.Messaging.MessagingQueue();
                mq.Send("MessagingRoutingServiceBinding", message);
            }
            catch (Exception ex)
            {
                // Catches every failure, so a send error never reaches the logging call that
                // raised the event; the error is logged with LoggerCalledFromMethod set in its
                // event context.
                const string message = "Unable to send message to messaging service. Details: {0}";
                var eventContext = new Dictionary<string, object>();
                eventContext.Add("LoggerCalledFromMethod", true);

                _log.Write(LogLevel.Error, eventContext, message, ex.FlattenMessage());
            }
        }


        /// <summary>
        /// Any exception, from building the context or from Run, is discarded, so one failing
        /// integration does not stop the loops in StartIntegrations or LoadAndStartIntegrationFile.
        /// </summary>
        private void RunIntegration(Integration integration, IntegrationFile integrationFile)
        {
            try
            {
                if (integration == null)
                {
                    return;
                }

                // A new context for each run, so runs do not share variables.
                var actionContext = new ActionContext();
                if (integrationFile != null)
                {
                    SetIntegrationFileVariableValues(actionContext.Variables, integrationFile);
                }

                integration.Run(actionContext, true);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// The file-level variables are merged first and the four path-based variables are assigned
        /// after them.
        /// </summary>
        private void SetIntegrationFileVariableValues(dynamic variables, IntegrationFile integrationFile)
        {
            variables.MergeFrom(integrationFile.Actions.Variables);

            // For a SourcePath of C:\Data\Orders.xml this gives Orders.xml, the next line gives
            // Orders, and IntegrationFilePath holds the full path.
            variables["IntegrationFileName"] = System.IO.Path.GetFileName(integrationFile.SourcePath);
            variables["IntegrationFileNameWithoutExtension"] = System.IO.Path.GetFileNameWithoutExtension(integrationFile.SourcePath);
            variables["IntegrationFilePath"] = integrationFile.SourcePath;
            // The folder comes from Repository.Path, with a directory separator added at the end.
            variables["IntegrationFileFolder"] = Path.AppendDirectorySeparator(Path.GetDirectory(integrationFile.SourcePath));
        }

        /// <summary>
        /// Null is ignored and exceptions from Cancel or Wait are discarded.
        /// </summary>
        private void StopIntegration(Integration integration)
        {
            try
            {
                if (integration == null)
                {
                    return;
                }

                // The stop is requested first and then waited on, so RemoveIntegrationFile drops a
                // file only after Wait returns for each of its integrations.
                integration.Cancel();
                integration.Wait();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Stops each integration in turn; the file stays in the list and the storage.
        /// </summary>
        private void StopIntegrationFileIntegrations(IntegrationFile integrationFile)
        {
            foreach (Integration integration in integrationFile.Actions)
            {
                StopIntegration(integration);
            }
        }


        /// <summary>
        /// Returns Replace when a file with the same GUID was already loaded, and otherwise Merge;
        /// addIntegrationFileToStorage decides whether the new file is written to storage.
        /// </summary>
        private DeployMethod LoadAndStartIntegrationFile(IntegrationFile newIntegrationFile, bool addIntegrationFileToStorage)
        {
            var deployMethod = DeployMethod.Merge;
            var deployMethodPerFile = newIntegrationFile.DeployMethod;

            // The lookup runs before the lock is taken.
            var existingIntegrationFile = FindIntegrationFile(newIntegrationFile.GUID);
            if (existingIntegrationFile != null)
            {
                // A GUID that is already loaded forces Replace, whatever the file declares; a file
                // declaring Merge that is deployed twice is a Replace the second time.
                deployMethodPerFile = DeployMethod.Replace;
            }
            else if (deployMethodPerFile == DeployMethod.MergeVariables)
            {
                // A new file has no loaded file to merge into, so it is added as Merge.
                deployMethodPerFile = DeployMethod.Merge;
            }

            switch (deployMethodPerFile)
            {
                case DeployMethod.Replace:
                case DeployMethod.Merge:
                    bool integrationFileFound;

                    // Swapping, appending and starting all happen under this lock, so a Deleted
                    // event in OnChanged cannot interleave with them.
                    lock (_syncIntegrationFileObject)
                    {
                        //
                        // Add Integration File to storage
                        //
                        if (existingIntegrationFile != null)
                        {
                            // Removing the old file first stops its integrations, drops its
                            // performance counters and deletes it from storage. Only then is the
                            // new file stored, unless it must not be, so storage and the in-memory
                            // list hold at most one entry per GUID.
                            RemoveIntegrationFile(existingIntegrationFile.GUID);
                            if (addIntegrationFileToStorage)
                            {
                                _storage.AddIntegrationFile(newIntegrationFile);
                            }
                            deployMethod = DeployMethod.Replace;
                        }
                        else
                        {
                            deployMethod = DeployMethod.Merge;
                            if (addIntegrationFileToStorage)
                            {
                                _storage.AddIntegrationFile(newIntegrationFile);
                            }
                        }

                        // Appended at the end, so a replaced file does not keep its old place in
                        // the list.
                        _integrationFileList.Add(newIntegrationFile);

                        foreach (Integration integration in newIntegrationFile.Actions)
                        {
                            if (integration != null)
                            {
                                // Only Automatic integrations start here; null entries are
                                // skipped.
                                if (integration.StartupType == IntegrationStartupType.Automatic)
                                {
                                    RunIntegration(integration, newIntegrationFile);
                                }
                            }
                        }
                    }
                    break;

                case DeployMethod.MergeVariables:
                    ((dynamic)existingIntegrationFile.Actions.Variables).Clear();
                    ((dynamic) existingIntegrationFile.Actions.Variables).MergeFrom(newIntegrationFile.Actions.Variables);

                    foreach (Integration integration in newIntegrationFile.Actions)
                    {
                        integrationFileFound = existingIntegrationFile.Replace(integration);
                        if (integrationFileFound)
                        {
                            if (integration.StartupType == IntegrationStartupType.Automatic)
                            {
                                RunIntegration(integration, existingIntegrationFile);
                            }
                        }
                        else
                        {
                            existingIntegrationFile.Add(integration, -1);
                        }
                    }

                    deployMethod = DeployMethod.MergeVariables;

                    break;
            }

            return deployMethod;
        }


        /// <summary>
        /// Linear search of the loaded list; returns the first match or null.
        /// </summary>
        private IntegrationFile FindIntegrationFile(Guid guid)
        {
            foreach (IntegrationFile integrationFile in _integrationFileList)
            {
                if (integrationFile.GUID == guid)
                {
                    return integrationFile;
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the file's Name, unless it is null, empty or whitespace.
        /// </summary>
        public string GetNameOfIntegration(IntegrationFile file)
        {
            if (!string.IsNullOrWhiteSpace(file.Name))
            {
                return file.Name;    
            }
            // For example, an unnamed file with SourcePath C:\Data\Orders.xml gives Orders.
            return System.IO.Path.GetFileNameWithoutExtension(file.SourcePath);
        }
    }
}
