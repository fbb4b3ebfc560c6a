/*
 * Schedules integration files for deployment to remote integration services, records a deployment
 * history and keeps ordered deployment plans. A new deployment is saved as an integration file
 * holding a DeploymentScheduleIntegration with one DeploymentAction per target server. The storage
 * watcher reads that file back through LoadDeploymentFile, which wires event handlers, stores a
 * scheduled record and starts the schedule. Action events add success and failure entries to the
 * history, and the schedule's run-end event deletes the file and its record. Scheduled state sits
 * in two concurrent dictionaries keyed by record GUID; history and plans sit in lists under their
 * own locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Framework.Utility;
using Seagull.Integrations;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Converter;
using Seagull.Integrations.Integrations;
using Seagull.Services.Deployment.Contracts;
using Seagull.Services.Deployment.Server.Data;
using Seagull.Services.Deployment.Server.Properties;
using Seagull.Services.Integration.Management;
using IntegrationFile = Seagull.Integrations.IntegrationFile;
using IntegrationDeploymentStatus = Seagull.Services.Deployment.Contracts.IntegrationDeploymentStatus;
using DeploymentScheduleMethod = Seagull.Services.Deployment.Contracts.DeploymentScheduleMethod;

namespace Seagull.Services.Deployment.Server
{
    /// <summary>
    /// One service object handles every client call, and calls may run at the same time. All fields
    /// below are shared between concurrent requests and the event handlers fired by running
    /// schedules, which is why each collection is either a concurrent dictionary or guarded by one
    /// of the lock objects declared here.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class IntegrationDeploymentService: IIntegrationDeploymentService
    {
        /// <summary>
        /// Holds the persisted history through Deployments and the pending schedules through
        /// ScheduledDeployments; each scheduled row also stores the GUID of the integration file
        /// that carries the schedule, which AddScheduledDeploymentRecord uses to find earlier rows.
        /// </summary>
        private DeploymentDb _deploymentDb = new DeploymentDb();
        /// <summary>
        /// Store for integration files and deployment plan files; assigned in the constructor
        /// before anything is loaded, since every load step and the watcher go through it.
        /// </summary>
        private LocalIntegrationFileStorage _storage;
        /// <summary>
        /// Live schedule objects, keyed by the GUID of their record in the next dictionary, so one
        /// client GUID finds both the record and the schedule to cancel or run.
        /// </summary>
        private IDictionary<Guid, DeploymentScheduleIntegration> _deploymentScheduleIntegrations = new System.Collections.Concurrent.ConcurrentDictionary<Guid, DeploymentScheduleIntegration>();
        /// <summary>
        /// Client-visible records of pending schedules, keyed by their own GUID. LoadDeploymentFile
        /// creates each with a fresh GUID, so the key differs every time a file is loaded; entries
        /// are removed by the run-end handler, RemoveScheduledDeployment and
        /// AddScheduledDeploymentRecord.
        /// </summary>
        private IDictionary<Guid, ScheduledIntegrationDeployment> _scheduledIntegrationDeployments = new System.Collections.Concurrent.ConcurrentDictionary<Guid, ScheduledIntegrationDeployment>();
        /// <summary>
        /// History of deployed and failed attempts, filled from the database at startup and
        /// appended by the action event handlers; those appends, the reads and the clear all run
        /// under _syncDeployments.
        /// </summary>
        private List<IntegrationDeployment> _integrationDeployments = new List<IntegrationDeployment>();
        /// <summary>
        /// GUIDs of integration files already loaded or written by this service. OnChanged ignores
        /// a file whose GUID is here, so a file becomes a live schedule once; a GUID is dropped
        /// when this class deletes its file.
        /// </summary>
        private List<Guid> _deploymentFileGUIDs = new List<Guid>();
        /// <summary>
        /// Serializes OnChanged, so two change events for the same file cannot load it at the same
        /// time.
        /// </summary>
        private object _syncObject = new object();

        /// <summary>
        /// Base name offered by GetUniqueDeploymentPlanName when the caller gives none.
        /// </summary>
        string _defaultPlanName = IntegrationDeploymentResources.DeploymentPlan;
        /// <summary>
        /// Plans in display order, sorted with DeploymentPlan's own comparison at startup and after
        /// reordering; the add, remove, update and reorder methods change it under
        /// _syncDeploymentPlanCollection.
        /// </summary>
        private List<DeploymentPlan> _deploymentPlans = new List<DeploymentPlan>();
        private object _syncDeploymentPlanCollection = new object();
        private object _syncDeployments = new object();
        /// <summary>
        /// Failures in event handlers and loaders are logged here and not thrown; client-facing
        /// methods log and then throw a FaultException.
        /// </summary>
        private static readonly Log _log = new Log();

        /// <summary>
        /// Builds the in-memory state in a set order: history rows, then every stored integration
        /// file, each rescheduled and its GUID cached, then the plan files, sorted. The watcher
        /// starts last, so files read at startup are already in _deploymentFileGUIDs and their
        /// change events are ignored. A failure in either Load method is logged and the service
        /// starts with whatever loaded.
        /// </summary>
        public IntegrationDeploymentService()
        {
            _storage = new LocalIntegrationFileStorage();
            LoadDeloyments();
            LoadScheduledDeloyments();
            _deploymentPlans = _storage.GetAllDeploymentPlanFiles();
            _deploymentPlans.Sort();
            // Files written later by CreateDeploymentFile carry a
            // GUID not yet in _deploymentFileGUIDs. They are picked up through this watcher's
            // change events.
            StartDeploymentFilesWatcher();
        }

        /// <summary>
        /// Lets a client check that the service answers; no state is read or changed.
        /// </summary>
        public bool Ping() => true;

        /// <summary>
        /// Returns the requested name, or the default when it is blank, with the first free numeric
        /// suffix added if a plan already uses it. Example: plans named Release and Release 2
        /// exist; a request for Release tries Release (taken), Release 2 (taken), then Release 3,
        /// which is returned. Names compare with List.Contains, so case and spacing must match
        /// exactly. Suffixes start at 2, leaving the bare name as the first of a series.
        /// </summary>
        public string GetUniqueDeploymentPlanName(string planName)
        {
            string defaultPlanName = _defaultPlanName;
            if (!string.IsNullOrWhiteSpace(planName)) defaultPlanName = planName;

            // Uses the contract copies built under the plan lock, so the names are a snapshot of
            // the plans at this moment.
            var planCollection = GetDeploymentPlanCollection();
            List<string> names = planCollection.Select(x => x.Name).ToList();

            string plan = defaultPlanName;
            int count = 2;
            while (names.Contains(plan))
            {
                plan = $"{defaultPlanName} {count}";
                count++;
            }
            return plan;
        }

        /// <summary>
        /// Turns one client deployment into a stored integration file. Content comes as XML or as
        /// bytes to convert; when neither gives XML, the response is returned without anything
        /// being saved. For an immediate deployment without Overwrite, each target server is asked
        /// first whether it already holds a file with the same GUID, and those server names are
        /// returned unsaved so the client can ask the user. Otherwise CreateDeploymentFile writes
        /// the file and the watcher schedules it.
        /// </summary>
        public AddDeploymentResponse AddDeployment(AddDeploymentRequest request)
        {
            // A null request gets an empty response rather than a FaultException.
            if (request == null) return new AddDeploymentResponse();

            AddDeploymentResponse addDeploymentResponse = new AddDeploymentResponse();
            try
            {
                List<string> messages = null;

                // if it's a Commander file, save in the Integration Service as an XML file
                if (string.IsNullOrWhiteSpace(request.ContentXML) && request.ContentBytes != null && request.ContentBytes.Length > 0)
                {
                    // The converter returns null on failure. ContentXML then stays empty, the
                    // block below is skipped, and the caller gets the converter's messages.
                    request.ContentXML = ConvertCommanderTlToIntegrationFileXml(request.ContentBytes, request.SourcePath, out messages);
                    if (request.ContentXML == null) addDeploymentResponse.Messages = messages;
                }

                // Reached with XML from the caller or from a successful conversion.
                if (!string.IsNullOrWhiteSpace(request.ContentXML))
                {
                    string name = request.Name;
                    // The name falls back from the request to the name inside the XML, then to the
                    // XML's own SourcePath without folder or extension; for example a blank name
                    // in both and a SourcePath ending in Orders.xml gives Orders.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        IntegrationFile integrationFile = IntegrationFile.FromXML(request.ContentXML);
                        name = string.IsNullOrWhiteSpace(integrationFile.Name) ? Path.GetFileNameWithoutExtension(integrationFile.SourcePath) : integrationFile.Name;
                    }

                    // Copies the request into the settings shape shared by CreateDeploymentFile
                    // and deployment plans; the target list is copied, so later changes to the
                    // request do not reach it. TargetServers, DeploymentRetrySettingsContract and
                    // DeploymentScheduleContract are all dereferenced here or just below, and a
                    // null in any of them is returned to the client as a FaultException.
                    IntegrationDeploymentSettings deploymentSettings = new IntegrationDeploymentSettings()
                    {
                        Name = name,
                        Description = request.Description,
                        SourcePath = request.SourcePath,
                        ContentXML = request.ContentXML,
                        IsTest = request.IsTest,
                        TargetServers = new List<string>(request.TargetServers),
                        ServicePort = request.Port,
                        DeploymentTimestamp = request.DeploymentTimestamp,
                        DeploymentRetrySettings = new DeploymentRetrySettings(request.DeploymentRetrySettingsContract.RetryDeployment,
                            request.DeploymentRetrySettingsContract.RetryWhenServiceStarts,
                            request.DeploymentRetrySettingsContract.DeploymentRetries,
                            request.DeploymentRetrySettingsContract.TimeBetweenRetries),
                        Overwrite = request.Overwrite
                    };
                    // Fills the settings' existing DeploymentSchedule object in place, casting
                    // each contract enum to the integrations enum by numeric value.
                    CopyDeploymentScheduleContractToDeploymentSchedule(request.DeploymentScheduleContract, deploymentSettings.DeploymentSchedule);
                    // Only immediate deployments are checked here; a scheduled one carries
                    // Overwrite into each DeploymentAction, and DeployScheduledDeploymentNow
                    // checks again when it is run early.
                    if (request.Overwrite == false && request.DeploymentScheduleContract.DeploymentScheduleMethod == DeploymentScheduleMethod.Immediately)
                    {
                        // Lists the servers that already hold a file with the XML's GUID; when any
                        // are found, nothing is saved and the client gets them in the response. A
                        // server that cannot be asked is counted as not holding it.
                        addDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile = CheckIfIntegrationFileExistsOnTargetServers(request.TargetServers, request.ContentXML, request.Port);
                        if (addDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile != null && addDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile.Count() > 0)
                        {
                            return addDeploymentResponse;
                        }
                    }
                    // Failures inside CreateDeploymentFile are logged there and rethrown, so the
                    // client receives a fault.
                    CreateDeploymentFile(deploymentSettings);
                }
            }
            catch (Exception ex)
            {
                // The log shows only the file name of SourcePath; the FaultException carries the
                // flattened message to the client.
                _log.Error(IntegrationDeploymentResources.Msg_IntegrationFile_DeployFailed, Path.GetFileName(request.SourcePath),
                    ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
            return addDeploymentResponse;
        }

        /// <summary>
        /// Runs a pending schedule now instead of at its scheduled time. Returns false with the
        /// conflicting servers when Overwrite is off and a target already holds the file, and false
        /// with an empty list when the GUID has no record or no live schedule. On success the
        /// schedule is cancelled, switched to Immediately, given the record's Overwrite on each
        /// DeploymentAction, and started.
        /// </summary>
        public bool DeployScheduledDeploymentNow(Guid deploymentGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            // Starts empty, so callers get a list even on the false returns that are not
            // conflicts.
            targetServersWithAlreadyDeployedIntegrationFile = new List<string>();

            try
            {
                ScheduledIntegrationDeployment scheduledIntegrationDeployment = null;
                if (_scheduledIntegrationDeployments.TryGetValue(deploymentGUID, out scheduledIntegrationDeployment))
                {
                    // The user's choice is stored on the record itself, so it stays set for later
                    // calls and shows in GetScheduledDeploymentCollection.
                    if (userChoseToOverwrite)
                    {
                        scheduledIntegrationDeployment.Overwrite = true; ;
                    }
                    if (scheduledIntegrationDeployment.Overwrite == false)
                    {
                        targetServersWithAlreadyDeployedIntegrationFile = CheckIfIntegrationFileExistsOnTargetServers(scheduledIntegrationDeployment.TargetServers,
                            scheduledIntegrationDeployment.ContentXML, scheduledIntegrationDeployment.Port);
                        if (targetServersWithAlreadyDeployedIntegrationFile != null && targetServersWithAlreadyDeployedIntegrationFile.Count() > 0)
                        {
                            return false;
                        }
                    }

                    DeploymentScheduleIntegration deploymentScheduleIntegration = null;
                    if (_deploymentScheduleIntegrations.TryGetValue(deploymentGUID, out deploymentScheduleIntegration))
                    {
                        deploymentScheduleIntegration.Cancel();
                        deploymentScheduleIntegration.DeploymentScheduleMethod = Seagull.Integrations.DeploymentScheduleMethod.Immediately;
                        // The actions were built from the stored file and hold the Overwrite value
                        // saved there, so the record's current value is pushed into each one
                        // before the run.
                        foreach (IntegrationAction action in deploymentScheduleIntegration.Actions)
                        {
                            if (action is DeploymentAction)
                            {
                                DeploymentAction deploymentAction = action as DeploymentAction;
                                deploymentAction.Overwrite = scheduledIntegrationDeployment.Overwrite;
                            }
                        }
                        // True means the run was started; the outcome for each server arrives
                        // later through the DeploymentAction event handlers.
                        deploymentScheduleIntegration.Run(true);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_DeployScheduledDeploymentNow_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
            return false;
        }

        /// <summary>
        /// Replaces the content, targets and schedule of a pending deployment while keeping its
        /// GUID. The record is updated first; if a live schedule exists, its old integration file
        /// is replaced by a new one with rebuilt actions, the database row is rewritten with the
        /// new file GUID, and the schedule is restarted with the new timing. An unknown GUID
        /// changes nothing.
        /// </summary>
        public UpdateScheduledDeploymentResponse UpdateScheduledDeployment(UpdateScheduledDeploymentRequest request)
        {
            UpdateScheduledDeploymentResponse updateScheduledDeploymentResponse = new UpdateScheduledDeploymentResponse();
            if (request == null) return updateScheduledDeploymentResponse;
            // An empty target list is ignored instead of clearing the deployment's servers.
            if (request.TargetServers.Count == 0) return updateScheduledDeploymentResponse;
            try
            {
                ScheduledIntegrationDeployment integrationDeployment = null;
                // An unknown GUID returns the same empty response as an update that found no
                // conflicts.
                if (_scheduledIntegrationDeployments.TryGetValue(request.GUID, out integrationDeployment))
                {
                    List<string> messages = null;
                    // if it's a Commander file, save in the Integration Service as an XML file
                    if (string.IsNullOrWhiteSpace(request.ContentXML))
                    {
                        if (request.ContentBytes != null && request.ContentBytes.Length > 0)
                        {
                            request.ContentXML = ConvertCommanderTlToIntegrationFileXml(request.ContentBytes, request.SourcePath, out messages);
                            if (request.ContentXML == null) updateScheduledDeploymentResponse.Messages = messages;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(request.ContentXML))
                    {
                        // Same overwrite check as AddDeployment, made before any field of the
                        // record changes, so a conflict leaves the pending deployment as it was.
                        if (!request.Overwrite && request.DeploymentScheduleContract.DeploymentScheduleMethod==DeploymentScheduleMethod.Immediately)
                        {
                            updateScheduledDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile = CheckIfIntegrationFileExistsOnTargetServers(request.TargetServers, request.ContentXML, request.Port);
                            if (updateScheduledDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile != null &&
                                updateScheduledDeploymentResponse.TargetServersWithAlreadyDeployedIntegrationFile.Count() > 0)
                            {
                                return updateScheduledDeploymentResponse;
                            }
                        }
                        string name = request.Name;
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            IntegrationFile integrationFile = IntegrationFile.FromXML(request.ContentXML);
                            name =  string.IsNullOrWhiteSpace(integrationFile.Name) ? Path.GetFileNameWithoutExtension(integrationFile.SourcePath) : integrationFile.Name;
                        }

                        integrationDeployment.Name = name;
                        integrationDeployment.Description = request.Description;
                        integrationDeployment.SourcePath = request.SourcePath;
                        integrationDeployment.ContentXML = request.ContentXML;
                        integrationDeployment.IsTest = request.IsTest;
                        integrationDeployment.TargetServers = new List<string>(request.TargetServers);
                        integrationDeployment.Port = request.Port;
                        integrationDeployment.DeploymentRetrySettings = new DeploymentRetrySettings(request.DeploymentRetrySettingsContract.RetryDeployment,
                                                    request.DeploymentRetrySettingsContract.RetryWhenServiceStarts,
                                                    request.DeploymentRetrySettingsContract.DeploymentRetries,
                                                    request.DeploymentRetrySettingsContract.TimeBetweenRetries);
                        // Writes the new schedule into the record's existing DeploymentSchedule,
                        // so GetScheduledDeploymentCollection reports the new timing even when no
                        // live schedule is found below.
                        CopyDeploymentScheduleContractToDeploymentSchedule(request.DeploymentScheduleContract, integrationDeployment.DeploymentSchedule);

                        // new integration file, the actions will be re-created
                        IntegrationFile integrationFileToAdd = new IntegrationFile();
                        // The new file gets its own GUID, which replaces the old one in storage,
                        // in the cache and in the database row, while the record and both
                        // dictionary keys keep the original deployment GUID.
                        integrationFileToAdd.Name = request.Name;

                        DeploymentScheduleIntegration deploymentScheduleIntegration = null;
                        if (_deploymentScheduleIntegrations.TryGetValue(integrationDeployment.GUID, out deploymentScheduleIntegration))
                        {
                            deploymentScheduleIntegration.OnRunEndedEvent -= DeploymentScheduleIntegration_OnRunEndedEvent; // the cancelled run's end must not remove the schedule
                            deploymentScheduleIntegration.Cancel();  // cancel to remove the timer
                            try { deploymentScheduleIntegration.TplTask?.Wait(); } catch (AggregateException) { } // its run ends before the handler is added again
                            _storage.RemoveIntegrationFile(deploymentScheduleIntegration.DeploymentFileGUID); // remove the previous integration file
                            _deploymentFileGUIDs.Remove(deploymentScheduleIntegration.DeploymentFileGUID); // remove the previous integration file GUID from our local cache

                            // The live schedule object is updated in place, so the same instance
                            // stays in _deploymentScheduleIntegrations under the unchanged key.
                            deploymentScheduleIntegration.Name = request.Name;
                            deploymentScheduleIntegration.Description = request.Description;
                            deploymentScheduleIntegration.DeploymentScheduleMethod = (Seagull.Integrations.DeploymentScheduleMethod)request.DeploymentScheduleContract.DeploymentScheduleMethod;

                            deploymentScheduleIntegration.DaysOfWeek = (Seagull.Integrations.Integrations.DaysOfTheWeek)request.DeploymentScheduleContract.Schedule.DaysOfWeek;
                            deploymentScheduleIntegration.MonthsOfYear = (Seagull.Integrations.Integrations.Months)request.DeploymentScheduleContract.Schedule.MonthsOfYear;
                            deploymentScheduleIntegration.StartTime = request.DeploymentScheduleContract.Schedule.StartTime;
                            deploymentScheduleIntegration.WeeksOfMonth = (Seagull.Integrations.Integrations.WeeksOfTheMonth)request.DeploymentScheduleContract.Schedule.WeeksOfMonth;
                            deploymentScheduleIntegration.DaysOfMonth = request.DeploymentScheduleContract.Schedule.DaysOfMonth;

                            // Points the schedule at the new file, so when this schedule's run
                            // ends the handler deletes the new file and not the one removed above.
                            deploymentScheduleIntegration.DeploymentFileGUID = integrationFileToAdd.GUID;
                            deploymentScheduleIntegration.OnRunEndedEvent += DeploymentScheduleIntegration_OnRunEndedEvent;

                            // Read back from the schedule after its timing fields are set, so the
                            // stored timestamp reflects the new settings.
                            integrationDeployment.DeploymentTimestamp = deploymentScheduleIntegration.GetScheduledTime();

                            // Rewriting the row with the new file GUID lets
                            // AddScheduledDeploymentRecord find it by that GUID if the file is
                            // loaded again after a restart; the status is reset to Scheduled.
                            _deploymentDb.ScheduledDeployments.UpdateDeployment(integrationDeployment.GUID, // we keep the original deployment GUID
                                integrationFileToAdd.GUID,
                                integrationDeployment.Name,
                                integrationDeployment.Description,
                                integrationDeployment.SourcePath,
                                integrationDeployment.TargetServers,
                                integrationDeployment.ServiceInstanceName,
                                integrationDeployment.Port,
                                integrationDeployment.IsTest,
                                IntegrationDeploymentStatus.Scheduled,
                                integrationDeployment.DeploymentTimestamp,
                                integrationDeployment.Messages,
                                integrationDeployment.DeploymentRetrySettings.RetryDeployment,
                                integrationDeployment.DeploymentRetrySettings.RetryWhenServiceStarts,
                                integrationDeployment.DeploymentRetrySettings.DeploymentRetries,
                                integrationDeployment.DeploymentRetrySettings.TimeBetweenRetries,
                                request.Overwrite);

                            // Actions are rebuilt from scratch for the new target list: a server
                            // dropped from the list loses its action and an added one gains one.
                            // Each action parses its own IntegrationFile from the XML, so no two
                            // actions share that object.
                            deploymentScheduleIntegration.Actions.RunMethod = ActionGroupRunMethod.RunAsync;
                            deploymentScheduleIntegration.Actions.Clear();
                            foreach (string server in request.TargetServers)
                            {
                                var deploymentSettings = new DeploymentAction()
                                {
                                    Name = request.Name,
                                    Description = request.Description,
                                    SourcePath= request.SourcePath,
                                    IsTest= request.IsTest,
                                    IntegrationFile = IntegrationFile.FromXML(request.ContentXML),
                                    Server = server,
                                    Port = request.Port,
                                    RetryDeployment = request.DeploymentRetrySettingsContract.RetryDeployment,
                                    RetryWhenServiceStarts = request.DeploymentRetrySettingsContract.RetryWhenServiceStarts,
                                    DeploymentRetries = request.DeploymentRetrySettingsContract.DeploymentRetries,
                                    TimeBetweenRetries = request.DeploymentRetrySettingsContract.TimeBetweenRetries,
                                    ServiceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service"),
                                    DeploymentPlanName = integrationDeployment.DeploymentPlanName,
                                    ScheduledDeploymentGUID = deploymentScheduleIntegration.ScheduledDeploymentGUID,  // to identify to which scheduled deployment this deploy action belongs to
                                    Overwrite=request.Overwrite
                                };
                                // Handlers are wired here because the new file's GUID is cached
                                // before saving, so the watcher never passes this file to
                                // LoadDeploymentFile, which is where handlers are otherwise wired.
                                deploymentSettings.OnRunEndedEvent += DeploymentAction_OnRunEndedEvent;
                                deploymentSettings.OnDeploymentFailedEvent += DeploymentAction_OnDeploymentFailedEvent;
                                deploymentSettings.OnDeploymentStatusChangedEvent += DeploymentAction_OnDeploymentStatusChangedEvent;
                                deploymentScheduleIntegration.Actions.Add(deploymentSettings);
                            }
                            integrationFileToAdd.Actions.Add(deploymentScheduleIntegration);
                            // The replacement file is saved only when a live schedule exists for
                            // this GUID. Otherwise only the in-memory record fields above change.
                            // Its GUID is cached first, so the watcher does not take it in as another deployment.
                            _deploymentFileGUIDs.Add(integrationFileToAdd.GUID);
                            _storage.AddIntegrationFile(integrationFileToAdd);
                            deploymentScheduleIntegration.Run(true); // the live schedule waits for its new time
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_UpdateScheduledDeployment_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
            return updateScheduledDeploymentResponse;
        }

        /// <summary>
        /// Deletes a pending deployment: its in-memory record, its database row, its live schedule
        /// and the integration file that carries it. Unlike most calls here, an exception is logged
        /// and reported as false instead of being thrown to the client.
        /// </summary>
        public bool RemoveScheduledDeployment(Guid deploymentGUID)
        {
            try
            {
                ScheduledIntegrationDeployment integrationDeployment = null;
                if (_scheduledIntegrationDeployments.TryGetValue(deploymentGUID, out integrationDeployment))
                {
                    _scheduledIntegrationDeployments.Remove(integrationDeployment.GUID);
                }

                // The record goes first: cancelling ends the run, whose handler removes the same record.
                _deploymentDb.ScheduledDeployments.RemoveDeployment(integrationDeployment.GUID);
                DeploymentScheduleIntegration deploymentScheduleIntegration = null;
                if (_deploymentScheduleIntegrations.TryGetValue(deploymentGUID, out deploymentScheduleIntegration))
                {
                    deploymentScheduleIntegration.Cancel();  // cancel to remove the timer
                    _storage.RemoveIntegrationFile(deploymentScheduleIntegration.DeploymentFileGUID); // remove the previous integration file
                    _deploymentFileGUIDs.Remove(deploymentScheduleIntegration.DeploymentFileGUID); // remove the previous integration file GUID from our local cache
                    _deploymentScheduleIntegrations.Remove(deploymentGUID);
                }

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_RemoveScheduledDeployment_Failed, ex.FlattenMessage());
            }
            return false;
        }

        /// <summary>
        /// Returns contract copies of the whole history, built under _syncDeployments so the action
        /// handlers cannot append while the list is enumerated. Each copy gets its own Messages
        /// list and schedule objects, so the reply shares no lists with the live entries.
        /// </summary>
        public List<IntegrationDeploymentContract> GetDeploymentCollection()
        {
            try
            {
                lock (_syncDeployments)
                {
                    List<IntegrationDeploymentContract> deploymentCollection = new List<IntegrationDeploymentContract>();
                    foreach (IntegrationDeployment deployment in _integrationDeployments)
                    {
                        CopyDeploymentAndAddToCollection(deployment, deploymentCollection);
                    }
                    return deploymentCollection;
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_GetDeploymentCollection_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Returns a contract copy of each pending record; records added or removed while the loop
        /// runs may or may not be included.
        /// </summary>
        public List<ScheduleIntegrationDeploymentContract> GetScheduledDeploymentCollection()
        {
            try
            {
                List<ScheduleIntegrationDeploymentContract> deploymentCollection = new List<ScheduleIntegrationDeploymentContract>();
                // Run-end handlers remove entries meanwhile: the concurrent dictionary enumerates safely.
                foreach (var keyValue in _scheduledIntegrationDeployments)
                {
                    CopyScheduledDeploymentAndAddToCollection(keyValue.Value, deploymentCollection);
                }
                return deploymentCollection;
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_GetScheduledDeploymentCollection_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Deserializes a plan and adds it either at the end or at its own PositionID. Returns
        /// false when the XML yields no plan or storage reports the file was not saved; in both
        /// cases the in-memory list is unchanged. The list is changed only after a successful save,
        /// so this method adds no plan to memory that storage did not accept.
        /// </summary>
        public bool AddDeploymentPlan(string planXML, bool hasSpecificOrder)
        {
            DeploymentPlan plan = Serializer.FromString<DeploymentPlan>(planXML);
            if (plan == null)
            {
                return false;
            }
            try
            {
                lock (_syncDeploymentPlanCollection)
                {
                    if (!hasSpecificOrder)
                    {
                        // Appending: PositionID is 1-based, so with 3 plans the new one gets 4 and
                        // lands at index 3.
                        plan.PositionID = _deploymentPlans.Count + 1;
                    }

                    bool saved = _storage.AddDeploymentPlanFile(plan);

                    if (saved)
                    {
                        if (hasSpecificOrder)
                        {
                            // Inserting: PositionID 2 into plans at 1, 2, 3 puts the new plan at
                            // index 1, then renumbering from index 2 moves the former second and
                            // third plans to 3 and 4, in memory and in their files. PositionID
                            // must lie between 1 and the count plus one, or Insert throws and the
                            // client gets a FaultException.
                            _deploymentPlans.Insert(plan.PositionID - 1, plan);
                            AdjustPositionIDForPlans(plan.PositionID);
                        }
                        else
                        {
                            _deploymentPlans.Add(plan);
                        }
                        _log.Info(IntegrationDeploymentResources.Msg_AddDeploymentPlan_Success, plan.Name);
                    }

                    return saved;
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_AddDeploymentPlan_Failed, plan.Name, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Removes a plan by GUID from memory and storage and closes the gap in positions. Example:
        /// plans at 1, 2, 3, 4 with the second removed; its index is 1, and renumbering from index
        /// 1 gives the former third and fourth plans positions 2 and 3. Returns false when no plan
        /// has the GUID.
        /// </summary>
        public bool RemoveDeploymentPlan(Guid planGUID)
        {
            try
            {
                lock (_syncDeploymentPlanCollection)
                {
                    DeploymentPlan plan = _deploymentPlans.Find(p => p.GUID == planGUID);
                    if (plan != null)
                    {
                        // Taken before removal, because after it this index holds the first plan
                        // that moved up.
                        var planIndex = _deploymentPlans.IndexOf(plan);
                        _deploymentPlans.Remove(plan);
                        _storage.RemoveDeploymentPlanFile(planGUID);
                        AdjustPositionIDForPlans(planIndex);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_RemoveDeploymentPlan_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
            return false;
        }

        /// <summary>
        /// Saves a changed plan to storage, then copies it over the matching in-memory plan.
        /// Returns true unless the XML yields no plan or an exception occurs, which includes the
        /// cases where storage reports no update or no plan in memory has the GUID.
        /// </summary>
        public bool UpdateDeploymentPlan(string planXML)
        {
            DeploymentPlan plan = Serializer.FromString<DeploymentPlan>(planXML);
            if (plan == null)
            {
                return false;
            }
            try
            {
                lock (_syncDeploymentPlanCollection)
                {
                    // Storage is written first; memory changes only when storage reports success.
                    if (_storage.UpdateDeploymentPlanFile(plan))
                    {
                        DeploymentPlan result = _deploymentPlans.Find(p => p.GUID == plan.GUID);
                        if (result != null)
                        {
                            result.Name = plan.Name;
                            result.DeploymentName = plan.DeploymentName;
                            result.GUID = plan.GUID;
                            result.PositionID = plan.PositionID;
                            // Deployments are cleared and refilled on the existing plan object, so
                            // the entry in _deploymentPlans stays the same instance.
                            result.Deployments.Clear();
                            foreach (IntegrationDeploymentSettings deployment in plan.Deployments)
                            {
                                var tempDeployment = new IntegrationDeploymentSettings();
                                tempDeployment.Name = deployment.Name;
                                tempDeployment.Description = deployment.Description;
                                tempDeployment.IsTest = deployment.IsTest;
                                tempDeployment.SourcePath = deployment.SourcePath;
                                tempDeployment.TargetServers = new List<string>(deployment.TargetServers);
                                tempDeployment.ServicePort = deployment.ServicePort;
                                tempDeployment.ContentXML = deployment.ContentXML;
                                tempDeployment.DeploymentTimestamp = deployment.DeploymentTimestamp;
                                // The schedule is deep-cloned and the retry settings cloned, so
                                // the kept plan shares neither with the deserialized plan.
                                tempDeployment.DeploymentSchedule = ClassUtility.DeepClone(deployment.DeploymentSchedule);
                                tempDeployment.DeploymentRetrySettings = deployment.DeploymentRetrySettings.Clone();
                                tempDeployment.DeploymentPlanName = deployment.DeploymentPlanName;
                                tempDeployment.Overwrite = deployment.Overwrite;
                                result.Deployments.Add(tempDeployment);
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_UpdateDeploymentPlan_Failed, plan.Name, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Creates a deployment file for each deployment of a plan, in list order.
        /// userChoseToOverwrite sets Overwrite on the plan's own settings, so it stays set on the
        /// in-memory plan. When an immediate deployment without Overwrite finds its file on a
        /// target, false is returned with those servers; deployments earlier in the list have
        /// already been submitted by then. An unknown plan GUID returns false.
        /// </summary>
        public bool SubmitDeploymentPlan(Guid planGUID, bool userChoseToOverwrite, out List<string> targetServersWithAlreadyDeployedIntegrationFile)
        {
            targetServersWithAlreadyDeployedIntegrationFile = new List<string>();
            DeploymentPlan plan = _deploymentPlans.Find(deploymentPlan => deploymentPlan.GUID == planGUID);
            if (plan == null)
            {
                return false;
            }

            try
            {
                foreach (IntegrationDeploymentSettings deployment in plan.Deployments)
                {
                    if (userChoseToOverwrite)
                    {
                        deployment.Overwrite = true; ;
                    }
                    // Only immediate deployments are checked; scheduled ones go straight to
                    // CreateDeploymentFile.
                    if (deployment.Overwrite==false && deployment.DeploymentSchedule.DeploymentScheduleMethod == Seagull.Integrations.DeploymentScheduleMethod.Immediately)
                    {
                        targetServersWithAlreadyDeployedIntegrationFile = CheckIfIntegrationFileExistsOnTargetServers(deployment.TargetServers, deployment.ContentXML, deployment.ServicePort);
                        if (targetServersWithAlreadyDeployedIntegrationFile != null &&
                            targetServersWithAlreadyDeployedIntegrationFile.Count() > 0)
                        {
                            return false;
                        }
                    }

                    // A blank name is filled in on the plan's own settings object, falling back to
                    // the XML's name and then to its SourcePath file name, as in AddDeployment.
                    if(string.IsNullOrWhiteSpace(deployment.Name))
                    {
                        IntegrationFile integrationFile = IntegrationFile.FromXML(deployment.ContentXML);
                        deployment.Name = string.IsNullOrWhiteSpace(integrationFile.Name) ? Path.GetFileNameWithoutExtension(integrationFile.SourcePath) : integrationFile.Name;
                    }
                    // Each deployment becomes its own integration file and is scheduled once the
                    // watcher loads it.
                    CreateDeploymentFile(deployment);
                }
                _log.Info(IntegrationDeploymentResources.Msg_SubmitDeploymentPlan_Success, plan.Name);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_SubmitDeploymentPlan_Failed, plan.Name, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Returns contract copies of every plan in current order, built under the plan lock; each
        /// plan's deployments are copied with new target lists and schedule contracts.
        /// </summary>
        public List<DeploymentPlanContract> GetDeploymentPlanCollection()
        {
            try
            {
                lock (_syncDeploymentPlanCollection)
                {
                    List<DeploymentPlanContract> deploymentPlanCollection = new List<DeploymentPlanContract>();
                    foreach (DeploymentPlan deploymentPlan in _deploymentPlans)
                    {
                        CopyDeploymentPlanAndAddToCollection(deploymentPlan, deploymentPlanCollection);
                    }
                    return deploymentPlanCollection;
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_GetDeploymentCollection_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Applies pairs of plan GUID and new PositionID, then re-sorts. Memory is updated for each
        /// known GUID; the stored plan files are read once, and a file is rewritten only when its
        /// stored PositionID differs. Unknown GUIDs are skipped and positions are applied as given.
        /// Errors are logged and not sent to the client.
        /// </summary>
        public void ChangeDeploymentPlansOrder(List<KeyValuePair<Guid, int>> guids)
        {
            if (guids == null || guids.Count == 0) return;
            try
            {
                lock (_syncDeploymentPlanCollection)
                {
                    // deployment plan files from storage
                    List<DeploymentPlan> deploymentPlans = _storage.GetAllDeploymentPlanFiles();
                    // When storage holds no plan files, only memory is updated.
                    bool fileResult = deploymentPlans != null && deploymentPlans.Count > 0;

                    // needs update ?
                    foreach (KeyValuePair<Guid, int> pair in guids)
                    {
                        // The in-memory plan is updated whether or not a stored file is found for
                        // this GUID.
                        DeploymentPlan temp = _deploymentPlans.Find(plan => plan.GUID == pair.Key);
                        if (temp != null)
                        {
                            temp.PositionID = pair.Value;
                        }
                        if (fileResult)
                        {
                            DeploymentPlan result = deploymentPlans.Find(plan => plan.GUID == pair.Key);
                            if (result != null)
                            {
                                // Unchanged positions cost no file write.
                                if (result.PositionID != pair.Value)
                                {
                                    result.PositionID = pair.Value;
                                    _storage.UpdateDeploymentPlanFile(result);
                                }
                            }
                        }
                    }

                    // resort
                    _deploymentPlans.Sort();
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_ChangeDeploymentPlansOrder_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Empties the history in the database and in memory under _syncDeployments; pending
        /// schedules and their records are untouched. Memory is cleared only after the database
        /// call returns, so a database exception skips the in-memory clear and reaches the client
        /// as a FaultException.
        /// </summary>
        public void ClearDeploymentHistory()
        {
            try
            {
                lock(_syncDeployments)
                {
                    if (_deploymentDb != null && _deploymentDb.Deployments != null)
                    {
                        _deploymentDb.Deployments.RemoveAllDeployments();
                        _integrationDeployments.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_ClearDeploymentHistory_Failed, ex.FlattenMessage());
                throw new FaultException<Exception>(ex, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Writes a new integration file holding one DeploymentScheduleIntegration with the
        /// schedule timing and one DeploymentAction per target server. Action handlers are not
        /// wired and the file GUID is not cached here; the watcher sees the new file, and
        /// LoadDeploymentFile wires the handlers, creates the record and starts the schedule. With
        /// no target servers the schedule has no actions, and LoadDeploymentFile adds no record for
        /// it. Null settings do nothing.
        /// </summary>
        private void CreateDeploymentFile(IntegrationDeploymentSettings integrationDeploymentSettings)
        {
            if (integrationDeploymentSettings == null) return;

            try
            {
                // The file's fresh GUID ties it to the schedule below and, once loaded, to its
                // database row.
                IntegrationFile integrationFile = new IntegrationFile();
                integrationFile.Name = integrationDeploymentSettings.Name;

                DeploymentScheduleIntegration deploymentScheduleIntegration = new DeploymentScheduleIntegration();
                {
                    // initialize the Deployment Schedule integration, based on the settings
                    deploymentScheduleIntegration.Name = integrationDeploymentSettings.Name;
                    deploymentScheduleIntegration.Description = integrationDeploymentSettings.Description;
                    deploymentScheduleIntegration.DeploymentScheduleMethod = integrationDeploymentSettings.DeploymentSchedule.DeploymentScheduleMethod;

                    deploymentScheduleIntegration.DaysOfWeek = integrationDeploymentSettings.DeploymentSchedule.Schedule.DaysOfWeek;
                    deploymentScheduleIntegration.MonthsOfYear = integrationDeploymentSettings.DeploymentSchedule.Schedule.MonthsOfYear;
                    deploymentScheduleIntegration.StartTime = integrationDeploymentSettings.DeploymentSchedule.Schedule.StartTime;
                    deploymentScheduleIntegration.WeeksOfMonth = integrationDeploymentSettings.DeploymentSchedule.Schedule.WeeksOfMonth;
                    deploymentScheduleIntegration.DaysOfMonth = integrationDeploymentSettings.DeploymentSchedule.Schedule.DaysOfMonth;

                    // Links the schedule to its file, so the run-end handler can delete this file
                    // when the schedule finishes.
                    deploymentScheduleIntegration.DeploymentFileGUID = integrationFile.GUID;
                    deploymentScheduleIntegration.OnRunEndedEvent += DeploymentScheduleIntegration_OnRunEndedEvent;

                    deploymentScheduleIntegration.Actions.RunMethod = ActionGroupRunMethod.RunAsync;
                    deploymentScheduleIntegration.Actions.Clear();
                    foreach (string server in integrationDeploymentSettings.TargetServers)
                    {
                        // Each action parses its own IntegrationFile from the XML, so actions for
                        // different servers share no object; the instance name comes from the
                        // ServiceSettings.DefaultInstanceName setting, with Service as the
                        // default.
                        var deploymentSettings = new DeploymentAction()
                        {
                            Name = integrationDeploymentSettings.Name,
                            Description = integrationDeploymentSettings.Description,
                            SourcePath = integrationDeploymentSettings.SourcePath,
                            IsTest = integrationDeploymentSettings.IsTest,
                            IntegrationFile = IntegrationFile.FromXML(integrationDeploymentSettings.ContentXML),
                            Server = server,
                            Port = integrationDeploymentSettings.ServicePort,
                            RetryDeployment = integrationDeploymentSettings.DeploymentRetrySettings.RetryDeployment,
                            RetryWhenServiceStarts = integrationDeploymentSettings.DeploymentRetrySettings.RetryWhenServiceStarts,
                            DeploymentRetries = integrationDeploymentSettings.DeploymentRetrySettings.DeploymentRetries,
                            TimeBetweenRetries = integrationDeploymentSettings.DeploymentRetrySettings.TimeBetweenRetries,
                            ServiceInstanceName= AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service"),
                            DeploymentPlanName = integrationDeploymentSettings.DeploymentPlanName,
                            Overwrite = integrationDeploymentSettings.Overwrite
                        };
                        deploymentScheduleIntegration.Actions.Add(deploymentSettings);
                    }
                }
                integrationFile.Actions.Add(deploymentScheduleIntegration);
                _storage.AddIntegrationFile(integrationFile);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so callers such as AddDeployment and
                // SubmitDeploymentPlan report the failure.
                _log.Error(IntegrationDeploymentResources.Msg_CreatingDeploymentFile_Failed, ex.FlattenMessage());
                throw;
            }
        }

        /// <summary>
        /// Fills the in-memory history from every database row at startup. Each row carries one
        /// message, which becomes the entry's only message. A failure is logged, and entries added
        /// before it stay loaded.
        /// </summary>
        private void LoadDeloyments()
        {
            try
            {
                var deployments = _deploymentDb.Deployments.GetAllDeployments();
                foreach (var deployment in deployments)
                {
                    var integrationDeployment = new IntegrationDeployment()
                    {
                        GUID = deployment.GUID,
                        Name = deployment.Name,
                        Description = deployment.Description,
                        SourcePath = deployment.SourcePath,
                        IsTest = deployment.IsTest,
                        TargetServer = deployment.TargetServer,
                        Port = deployment.Port,
                        ServiceInstanceName = deployment.ServiceInstanceName,
                        Status = (Seagull.Integrations.IntegrationDeploymentStatus)deployment.Status,
                        DeploymentTimestamp = deployment.DeploymentTimestamp,
                        DeploymentRetrySettings = new DeploymentRetrySettings(deployment.RetryDeployment, deployment.RetryWhenServiceStarts, deployment.DeploymentRetries, deployment.TimeBetweenRetries),
                        Overwrite = deployment.Overwrite
                    };
                    integrationDeployment.Messages.Add(deployment.Message);
                    _integrationDeployments.Add(integrationDeployment);
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_LoadDeployments_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Reloads every integration file in storage at startup. This class deletes a file when its
        /// schedule run ends, so the files found here include those still pending; each is
        /// rescheduled through LoadDeploymentFile, which also caches its GUID before the watcher
        /// starts.
        /// </summary>
        private void LoadScheduledDeloyments()
        {
            try
            {
                // first load all deloyments file in our service
                List<IntegrationFile> integrationFiles = _storage.GetAllIntegrationFiles();

                foreach (var integrationFile in integrationFiles)
                {
                    LoadDeploymentFile(integrationFile);
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_LoadScheduledDeployments_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Cleans up after a schedule run ends: deletes its integration file, drops the file GUID
        /// from the cache, and removes the database row, the record and the live schedule, all
        /// found by ScheduledDeploymentGUID. The per-server history entries are written by the
        /// DeploymentAction handlers, not here.
        /// </summary>
        private void DeploymentScheduleIntegration_OnRunEndedEvent(IntegrationAction action)
        {
            try
            {
                DeploymentScheduleIntegration deploymentScheduleIntegration = action as DeploymentScheduleIntegration;
                if (deploymentScheduleIntegration != null)
                {
                    // remove from our local cache & database
                    _storage.RemoveIntegrationFile(deploymentScheduleIntegration.DeploymentFileGUID);
                    _deploymentFileGUIDs.Remove(deploymentScheduleIntegration.DeploymentFileGUID);
                    _deploymentDb.ScheduledDeployments.RemoveDeployment(deploymentScheduleIntegration.ScheduledDeploymentGUID);

                    ScheduledIntegrationDeployment scheduledIntegrationDeployment = null;
                    if (_scheduledIntegrationDeployments.TryGetValue(deploymentScheduleIntegration.ScheduledDeploymentGUID, out scheduledIntegrationDeployment))
                    {
                        _scheduledIntegrationDeployments.Remove(scheduledIntegrationDeployment.GUID);
                    }

                    DeploymentScheduleIntegration integration = null;
                    // Looked up by the record's GUID, since LoadDeploymentFile registers the
                    // schedule under that same key.
                    if (_deploymentScheduleIntegrations.TryGetValue(deploymentScheduleIntegration.ScheduledDeploymentGUID, out integration))
                    {
                        _deploymentScheduleIntegrations.Remove(integration.ScheduledDeploymentGUID);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_UpdatingDatabaseAndCollections_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Appends a progress message to the pending record found by the action's
        /// ScheduledDeploymentGUID, so GetScheduledDeploymentCollection shows it; this handler does
        /// not write the message to the database, and it is gone once the record is removed.
        /// </summary>
        private void DeploymentAction_OnDeploymentStatusChangedEvent(IntegrationAction action, string message)
        {
            var deploymentAction = action as DeploymentAction;
            if (deploymentAction != null)
            {
                ScheduledIntegrationDeployment scheduledIntegrationDeployment = null;
                if (_scheduledIntegrationDeployments.TryGetValue(deploymentAction.ScheduledDeploymentGUID, out scheduledIntegrationDeployment))
                {
                    scheduledIntegrationDeployment.Messages.Add(message);
                }
            }
        }

        /// <summary>
        /// Writes one Failed history entry, in the database and in memory, for each failure event
        /// an action raises; if an action raises it once per retry, each attempt leaves its own
        /// entry. Errors while recording are logged and not passed back to the action.
        /// </summary>
        private void DeploymentAction_OnDeploymentFailedEvent(IntegrationAction action, Exception ex, int RetryAttemptNumber)
        {
            try
            {
                var deploymentAction = action as DeploymentAction;
                if (deploymentAction != null)
                {
                    DateTime deploymentTimeStamp = action.Variables.DeploymentTimeStamp;
                    var integrationDeployment = new IntegrationDeployment()
                    {
                        GUID = Guid.NewGuid(),
                        Name = action.Name,
                        Description = action.Description,
                        SourcePath = deploymentAction.SourcePath,
                        IsTest = deploymentAction.IsTest,
                        TargetServer = deploymentAction.Server,
                        Port = deploymentAction.Port,
                        ServiceInstanceName = deploymentAction.ServiceInstanceName,
                        Status = Seagull.Integrations.IntegrationDeploymentStatus.Failed,
                        DeploymentTimestamp = deploymentTimeStamp,
                        DeploymentRetrySettings = new DeploymentRetrySettings(deploymentAction.RetryDeployment,
                                                    deploymentAction.RetryWhenServiceStarts,
                                                    deploymentAction.DeploymentRetries,
                                                    deploymentAction.TimeBetweenRetries),
                        DeploymentPlanName = deploymentAction.DeploymentPlanName,
                        Overwrite = deploymentAction.Overwrite
                    };
                    // The message is chosen by cause: a FaultException gives the deploy-failed
                    // text, a positive RetryAttemptNumber the retry text with that attempt number,
                    // and anything else the plain failure text.
                    if (ex is FaultException)
                    {
                        integrationDeployment.Messages.Add(string.Format(IntegrationDeploymentResources.Msg_IntegrationFile_DeployFailed, Path.GetFileName(integrationDeployment.SourcePath),
                            ex.FlattenMessage()));
                    }
                    else if (RetryAttemptNumber > 0)
                    {
                        integrationDeployment.Messages.Add(string.Format(IntegrationDeploymentResources.Msg_Deployment_Retry_Failed,
                            RetryAttemptNumber,
                            Path.GetFileName(integrationDeployment.SourcePath), integrationDeployment.TargetServer,
                            ex.FlattenMessage()));
                    }
                    else
                    {
                        integrationDeployment.Messages.Add(string.Format(IntegrationDeploymentResources.Msg_Deployment_Failed,
                            Path.GetFileName(integrationDeployment.SourcePath), integrationDeployment.TargetServer,
                            ex.FlattenMessage()));
                    }
                    // The database write and the list append happen under one lock, so
                    // GetDeploymentCollection and ClearDeploymentHistory never run between them.
                    lock (_syncDeployments)
                    {
                        _deploymentDb.Deployments.AddDeployment(integrationDeployment.GUID, integrationDeployment.Name,
                                                integrationDeployment.Description, integrationDeployment.SourcePath, integrationDeployment.TargetServer, integrationDeployment.ServiceInstanceName,
                                                integrationDeployment.Port, integrationDeployment.IsTest,
                                                (IntegrationDeploymentStatus)integrationDeployment.Status, integrationDeployment.DeploymentTimestamp,
                                                integrationDeployment.Messages,
                                                integrationDeployment.DeploymentRetrySettings.RetryDeployment,
                                                integrationDeployment.DeploymentRetrySettings.RetryWhenServiceStarts,
                                                integrationDeployment.DeploymentRetrySettings.DeploymentRetries,
                                                integrationDeployment.DeploymentRetrySettings.TimeBetweenRetries,
                                                integrationDeployment.DeploymentPlanName,
                                                integrationDeployment.Overwrite);
                        _integrationDeployments.Add(integrationDeployment);
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error(IntegrationDeploymentResources.Msg_UpdatingDatabaseAndCollections_Failed, exception.FlattenMessage());
            }
        }

        /// <summary>
        /// Records a Deployed history entry when an action's run ends with a deployed file in its
        /// Variables; when that value is null nothing is written here, and the failed-event handler
        /// is the one in this class that writes failure entries.
        /// </summary>
        private void DeploymentAction_OnRunEndedEvent(IntegrationAction action)
        {
            try
            {
                var deploymentAction = action as DeploymentAction;
                if (deploymentAction != null)
                {
                    Seagull.Services.Integration.Management.IntegrationFile integrationFile = action.Variables.DeployedIntegrationFile;
                    DateTime deploymentTimeStamp = action.Variables.DeploymentTimeStamp;

                    if (integrationFile != null)
                    {
                        // write the successful deployment in our database
                        var integrationDeployment = new IntegrationDeployment()
                        {
                            GUID = Guid.NewGuid(),
                            Name = action.Name,
                            Description = action.Description,
                            SourcePath = deploymentAction.SourcePath,
                            IsTest = deploymentAction.IsTest,
                            TargetServer = deploymentAction.Server,
                            Port = deploymentAction.Port,
                            ServiceInstanceName = deploymentAction.ServiceInstanceName,
                            Status = (Seagull.Integrations.IntegrationDeploymentStatus)IntegrationDeploymentStatus.Deployed,
                            DeploymentTimestamp = deploymentTimeStamp,
                            DeploymentRetrySettings = new DeploymentRetrySettings(deploymentAction.RetryDeployment,
                                                        deploymentAction.RetryWhenServiceStarts,
                                                        deploymentAction.DeploymentRetries,
                                                        deploymentAction.TimeBetweenRetries),
                            DeploymentPlanName = deploymentAction.DeploymentPlanName,
                            Overwrite = deploymentAction.Overwrite
                        };
                        integrationDeployment.Messages.Add(string.Format(IntegrationDeploymentResources.Msg_IntegrationFile_DeployedSuccessfully, Path.GetFileName(integrationDeployment.SourcePath), deploymentAction.Server));
                        lock (_syncDeployments)
                        {
                            _deploymentDb.Deployments.AddDeployment(integrationDeployment.GUID, integrationDeployment.Name,
                                                integrationDeployment.Description, integrationDeployment.SourcePath, integrationDeployment.TargetServer, integrationDeployment.ServiceInstanceName,
                                                integrationDeployment.Port, integrationDeployment.IsTest,
                                                (IntegrationDeploymentStatus)integrationDeployment.Status, integrationDeployment.DeploymentTimestamp,
                                                integrationDeployment.Messages,
                                                integrationDeployment.DeploymentRetrySettings.RetryDeployment,
                                                integrationDeployment.DeploymentRetrySettings.RetryWhenServiceStarts,
                                                integrationDeployment.DeploymentRetrySettings.DeploymentRetries,
                                                integrationDeployment.DeploymentRetrySettings.TimeBetweenRetries,
                                                integrationDeployment.DeploymentPlanName,
                                                integrationDeployment.Overwrite);
                            _integrationDeployments.Add(integrationDeployment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_UpdatingDatabaseAndCollections_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Converts task-list bytes into integration file XML with
        /// TaskListToIntegrationFileConverter, passing the source path as the name. Returns the XML
        /// on success and null otherwise. messages holds the converter's messages whenever Convert
        /// returned, and stays an empty list when the converter throws before that.
        /// </summary>
        private string ConvertCommanderTlToIntegrationFileXml(byte[] commanderTl, string name, out List<string> messages)
        {
            messages = new List<string>();
            try
            {
                TaskListToIntegrationFileConverter converter = new TaskListToIntegrationFileConverter();
                bool result = converter.Convert(commanderTl, name);
                messages = converter.Messages;
                if (result)
                {
                    return converter.IntegrationFile.ToXML();
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_ConvertCommanderTlToIntegrationFile_Failed, ex.FlattenMessage());
            }
            return null;
        }

        private void CopyDeploymentAndAddToCollection(IntegrationDeployment deployment, List<IntegrationDeploymentContract> deploymentCollection)
        {
            IntegrationDeploymentContract contract = new IntegrationDeploymentContract();
            CopyDeployment(deployment, contract);
            deploymentCollection.Add(contract);
        }

        /// <summary>
        /// Copies one history entry into its contract. Messages gets a new list, and schedule and
        /// retry settings are written into the contract's own objects, so the reply shares no
        /// mutable state with the entry.
        /// </summary>
        private void CopyDeployment(IntegrationDeployment from, IntegrationDeploymentContract to)
        {
            to.Name = from.Name;
            to.Description = from.Description;
            to.GUID = from.GUID;
            to.IsTest = from.IsTest;
            to.ContentXML = from.ContentXML;
            to.SourcePath = from.SourcePath;
            to.TargetServer = from.TargetServer;
            to.Port = from.Port;
            to.ServiceInstanceName = from.ServiceInstanceName;
            to.Status = (IntegrationDeploymentStatus)from.Status;
            to.DeploymentTimestamp = from.DeploymentTimestamp;
            to.Messages = new List<string>(from.Messages);
            to.DeploymentPlanName = from.DeploymentPlanName;
            to.Checksum = from.Checksum;
            CopyDeploymentScheduleToToDeploymentScheduleContract(from.DeploymentSchedule, to.DeploymentScheduleContract);
            CopyDeploymentRetrySettingsToToDeploymentRetrySettingsContract(from.DeploymentRetrySettings, to.DeploymentRetrySettingsContract);
            to.Overwrite = from.Overwrite;
        }

        private void CopyScheduledDeploymentAndAddToCollection(ScheduledIntegrationDeployment deployment, List<ScheduleIntegrationDeploymentContract> deploymentCollection)
        {
            ScheduleIntegrationDeploymentContract contract = new ScheduleIntegrationDeploymentContract();
            CopyScheduledDeployment(deployment, contract);
            deploymentCollection.Add(contract);
        }

        /// <summary>
        /// Same copy as CopyDeployment for a pending record, with the whole target server list
        /// copied instead of a single server.
        /// </summary>
        private void CopyScheduledDeployment(ScheduledIntegrationDeployment from, ScheduleIntegrationDeploymentContract to)
        {
            to.Name = from.Name;
            to.Description = from.Description;
            to.GUID = from.GUID;
            to.IsTest = from.IsTest;
            to.ContentXML = from.ContentXML;
            to.SourcePath = from.SourcePath;
            to.TargetServers =  new List<string>(from.TargetServers);
            to.Port = from.Port;
            to.ServiceInstanceName = from.ServiceInstanceName;
            to.Status = (IntegrationDeploymentStatus)from.Status;
            to.DeploymentTimestamp = from.DeploymentTimestamp;
            to.Messages = new List<string>(from.Messages);
            to.DeploymentPlanName = from.DeploymentPlanName;
            to.Checksum = from.Checksum;
            CopyDeploymentScheduleToToDeploymentScheduleContract(from.DeploymentSchedule, to.DeploymentScheduleContract);
            CopyDeploymentRetrySettingsToToDeploymentRetrySettingsContract(from.DeploymentRetrySettings, to.DeploymentRetrySettingsContract);
            to.Overwrite = from.Overwrite;
        }

        /// <summary>
        /// Writes a contract schedule into an existing DeploymentSchedule, casting each enum by
        /// value. DaysOfMonth is copied element by element into the destination from index 0, so
        /// the destination must already be at least as long as the source or CopyTo throws.
        /// </summary>
        private void CopyDeploymentScheduleContractToDeploymentSchedule(DeploymentScheduleContract from, DeploymentSchedule to)
        {
            to.DeploymentScheduleMethod = (Seagull.Integrations.DeploymentScheduleMethod)from.DeploymentScheduleMethod;
            to.Schedule.StartTime = from.Schedule.StartTime;
            to.Schedule.DaysOfWeek = (Seagull.Integrations.Integrations.DaysOfTheWeek)from.Schedule.DaysOfWeek;
            to.Schedule.MonthsOfYear = (Seagull.Integrations.Integrations.Months)from.Schedule.MonthsOfYear;
            from.Schedule.DaysOfMonth.CopyTo(to.Schedule.DaysOfMonth, 0);
            to.Schedule.WeeksInterval = from.Schedule.WeeksInterval;
            to.Schedule.WeeksOfMonth = (Seagull.Integrations.Integrations.WeeksOfTheMonth)from.Schedule.WeeksOfMonth;
            to.Schedule.RunOnLastDayOfMonth = from.Schedule.RunOnLastDayOfMonth;
        }

        /// <summary>
        /// Mirror of CopyDeploymentScheduleContractToDeploymentSchedule for replies; the same
        /// length rule holds for DaysOfMonth.
        /// </summary>
        private void CopyDeploymentScheduleToToDeploymentScheduleContract(DeploymentSchedule from, DeploymentScheduleContract to)
        {
            to.DeploymentScheduleMethod = (DeploymentScheduleMethod)from.DeploymentScheduleMethod;
            to.Schedule.StartTime = from.Schedule.StartTime;
            to.Schedule.DaysOfWeek = (Contracts.DaysOfTheWeek)from.Schedule.DaysOfWeek;
            to.Schedule.MonthsOfYear = (Contracts.Months)from.Schedule.MonthsOfYear;
            from.Schedule.DaysOfMonth.CopyTo(to.Schedule.DaysOfMonth,0);
            to.Schedule.WeeksInterval = from.Schedule.WeeksInterval;
            to.Schedule.WeeksOfMonth = (Contracts.WeeksOfTheMonth)from.Schedule.WeeksOfMonth;
            to.Schedule.RunOnLastDayOfMonth = from.Schedule.RunOnLastDayOfMonth;
        }

        /// <summary>
        /// Copies the four retry values into the contract's existing retry object.
        /// </summary>
        private void CopyDeploymentRetrySettingsToToDeploymentRetrySettingsContract(DeploymentRetrySettings from, DeploymentRetrySettingsContract to)
        {
            to.RetryDeployment = from.RetryDeployment;
            to.RetryWhenServiceStarts = from.RetryWhenServiceStarts;
            to.DeploymentRetries = from.DeploymentRetries;
            to.TimeBetweenRetries = from.TimeBetweenRetries;
        }

        private void CopyDeploymentPlanAndAddToCollection(DeploymentPlan deploymentPlan, List<DeploymentPlanContract> deploymentPlanCollection)
        {
            var contract = new DeploymentPlanContract();
            CopyDeploymentPlan(deploymentPlan, contract);
            deploymentPlanCollection.Add(contract);
        }

        /// <summary>
        /// Appends one contract per deployment to the existing DeploymentsContract list;
        /// CopyDeploymentPlanAndAddToCollection passes a newly created contract each time.
        /// </summary>
        private void CopyDeploymentPlan(DeploymentPlan from, DeploymentPlanContract to)
        {
            to.Name = from.Name;
            to.DeploymentName = from.DeploymentName;
            to.GUID = from.GUID;
            to.PositionID = from.PositionID;
            to.Checksum = from.Checksum;
            foreach (IntegrationDeploymentSettings deployment in from.Deployments)
            {
                var item = new IntegrationDeploymentSettingsContract();
                item.Name = deployment.Name;
                item.Description = deployment.Description;
                item.IsTest = deployment.IsTest;
                item.ContentXML = deployment.ContentXML;
                item.SourcePath = deployment.SourcePath;
                item.TargetServers = new List<string>(deployment.TargetServers);
                item.ServicePort = deployment.ServicePort;
                item.DeploymentTimestamp = deployment.DeploymentTimestamp;
                item.DeploymentPlanName = deployment.DeploymentPlanName;
                CopyDeploymentScheduleToToDeploymentScheduleContract(deployment.DeploymentSchedule, item.DeploymentScheduleContract);
                CopyDeploymentRetrySettingsToToDeploymentRetrySettingsContract(deployment.DeploymentRetrySettings, item.DeploymentRetrySettingsContract);
                item.Overwrite = deployment.Overwrite;
                to.DeploymentsContract.Add(item);
            }
        }

        /// <summary>
        /// Registers OnChanged for integration file events through the storage; the constructor
        /// calls it after startup loading has finished.
        /// </summary>
        public void StartDeploymentFilesWatcher()
        {
            var handler = new FileSystemEventHandler(OnChanged);
            _storage.WatchIntegrationFiles(handler);
        }

        /// <summary>
        /// Turns an integration file written by another call into a live schedule. Only Changed
        /// events are handled, so deletions and renames do nothing. The whole handler runs under
        /// _syncObject, and a successful LoadDeploymentFile caches the GUID before returning, so a
        /// second Changed event for the same file waits, finds the GUID and skips it. A file that
        /// fails to load is logged and left uncached, so a later Changed event tries it again.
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
                    try
                    {
                        IntegrationFile integrationFile = IntegrationFile.LoadDocument(e.FullPath);
                        if (integrationFile != null)
                        {
                            // Skips files already loaded and files written by
                            // UpdateScheduledDeployment, whose GUID is cached before they are
                            // saved.
                            if (!_deploymentFileGUIDs.Contains(integrationFile.GUID))
                            {
                                LoadDeploymentFile(integrationFile);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        _log.Error(IntegrationDeploymentResources.Msg_LoadDeploymentFile_Failed, ex.FlattenMessage());
                    }
                }
            }
        }

        /// <summary>
        /// Turns a stored integration file into live schedules in two passes. The first wires
        /// handlers on each DeploymentScheduleIntegration and its DeploymentActions, builds a
        /// record from the first action plus the distinct servers of all actions, stores it, and
        /// registers the schedule under the record's GUID. The second copies that GUID into every
        /// action and starts every top-level integration. The file GUID is cached only after both
        /// passes; any exception other than InvalidIntegrationActionException stops the load, is
        /// logged, and leaves the GUID uncached.
        /// </summary>
        private void LoadDeploymentFile(IntegrationFile deploymentFile)
        {
            try
            {
                if (deploymentFile != null)
                {
                    foreach (Seagull.Integrations.Integration integration in deploymentFile.Actions)
                    {
                        if (integration is DeploymentScheduleIntegration)
                        {
                            DeploymentScheduleIntegration deploymentScheduleIntegration = integration as DeploymentScheduleIntegration;
                            // Set from the file being loaded, so the run-end handler deletes this
                            // same file.
                            deploymentScheduleIntegration.DeploymentFileGUID = deploymentFile.GUID;
                            deploymentScheduleIntegration.OnRunEndedEvent += DeploymentScheduleIntegration_OnRunEndedEvent;

                            bool hasDeploymentActionData = false;
                            // A fresh GUID on every load: after a restart the same file gets a new
                            // record GUID, and AddScheduledDeploymentRecord removes the earlier
                            // rows found by file GUID.
                            ScheduledIntegrationDeployment scheduledIntegrationDeployment = new ScheduledIntegrationDeployment()
                            {
                                GUID = Guid.NewGuid(),
                                Name = deploymentScheduleIntegration.Name,
                                Description = deploymentScheduleIntegration.Description,
                                DeploymentTimestamp = deploymentScheduleIntegration.GetScheduledTime()
                            };
                            foreach (Seagull.Integrations.IntegrationAction action in integration.Actions)
                            {
                                if (action is DeploymentAction)
                                {
                                    DeploymentAction deploymentAction = action as DeploymentAction;
                                    deploymentAction.OnRunEndedEvent += DeploymentAction_OnRunEndedEvent;
                                    deploymentAction.OnDeploymentFailedEvent += DeploymentAction_OnDeploymentFailedEvent;
                                    deploymentAction.OnDeploymentStatusChangedEvent += DeploymentAction_OnDeploymentStatusChangedEvent;
                                    // Only the first DeploymentAction supplies the shared fields;
                                    // later ones add just their server. The instance name is read
                                    // from configuration, not from the action.
                                    if (hasDeploymentActionData == false)
                                    {
                                        scheduledIntegrationDeployment.SourcePath = deploymentAction.SourcePath;
                                        scheduledIntegrationDeployment.IsTest = deploymentAction.IsTest;
                                        scheduledIntegrationDeployment.ContentXML = deploymentAction.IntegrationFile.ToXML();
                                        scheduledIntegrationDeployment.ServiceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
                                        scheduledIntegrationDeployment.Port = deploymentAction.Port;

                                        scheduledIntegrationDeployment.DeploymentRetrySettings =
                                            new DeploymentRetrySettings(deploymentAction.RetryDeployment,
                                            deploymentAction.RetryWhenServiceStarts,
                                            deploymentAction.DeploymentRetries,
                                            deploymentAction.TimeBetweenRetries);
                                        scheduledIntegrationDeployment.DeploymentPlanName = deploymentAction.DeploymentPlanName;
                                        scheduledIntegrationDeployment.Overwrite = deploymentAction.Overwrite;
                                        hasDeploymentActionData = true;
                                    }
                                    // Servers already listed are skipped through the Contains
                                    // extension called with true, so each server is listed once.
                                    if(scheduledIntegrationDeployment.TargetServers.Contains(deploymentAction.Server,true) == false)
                                    {
                                        scheduledIntegrationDeployment.TargetServers.Add(deploymentAction.Server);
                                    }
                                }
                            }
                            // A schedule with no DeploymentAction gets no record but is still
                            // registered and started below. When AddScheduledDeploymentRecord
                            // fails it returns Guid.Empty, and that value is what the schedule and
                            // its actions receive.
                            if (hasDeploymentActionData)
                            {
                                deploymentScheduleIntegration.ScheduledDeploymentGUID = AddScheduledDeploymentRecord(integration, scheduledIntegrationDeployment);
                            }
                            // Keyed by the record's GUID, the same value given to
                            // ScheduledDeploymentGUID when the record was added, so client calls
                            // and the run-end handler find this schedule by it.
                            _deploymentScheduleIntegrations.Add(scheduledIntegrationDeployment.GUID, deploymentScheduleIntegration);
                        }
                    }

                    // The second pass starts only after every schedule in the file has its record,
                    // so each action carries its record's GUID before any run starts and the
                    // action handlers can match its events to a record.
                    foreach (Seagull.Integrations.Integration integration in deploymentFile.Actions)
                    {
                        try
                        {
                            if (integration is DeploymentScheduleIntegration)
                            {
                                DeploymentScheduleIntegration deploymentScheduleIntegration = integration as DeploymentScheduleIntegration;

                                // we need to set the deployment schedule GUID in the child, so we know to which schedule is running, and we can create the log properly
                                foreach (Seagull.Integrations.IntegrationAction action in integration.Actions)
                                {
                                    if (action is DeploymentAction)
                                    {
                                        DeploymentAction deploymentAction = action as DeploymentAction;
                                        deploymentAction.ScheduledDeploymentGUID = deploymentScheduleIntegration.ScheduledDeploymentGUID;
                                    }
                                }
                            }
                            integration.Run(true); // set it once to get the schedule date & time
                        }
                        catch (InvalidIntegrationActionException ex)
                        {
                            //  handle this exception when the integration fails to start (i.e. server is missing)
                            if (integration is DeploymentScheduleIntegration)
                            {
                                DeploymentScheduleIntegration deploymentScheduleIntegration = integration as DeploymentScheduleIntegration;
                                ScheduledIntegrationDeployment scheduledIntegrationDeployment = null;
                                // A start failure marks the record Failed with the exception text,
                                // in memory and in the database, and the record stays listed; the
                                // loop goes on with the file's other integrations.
                                if (_scheduledIntegrationDeployments.TryGetValue(deploymentScheduleIntegration.ScheduledDeploymentGUID, out scheduledIntegrationDeployment))
                                {
                                    scheduledIntegrationDeployment.Status = Seagull.Integrations.IntegrationDeploymentStatus.Failed;
                                    scheduledIntegrationDeployment.Messages.Add(string.Format(IntegrationDeploymentResources.Msg_DeploymentScheduleIntegration_StartFailed, ex.FlattenMessage()));
                                    _deploymentDb.ScheduledDeployments.UpdateDeploymentStatus(scheduledIntegrationDeployment.GUID, IntegrationDeploymentStatus.Failed, scheduledIntegrationDeployment.Messages);
                                }
                            }
                        }
                    }
                    // Cached last, so only a file that finished loading is skipped by later change
                    // events.
                    _deploymentFileGUIDs.Add(deploymentFile.GUID);
                }
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_LoadDeploymentFile_Failed, ex.FlattenMessage());
            }
        }

        /// <summary>
        /// Stores a new scheduled record in memory and in the database and returns its GUID, or
        /// Guid.Empty when the integration is not a DeploymentScheduleIntegration or an exception
        /// occurs. First it deletes every database row tied to the same integration file GUID and
        /// drops and cancels any in-memory record and schedule under those row GUIDs, so a reloaded
        /// file does not leave its earlier rows behind.
        /// </summary>
        private Guid AddScheduledDeploymentRecord(Seagull.Integrations.IntegrationAction integration, ScheduledIntegrationDeployment integrationDeployment)
        {
            try
            {
                DeploymentScheduleIntegration deploymentScheduleIntegration = integration as DeploymentScheduleIntegration;
                if (deploymentScheduleIntegration == null)
                {
                    return Guid.Empty;
                }

                // be sure to remove any previous incarnations of this deployment
                var guids = (_deploymentDb.ScheduledDeployments.RemoveDeploymentUsingIntegrationFileGUID(deploymentScheduleIntegration.DeploymentFileGUID));
                if(guids!=null && guids.Count>0)
                {
                    foreach(var guid in guids)
                    {
                        ScheduledIntegrationDeployment scheduledIntegrationDeployment = null;
                        if (_scheduledIntegrationDeployments.TryGetValue(guid, out scheduledIntegrationDeployment))
                        {
                            _scheduledIntegrationDeployments.Remove(guid);
                        }

                        DeploymentScheduleIntegration integrationDeploymentSchedule = null;
                        if (_deploymentScheduleIntegrations.TryGetValue(guid, out integrationDeploymentSchedule))
                        {
                            // The earlier schedule for this file is cancelled and unregistered
                            // before the new one is registered under its new GUID.
                            integrationDeploymentSchedule.Cancel();
                            _deploymentScheduleIntegrations.Remove(guid);
                        }
                    }
                }

                // Copies the timing from the live schedule into the record, so clients see the
                // schedule as it is stored in the file.
                if (integration is DeploymentScheduleIntegration && integrationDeployment.DeploymentSchedule != null)
                {
                    DeploymentScheduleIntegration deploymentScheduleIntegration1 = integration as DeploymentScheduleIntegration;
                    integrationDeployment.DeploymentSchedule.DeploymentScheduleMethod = deploymentScheduleIntegration1.DeploymentScheduleMethod;
                    integrationDeployment.DeploymentSchedule.Schedule.DaysOfWeek = deploymentScheduleIntegration1.DaysOfWeek;
                    integrationDeployment.DeploymentSchedule.Schedule.MonthsOfYear = deploymentScheduleIntegration1.MonthsOfYear;
                    integrationDeployment.DeploymentSchedule.Schedule.StartTime = deploymentScheduleIntegration1.StartTime;
                    integrationDeployment.DeploymentSchedule.Schedule.WeeksOfMonth = deploymentScheduleIntegration1.WeeksOfMonth;
                    integrationDeployment.DeploymentSchedule.Schedule.DaysOfMonth = deploymentScheduleIntegration1.DaysOfMonth;
                }
                _scheduledIntegrationDeployments.Add(integrationDeployment.GUID, integrationDeployment);
                _deploymentDb.ScheduledDeployments.AddDeployment(integrationDeployment.GUID,
                                    deploymentScheduleIntegration.DeploymentFileGUID,
                                    integrationDeployment.Name,
                                    integrationDeployment.Description,
                                    integrationDeployment.SourcePath,
                                    integrationDeployment.TargetServers,
                                    integrationDeployment.ServiceInstanceName,
                                    integrationDeployment.Port,
                                    integrationDeployment.IsTest,
                                    IntegrationDeploymentStatus.Scheduled,
                                    integrationDeployment.DeploymentTimestamp,
                                    integrationDeployment.Messages,
                                    integrationDeployment.DeploymentRetrySettings.RetryDeployment,
                                    integrationDeployment.DeploymentRetrySettings.RetryWhenServiceStarts,
                                    integrationDeployment.DeploymentRetrySettings.DeploymentRetries,
                                    integrationDeployment.DeploymentRetrySettings.TimeBetweenRetries,
                                    integrationDeployment.DeploymentPlanName,
                                    integrationDeployment.Overwrite);

                return integrationDeployment.GUID;
            }
            catch (Exception ex)
            {
                _log.Error(IntegrationDeploymentResources.Msg_AddingScheduledDeploymentRecord_Failed, ex.FlattenMessage());
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Renumbers plans from startIndex to the end so each PositionID equals its index plus one,
        /// in memory and in the matching stored plan files. Example: startIndex 2 with five plans
        /// sets indices 2, 3 and 4 to 3, 4 and 5. When storage returns no plan files, memory is
        /// left unchanged too. Every caller holds _syncDeploymentPlanCollection.
        /// </summary>
        private void AdjustPositionIDForPlans(int startIndex)
        {
            List<DeploymentPlan> deploymentPlans = _storage.GetAllDeploymentPlanFiles();
            if (deploymentPlans == null || deploymentPlans.Count == 0) return;

            for (int count = startIndex; count < _deploymentPlans.Count; count++)
            {
                _deploymentPlans[count].PositionID = count + 1;
                // Stored plans are matched by GUID; a plan with no stored file is renumbered in
                // memory only.
                DeploymentPlan result = deploymentPlans.Find(p => p.GUID == _deploymentPlans[count].GUID);
                if (result != null)
                {
                    result.PositionID = count + 1;
                    _storage.UpdateDeploymentPlanFile(result);
                }
            }
        }

        /// <summary>
        /// Returns the target servers that already hold an integration file with the GUID found in
        /// contentXML, asking each server's integration service on the given port with the
        /// configured instance name. Any error for a server, such as a failed connection or
        /// unreadable XML, is swallowed and that server is left out. A null server list gives an
        /// empty list, and the result is never null.
        /// </summary>
        private List<string> CheckIfIntegrationFileExistsOnTargetServers(List<string> targetServers, string contentXML, int port)
        {
            List<string> result = new List<string>();

            if (targetServers != null)
            {
                foreach (string server in targetServers)
                {
                    try
                    {
                        string serviceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
                        // A new IntegrationService client is made for each server, with the same
                        // port and instance name for all of them.
                        IntegrationService service = new IntegrationService(server, port, serviceInstanceName);

                        // The XML is parsed again for each server; only its GUID is used in the
                        // lookup.
                        IntegrationFile integrationFile = IntegrationFile.FromXML(contentXML);
                        if (service.FindIntegrationFile(integrationFile.GUID,false) != null)
                        {
                            result.Add(server);
                        }
                    }
                    catch
                    {
                        // suppress any exceptions
                    }
                }
            }
            return result;
        }
    }
}
