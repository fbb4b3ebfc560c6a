/*
 * Polls an integration service on a background loop and copies run state and performance counters
 * onto the client's integration model objects. Monitor starts a long-running task that waits
 * frameMilliseconds per frame, blocks until Enabled is on, and then builds fresh service and
 * performance proxies from the connection info. When MonitorSingleIntegrationEnabled is on, a
 * frame refreshes the active file's integrations and the active integration's nested actions;
 * otherwise it refreshes every local file whose GUID the service reports. The Get… methods fetch
 * status points and hand them to the Update… methods, which match by GUID and overwrite client
 * properties. Shared manual reset events gate each frame, and Cancel ends the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Seagull.Framework.Logging;
using Seagull.Services.Integration.Management;
using Seagull.Services.Performance;

namespace Seagull.IntegrationUI.Management.Models
{
    public class IntegrationMonitor
    {
        #region Class Arguments

        /// <summary>
        /// Shared by all instances; the Get… and Update… methods log only the exception message
        /// here and do not rethrow.
        /// </summary>
        private static Seagull.Framework.Logging.Log _log = new Seagull.Framework.Logging.Log();
        /// <summary>
        /// Set by Reset, by Enabled whenever it is assigned true, and by
        /// MonitorSingleIntegrationEnabled when it is switched on.
        /// </summary>
        private ManualResetEvent _resetPreviousIntegrationActionCollectionStatesEvent = new ManualResetEvent(false);
        /// <summary>
        /// Gate for the polling loop: while it is unset, each frame blocks after its timed wait
        /// until Enabled sets it or the token is cancelled.
        /// </summary>
        private ManualResetEvent _monitorAllEvent = new ManualResetEvent(false);
        /// <summary>
        /// Read without blocking (WaitOne(0)) once per frame to choose between the active-file path
        /// and the full pass.
        /// </summary>
        private ManualResetEvent _monitorSingleIntegrationEvent = new ManualResetEvent(false);
        /// <summary>
        /// Reset while a frame builds proxies and calls the service, and set again in the finally
        /// and on every exit path, so it is signaled whenever no frame is doing service work.
        /// </summary>
        private ManualResetEvent _inBetweenFramesEvent = new ManualResetEvent(false);
        /// <summary>
        /// One source per instance. Once it is cancelled it stays cancelled, so a loop started by a
        /// later Monitor call on the same instance exits at its first wait.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        bool _enabled = false;
        /// <summary>
        /// Backs MonitorSingleIntegrationEnabled.
        /// </summary>
        bool _integrationsEnabled = false;
        #endregion
        #region Class Construction

        public IntegrationMonitor()
        {
        }

        #endregion
        #region Class Methods

        /// <summary>
        /// Returns at once and does the work on a long-running task. Each call starts another loop
        /// that shares this instance's events and token. onException may be null. An exception
        /// other than EndpointNotFoundException that escapes a frame is passed to onException and
        /// the loop continues. One that escapes the loop itself ends it after the callback.
        /// </summary>
        public void Monitor(IntegrationServer serviceServerToWatchIn, IntegrationServiceConnectionInfo serviceConnectionInfo, int frameMilliseconds, Action<Exception> onException)
        {
            // A null server starts no task at all.
            if (serviceServerToWatchIn == null)
            {
                return;
            }

            _inBetweenFramesEvent.Set();

            CancellationToken cancelToken = _cancelTokenSource.Token;
            // cancelToken goes in as the task's state argument (x); the loop observes cancellation
            // through the captured cancelToken variable.
            Task.Factory.StartNew((x) =>
            {
                IntegrationServer connectedServerServer = serviceServerToWatchIn;

                try
                {
                    _inBetweenFramesEvent.Set();
                    // WaitAny on the token handle with a timeout returns 0 only when cancellation
                    // is signaled, and WaitHandle.WaitTimeout otherwise. Each pass therefore first
                    // sleeps frameMilliseconds, and the loop exits normally if it is cancelled
                    // during that sleep. Example: with 1000, an enabled monitor polls about once a
                    // second plus the time each frame takes.
                    while (WaitHandle.WaitAny(new WaitHandle[] { cancelToken.WaitHandle }, frameMilliseconds) != 0)
                    {
                        _inBetweenFramesEvent.Set();
                        cancelToken.ThrowIfCancellationRequested();
                        // Blocks with no timeout until Enabled sets _monitorAllEvent or
                        // cancellation arrives, so a disabled monitor parks here instead of
                        // polling.
                        WaitHandle.WaitAny(
                            new WaitHandle[] 
                            {
                                cancelToken.WaitHandle,
                                _monitorAllEvent
                            }
                        );
                        // Cancellation during the blocking wait surfaces as
                        // OperationCanceledException, which the outer catch hands to onException.
                        cancelToken.ThrowIfCancellationRequested();
                        try
                        {
                            _inBetweenFramesEvent.Reset();

                            // New proxies are built every frame from the connection info; nothing
                            // about the connection is kept between frames.
                            IntegrationService service = new IntegrationService(
                                serviceConnectionInfo.Address,
                                serviceConnectionInfo.ServicePort,
                                serviceConnectionInfo.ServiceInstanceName
                                );

                            Services.Performance.PerformanceService performanceService = new IntegrationPerformanceService(
                                serviceConnectionInfo.Address,
                                serviceConnectionInfo.ServicePort,
                                serviceConnectionInfo.ServiceInstanceName
                                );

                            // Read once per frame. A null collection ends the frame, and the
                            // continue still runs the finally that sets _inBetweenFramesEvent.
                            IntegrationFileCollection localIntegrationFileCollection = connectedServerServer.IntegrationFileCollection;
                            if (localIntegrationFileCollection == null)
                            {
                                _inBetweenFramesEvent.Set();
                                continue;
                            }

                            // The active-file path is taken only when single-integration
                            // monitoring is on.
                            if (_monitorSingleIntegrationEvent.WaitOne(0))
                            {
                                // Needs both an active file and its integration collection;
                                // without them the frame falls through to the full pass.
                                if (localIntegrationFileCollection.ActiveItem != null && localIntegrationFileCollection.ActiveItem.IntegrationCollection != null)
                                {
                                    IntegrationFile clientIntegrationFile = localIntegrationFileCollection.ActiveItem;

                                    try
                                    {
                                        // Integration-level state is refreshed first, then the
                                        // active integration's actions.
                                        GetIntegrationCollectionStateChanges(
                                            service,
                                            performanceService,
                                            clientIntegrationFile.GUID,
                                            clientIntegrationFile.IntegrationCollection);

                                        IntegrationCollection clientIntegrationGroupCollection = localIntegrationFileCollection.ActiveItem.IntegrationCollection;

                                        if (clientIntegrationGroupCollection != null && clientIntegrationGroupCollection.ActiveItem != null)
                                        {
                                            Integration clientIntegrationGroup = clientIntegrationGroupCollection.ActiveItem;

                                            GetActionsStateChanges(
                                                service,
                                                clientIntegrationFile.GUID,
                                                clientIntegrationGroup.GUID,
                                                clientIntegrationGroup.ActionCollection
                                                );

                                            // Counters are read after the status points, so
                                            // RunTime and ErrorCountSinceStart on actions end up
                                            // with counter values.
                                            GetActionsPerformanceCounters(
                                            performanceService,
                                            clientIntegrationGroup.ActionCollection
                                            );
                                        }
                                        // Skips the full pass for this frame; the finally still
                                        // signals _inBetweenFramesEvent.
                                        continue;
                                    }
                                    catch (Exception)
                                    {
                                        // Errors here are dropped silently and also skip the full
                                        // pass. This includes errors from
                                        // GetActionsPerformanceCounters, which has no handler of
                                        // its own.
                                        continue;
                                    }
                                }
                            }

                            // Full pass: the service's file list decides which local files get
                            // refreshed.
                            List<Seagull.Services.Integration.Management.IntegrationFile> serviceIntegrationFileSummaryCollection = service.GetIntegrationFileCollection();
                            if (serviceIntegrationFileSummaryCollection == null)
                            {
                                _inBetweenFramesEvent.Set();
                                continue;
                            }

                            foreach (var serviceIntegrationFile in serviceIntegrationFileSummaryCollection)
                            {
                                IntegrationFileCollection clientFileCollection = localIntegrationFileCollection;
                                // Only service files that also exist locally, matched by GUID, are
                                // refreshed. Local files the service does not report keep their
                                // last values.
                                IntegrationFile clientIntegrationCollection = clientFileCollection.FirstOrDefault(i => i.GUID == serviceIntegrationFile.GUID);
                                if (clientIntegrationCollection != null)
                                {
                                    GetIntegrationCollectionStateChanges(
                                        service,
                                        performanceService,
                                        serviceIntegrationFile.GUID,
                                        clientIntegrationCollection.IntegrationCollection);
                                }
                            }
                        }
                        catch (EndpointNotFoundException)
                        {
                            // An unreachable endpoint ends the frame quietly, and the next frame
                            // retries with new proxies.
                            ;
                        }
                        catch (Exception ex)
                        {
                            // The callback is optional; without it, frame errors are discarded.
                            if (onException != null)
                            {
                                onException(ex);
                            }
                        }
                        finally
                        {
                            _inBetweenFramesEvent.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (onException != null)
                    {
                        onException(ex);
                    }
                }

                _inBetweenFramesEvent.Set();
                return;

            }, cancelToken, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Signals the shared token. A loop in its frame delay exits quietly, while one blocked on
        /// the enable gate reports an OperationCanceledException to onException. A frame already
        /// calling the service finishes first, because the token is checked only at the waits.
        /// </summary>
        public void Cancel()
        {
            _cancelTokenSource.Cancel();
        }

        public void Reset()
        {
            _resetPreviousIntegrationActionCollectionStatesEvent.Set();
        }

        /// <summary>
        /// Turning on opens the loop's gate on every true assignment. Turning off acts only on a
        /// true-to-false change: it closes the gate, so any frame in progress finishes and the loop
        /// then blocks at the next frame's gate.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (value)
                {
                    _monitorAllEvent.Set();
                    _resetPreviousIntegrationActionCollectionStatesEvent.Set();

                    if (value != _enabled)
                    {
                        // Only on a false-to-true change.
                        _inBetweenFramesEvent.Set();
                    }
                }
                else
                {
                    if (value != _enabled)
                    {
                        WaitForMonitorFrameToComplete();
                        _monitorAllEvent.Reset();
                    }
                }

                _enabled = value;
            }
        }

        /// <summary>
        /// When on, each following frame takes the active-file path; when off, frames return to the
        /// full pass. The flag is read once per frame, so a change never splits a frame.
        /// </summary>
        public bool MonitorSingleIntegrationEnabled
        {
            get
            {
                return _integrationsEnabled;
            }
            set
            {
                _integrationsEnabled = value;
                if (_integrationsEnabled)
                {
                    _resetPreviousIntegrationActionCollectionStatesEvent.Set();
                    _monitorSingleIntegrationEvent.Set();
                }
                else
                {
                    _monitorSingleIntegrationEvent.Reset();
                }
            }
        }


        /// <summary>
        /// Sends the service a map from each client integration's GUID to its IntegrationGUID,
        /// scoped by the file GUID, and applies the returned status points. Failures are logged and
        /// swallowed, so in the full pass one failing file does not stop the others.
        /// </summary>
        private void GetIntegrationCollectionStateChanges(IntegrationService service, Seagull.Services.Performance.PerformanceService performanceService, Guid integraitonFileGUID, IntegrationCollection clientIntegrationCollection)
        {
            if (service == null || clientIntegrationCollection == null)
            {
                return;
            }

            try
            {
                // ToDictionary throws on a duplicate GUID; the catch logs it and the whole
                // collection is skipped for this frame. An empty collection sends an empty map.
                Dictionary<Guid, Guid> jobFileCollection = clientIntegrationCollection.Select(integration => new { GUID = integration.GUID, IntegrationGUID = integration.IntegrationGUID }).ToDictionary(t => t.GUID, t => t.IntegrationGUID);
                List<Seagull.Services.Integration.Management.ActionStatusPoint> serviceActionStatePointCollection = service.GetIntegrationActionStatusPointCollection(integraitonFileGUID, jobFileCollection);
                if (serviceActionStatePointCollection != null)
                {
                    UpdateIntegrationCollectionStateChanges(
                        performanceService,
                        clientIntegrationCollection,
                        serviceActionStatePointCollection.ToList()
                        );
                }
            }
            catch (Exception ex)
            {
                _log.Error("Data Monitor Error 2: Details:{0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Points with Valid false, or with a GUID absent from the client collection, are ignored.
        /// Each match is overwritten field by field. A throw partway leaves earlier matches updated
        /// and later ones untouched.
        /// </summary>
        private void UpdateIntegrationCollectionStateChanges(Services.Performance.PerformanceService performanceService, IntegrationCollection clientIntegrationCollection, List<Seagull.Services.Integration.Management.ActionStatusPoint> serviceActionStatusPointCollection)
        {
            if (serviceActionStatusPointCollection == null)
            {
                return;
            }

            try
            {
                Integration clientIntegration;

                foreach (var serviceActionStatusPoint in serviceActionStatusPointCollection)
                {
                    if (serviceActionStatusPoint.Valid)
                    {
                        clientIntegration = clientIntegrationCollection.FirstOrDefault(i => i.GUID == serviceActionStatusPoint.GUID);
                        if (clientIntegration != null)
                        {
                            clientIntegration.Status = clientIntegration.ToIntegrationActionStatus(serviceActionStatusPoint.Status);
                            clientIntegration.Name = serviceActionStatusPoint.Name;
                            // The milliseconds are cast to int before the TimeSpan is built; for
                            // example, 1500 gives 1.5 seconds.
                            clientIntegration.RunTime = new TimeSpan(0, 0, 0, 0, (int)serviceActionStatusPoint.RunStatistics.RunTimeMilliseconds);
                            // Uses the current culture's short date and long time joined by a
                            // space, or null when the service gave no start time.
                            clientIntegration.LastRunTime = serviceActionStatusPoint.RunStatistics.StartDateTime.HasValue ? serviceActionStatusPoint.RunStatistics.StartDateTime.Value.ToShortDateString() + " " + serviceActionStatusPoint.RunStatistics.StartDateTime.Value.ToLongTimeString() : null;
                            clientIntegration.ErrorCountSinceStart = serviceActionStatusPoint.ErrorCountSinceStart;
                            clientIntegration.LastErrorMessage = serviceActionStatusPoint.LastErrorMessage;
                            clientIntegration.LastExecutedEventTime = serviceActionStatusPoint.RunStatistics.LastExecutedEventDateTime.HasValue ? serviceActionStatusPoint.RunStatistics.LastExecutedEventDateTime.Value.ToShortDateString() + " " + serviceActionStatusPoint.RunStatistics.LastExecutedEventDateTime.Value.ToLongTimeString() : null;
                            clientIntegration.EventCountSinceStart = serviceActionStatusPoint.EventCountSinceStart;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Data Monitor Error 3: Details:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Updates this level's actions, then recurses into each action group's Actions with the
        /// same file and integration GUIDs, so a parent's state is written before its children's. A
        /// failure inside a nested group's update is logged at that level, and the remaining
        /// siblings still run.
        /// </summary>
        private void GetActionsStateChanges(IntegrationService service, Guid integraitonFileGUID, Guid integrationGUID, IntegrationActionCollection clientIntegrationActionCollection)
        {
            if (service == null || clientIntegrationActionCollection == null)
            {
                return;
            }

            try
            {
                GetIntegrationActionCollectionStateChanges(service, integraitonFileGUID, integrationGUID, clientIntegrationActionCollection);

                foreach (var action in clientIntegrationActionCollection)
                {
                    if (action.IsActionGroup)
                    {
                        GetActionsStateChanges(service, integraitonFileGUID, integrationGUID, (action as ActionGroup).Actions);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Data Monitor Error 4: Details:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Same request shape as the integration-level query, built from each action's GUID and
        /// IntegrationGUID.
        /// </summary>
        private void GetIntegrationActionCollectionStateChanges(IntegrationService service, Guid integraitonFileGUID, Guid integrationGUID, IntegrationActionCollection clientIntegrationActionCollection)
        {
            if (service == null || clientIntegrationActionCollection == null)
            {
                return;
            }

            try
            {
                Dictionary<Guid, Guid> jobFileCollection = clientIntegrationActionCollection.Select(integration => new { GUID = integration.GUID, IntegrationGUID = integration.IntegrationGUID }).ToDictionary(t => t.GUID, t => t.IntegrationGUID);
                List<Seagull.Services.Integration.Management.ActionStatusPoint> serviceActionStatePointCollection = service.GetIntegrationActionStatusPointCollection(integraitonFileGUID, jobFileCollection);
                if (serviceActionStatePointCollection != null)
                {
                    UpdateIntegrationActionCollectionStateChanges(clientIntegrationActionCollection, serviceActionStatePointCollection);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Data Monitor Error 5: Details:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Copies only start time, last error, event count and last executed event time. Run time
        /// and error count for actions come from GetActionsPerformanceCounters in the same frame.
        /// </summary>
        private void UpdateIntegrationActionCollectionStateChanges(IntegrationActionCollection serviceIntegrationActionCollection, List<Seagull.Services.Integration.Management.ActionStatusPoint> clientActionStatusPointCollection)
        {
            if (clientActionStatusPointCollection == null)
            {
                return;
            }

            try
            {
                IntegrationAction clientAction;

                foreach (var actionState in clientActionStatusPointCollection)
                {
                    if (actionState.Valid)
                    {
                        clientAction = serviceIntegrationActionCollection.FirstOrDefault(i => i.GUID == actionState.GUID);
                        if (clientAction != null)
                        {
                            clientAction.LastRunTime = actionState.RunStatistics.StartDateTime.HasValue ? actionState.RunStatistics.StartDateTime.Value.ToShortDateString() + " " + actionState.RunStatistics.StartDateTime.Value.ToLongTimeString() : null;
                            clientAction.LastErrorMessage = actionState.LastErrorMessage;
                            clientAction.EventCountSinceStart = actionState.EventCountSinceStart;
                            clientAction.LastExecutedEventTime = actionState.RunStatistics.LastExecutedEventDateTime.HasValue ? actionState.RunStatistics.LastExecutedEventDateTime.Value.ToShortDateString() + " " + actionState.RunStatistics.LastExecutedEventDateTime.Value.ToLongTimeString() : null;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Data Monitor Error 6: Details:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Walks the actions depth-first, overwriting run time, average run time, execution count
        /// and error count from counters, and recurses into action groups. It has no catch, so a
        /// failing counter read stops the walk and propagates to Monitor's single-integration
        /// handler.
        /// </summary>
        private void GetActionsPerformanceCounters(Services.Performance.PerformanceService service, IntegrationActionCollection clientActionCollection)
        {
            if (clientActionCollection == null)
            {
                return;
            }

            foreach (var clientAction in clientActionCollection)
            {
                var counter = GetActionPerformanceCounters(service, clientAction);
                if (counter != null)
                {
                    if (clientAction != null)
                    {
                        clientAction.RunTime = counter.ActionRunTime;
                        clientAction.AverageRunTime = counter.AverageRunTime;
                        clientAction.ExecutionOccurances = counter.ActionExecutions;
                        // The counter value is narrowed to int to fit the model property.
                        clientAction.ErrorCountSinceStart = (int)counter.ActionErrorCountSinceStart;
                    }
                }

                if (clientAction.IsActionGroup)
                {
                    GetActionsPerformanceCounters(service, (clientAction as ActionGroup).Actions);
                }
            }
        }

        /// <summary>
        /// Builds one record by classifying each of the action's counter path names by substring. A
        /// path containing more than one key string fills more than one field. Fields with no
        /// matching path keep their defaults, and Name ends up as the last path scanned.
        /// </summary>
        private ActionPerformanceCounter GetActionPerformanceCounters(Services.Performance.PerformanceService service, IntegrationAction clientAction)
        {
            ActionPerformanceCounter result = new ActionPerformanceCounter();

            foreach (var counterPathName in clientAction.PerformanceCounterPathNames)
            {
                result.Name = counterPathName;

                if (counterPathName.Contains("ActionRunTime"))
                {
                    Seagull.Services.Performance.PerformanceDataRecord lastRunTimeMilliSecondsRecord = service.GetDataSetCounterLastRecord(counterPathName);
                    // The most recent record gives the current run time.
                    result.ActionRunTime = new TimeSpan(0, 0, 0, 0, (int)lastRunTimeMilliSecondsRecord.Value);

                    var allRunTimeMilliSecondsTimeRecord = service.GetAllDataRecordsForCounter(counterPathName);
                    long totalMilliseconds = 0;
                    if (allRunTimeMilliSecondsTimeRecord.Count > 0)
                    {
                        foreach (PerformanceDataRecord record in allRunTimeMilliSecondsTimeRecord)
                        {
                            totalMilliseconds += record.Value;
                        }

                        // Integer division: records of 100, 200 and 400 ms total 700, giving an
                        // average of 233 ms. With no records the total stays 0 and the average is
                        // zero.
                        totalMilliseconds /= allRunTimeMilliSecondsTimeRecord.Count;
                    }

                    result.AverageRunTime = new TimeSpan(0, 0, 0, 0, (int)totalMilliseconds);
                }

                if (counterPathName.Contains("ActionExecutions"))
                {
                    Seagull.Services.Performance.PerformanceDataRecord counter = service.GetDataSetCounterLastRecord(counterPathName);
                    result.ActionExecutions = counter.Value;
                }

                if (counterPathName.Contains("ActionErrorCountSinceStart"))
                {
                    Seagull.Services.Performance.PerformanceDataRecord counter = service.GetDataSetCounterLastRecord(counterPathName);
                    result.ActionErrorCountSinceStart = counter.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same per-action classification as GetActionPerformanceCounters to a flat
        /// list without recursing into groups, and returns one record per action in input order.
        /// </summary>
        private List<ActionPerformanceCounter> GetActionPerformanceCountersCollection(Services.Performance.PerformanceService service, List<IntegrationAction> clientActionCollection)
        {
            List<ActionPerformanceCounter> result = new List<ActionPerformanceCounter>();

            foreach (IntegrationAction serviceConfiguredAction in clientActionCollection)
            {
                ActionPerformanceCounter actionPerformanceCounter = new ActionPerformanceCounter();
                foreach (var counterPathName in serviceConfiguredAction.PerformanceCounterPathNames)
                {
                    actionPerformanceCounter.Name = counterPathName;

                    if (counterPathName.Contains("ActionRunTime"))
                    {
                        Seagull.Services.Performance.PerformanceDataRecord lastRunTimeMilliSecondsRecord = service.GetDataSetCounterLastRecord(counterPathName);
                        actionPerformanceCounter.ActionRunTime = new TimeSpan(0,0,0,0, (int)lastRunTimeMilliSecondsRecord.Value);

                        var allRunTimeMilliSecondsTimeRecord = service.GetAllDataRecordsForCounter(counterPathName);
                        long totalMilliseconds = 0;
                        if (allRunTimeMilliSecondsTimeRecord.Count > 0)
                        {
                            foreach (PerformanceDataRecord record in allRunTimeMilliSecondsTimeRecord)
                            {
                                totalMilliseconds += record.Value;
                            }

                            totalMilliseconds /= allRunTimeMilliSecondsTimeRecord.Count;
                        }

                        actionPerformanceCounter.AverageRunTime = new TimeSpan(0, 0, 0, 0, (int)totalMilliseconds);
                    }

                    if (counterPathName.Contains("ActionExecutions"))
                    {
                        Seagull.Services.Performance.PerformanceDataRecord counter = service.GetDataSetCounterLastRecord(counterPathName);
                        actionPerformanceCounter.ActionExecutions = counter.Value;
                    }

                    if (counterPathName.Contains("ActionErrorCountSinceStart"))
                    {
                        Seagull.Services.Performance.PerformanceDataRecord counter = service.GetDataSetCounterLastRecord(counterPathName);
                        actionPerformanceCounter.ActionErrorCountSinceStart = counter.Value;
                    }
                }

                result.Add(actionPerformanceCounter);
            }

            return result;
        }

        /// <summary>
        /// Returns the files' GUIDs in list order, each rebuilt from its string form.
        /// </summary>
        private IList<Guid> CreateGuidCollection(List<Seagull.Services.Integration.Management.IntegrationFile> integrationFileCollection)
        {
            IEnumerable<Guid> result = integrationFileCollection.Select(b => { return new Guid(b.GUID.ToString()); });
        
            return result.ToList();
        }

        private void WaitForMonitorFrameToComplete()
        {
        }

        /// <summary>
        /// Concatenates each file's Checksum in list order and returns the MD5 of the UTF-8 bytes
        /// as uppercase hex byte pairs separated by hyphens. The same checksums in a different
        /// order therefore give a different result.
        /// </summary>
        private string CalculateServiceIntegrationFileCollectionChecksum(List<Seagull.Services.Integration.Management.IntegrationFile> integrationFileCollection)
        {
            StringBuilder summaryFileCheckSums = new StringBuilder();
            foreach (Seagull.Services.Integration.Management.IntegrationFile integrationFile in integrationFileCollection)
            {
                summaryFileCheckSums.Append(integrationFile.Checksum);
            }

            string result = string.Empty;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                result = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(summaryFileCheckSums.ToString())));
            }

            return result;
        }

        /// <summary>
        /// Same computation over the client collection; the two results match only when both
        /// collections list the same checksums in the same order.
        /// </summary>
        private string CalculateClientIntegrationFileCollectionChecksum(IntegrationFileCollection clientIntegrationFileCollection)
        {
            StringBuilder summaryFileCheckSums = new StringBuilder();
            foreach (IntegrationFile integrationFile in clientIntegrationFileCollection)
            {
                summaryFileCheckSums.Append(integrationFile.Checksum);
            }

            string result = string.Empty;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                result = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(summaryFileCheckSums.ToString())));
            }

            return result;
        }
        
        #endregion
    }
}
