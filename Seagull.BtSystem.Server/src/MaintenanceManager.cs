/*
 * Schedules and runs database maintenance (backup, restore, purge and configured recurring plans)
 * for this server, and lets it hand off or take over that work with other hosts through
 * DbMaintenanceOwner. A singleton acts as the worker of a monitor thread: Initialize loads plans
 * and starts a separate worker thread, then Execute runs on each wake-up, reloading plans,
 * refreshing the shared lock, queuing due plans and passing queued ones to DbMaintenanceWorker.
 * Public Run* calls add one-shot plans to the same tracker list and signal the monitor to wake at
 * once. Trackers are guarded by a ReaderWriterLock, the plan schedule by lock(_plans), and plan
 * IDs by _idLock. Start must be called before any queued plan is executed.
 */
using Seagull.BtSystem.Support;
using System;
using System.Collections.Generic;
using Seagull.Framework.Threading;
using Seagull.BtSystem.BtStringResources;
using System.Threading;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.BtSystem.Diagnostics;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Singleton built by the static constructor; callers reach it through Instance and it serves
    /// as the IThreadWorker of its own monitor thread.
    /// </summary>
    internal sealed class DbMaintenanceManager : IThreadWorker
    {
        #region factory and constructor
        public static DbMaintenanceManager Instance
        {
            get { return _instance; }
        }

        static DbMaintenanceManager()
        {
            _instance = new DbMaintenanceManager();
        }

        /// <summary>
        /// Builds both threads but attaches this object to the monitor thread only in Start, while
        /// the worker is attached now. Both auto-reset events are registered with the monitor
        /// thread: a refresh signal makes Execute reload plans from the task settings, and a
        /// run-immediate signal just wakes the loop so newly queued plans are submitted before the
        /// timed wait ends.
        /// </summary>
        private DbMaintenanceManager()
        {
            _monitorThread = new TemplateThread();
            _monitorThread.Name = "Db Maintenance Manager";
            _worker = new DbMaintenanceWorker();
            _workerThread = new TemplateThread();
            _workerThread.Name = "Db Maintenance Worker";
            _workerThread.Worker = _worker;
            _plans = new List<DbMaintenancePlan>();
            _executingPlans = new List<PlanTracker>();
            _rwPlanLock = new ReaderWriterLock();
            _planRefreshEvent = new AutoResetEvent(false);
            _runImmediateEvent = new AutoResetEvent(false);
            _monitorThread.AddWaitHandle(_planRefreshEvent, false);
            _monitorThread.AddWaitHandle(_runImmediateEvent, false);
            _updateHelper = new DbUpdateHelper();
        }
        #endregion

        #region constants
        /// <summary>
        /// Wait periods of the monitor thread for each run mode, applied through SyncroTimeout in
        /// SetRunMode.
        /// </summary>
        private const double FirstRunSecs = 1;
        private const double NewDbRunSecs = 2;
        private const double NormalRunSecs = 60;
        /// <summary>
        /// Timeout passed to the purge-all plan when Execute initializes it.
        /// </summary>
        private const int PurgeAllTimeoutSecs = 30;
        /// <summary>
        /// Milliseconds to wait for the worker thread to stop in Reset and Shutdown.
        /// </summary>
        private const int WorkerShutdownPeriod = 1000;
        /// <summary>
        /// Period of the countdown that gates UpdateLifeLock.
        /// </summary>
        private const double LifeLockMinutes = 10;
        /// <summary>
        /// Age of the lock holder's heartbeat after which UpdateLifeLock calls
        /// LockMaintenance(false, true) on the owner.
        /// </summary>
        private const double DeadLockHostMinutes = 30;
        /// <summary>
        /// Keys read from the connection string with DbConnectionStringBuilder, whose key lookup
        /// ignores case; HaveValidConnectionString requires both.
        /// </summary>
        public static readonly string DataSourceTitle = "data source";
        public static readonly string CatalogTitle = "initial catalog";
        #endregion
        
        /// <summary>
        /// Every ID except the uninitialized sentinel counts as valid; this does not check that a
        /// tracker with that ID exists.
        /// </summary>
        static public bool IsValidPlanId(int id)
        {
            return DbMaintenanceInfo.IsUninitializedId(id) ? false : true;
        }

        /// <summary>
        /// Asks MsSqlSearcher about the data source part of the configured connection string; with
        /// no settings the data source is an empty string.
        /// </summary>
        public static bool IsLocalDbServer()
        {
            string database;
            string dataSource;
            GetDatabaseDatasource(out database, out dataSource);
            return MsSqlSearcher.IsLocalServer(dataSource);
        }

        #region IThreadWorker
        /// <summary>
        /// Keeps ConnectionChanged when RefreshVersionUpdates ran before Start, so its 2-second
        /// period and plan refresh are not overwritten; otherwise FirstRun gives a 1-second first
        /// wait and resets the update helper.
        /// </summary>
        public bool Start()
        {
            _monitorThread.Worker = this;
            if (_runMode != ERunMode.ConnectionChanged)
            {
                SetRunMode(ERunMode.FirstRun);
            }
            return _monitorThread.Start();
        }

        public bool Stop()
        {
            // Waits up to 5 seconds for the monitor thread; the worker thread is stopped from
            // Shutdown on the monitor side.
            return _monitorThread.Stop(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Returns int.MaxValue when any maintenance is running here or the owner lock is held;
        /// NextPlanId resets before its counter would reach that value, so the busy result differs
        /// from IDs it hands out. Otherwise returns the new plan's ID, which the caller can poll
        /// with GetPlanRunStatus or IsPlanComplete.
        /// </summary>
        public int RunBackup(string sConnectionString, string sBackupFile, bool bIsDifferential)
        {
            if (IsMaintenanceRunning())
            {
                return int.MaxValue;
            }
            
            // PreparePlan fills in catalog and data source from the service settings; the caller's
            // connection string is then set on the plan.
            DbMaintenancePlan oPlan = PreparePlan(EMaintenanceTypes.BackupType);
            oPlan.ConnectionString = sConnectionString;
            oPlan.BackupDevice = sBackupFile;
            oPlan.Differential = bIsDifferential;
            // Queued without a copy, so the tracker holds this very plan and the returned ID is
            // the one the status queries look up.
            QueuePlanForExecution(oPlan, false);
            // Wakes the monitor so the next Execute submits the plan instead of waiting for the
            // current period to end.
            _runImmediateEvent.Set();
            return oPlan.ID;
        }


        /// <summary>
        /// Runs synchronously on the calling thread; a null or empty argument falls back to
        /// EntityFactory.ConnectionString.
        /// </summary>
        public string GetBackupPath(string sConnectionString)
        {
            DbGetBackupPathCommand oExec = new DbGetBackupPathCommand();
            oExec.ConnectionString = string.IsNullOrEmpty(sConnectionString) ? EntityFactory.ConnectionString : sConnectionString;
            oExec.Execute();
            return oExec.BackupPath;
        }

        /// <summary>
        /// Same busy check and return values as RunBackup, but no connection string is set on the
        /// plan, and a restore is never differential.
        /// </summary>
        public int RunRestore(string sBackupFile)
        {
            if (IsMaintenanceRunning())
            {
                return int.MaxValue;
            }

            DbMaintenancePlan oPlan = PreparePlan(EMaintenanceTypes.RestoreType);
            oPlan.BackupDevice = sBackupFile;
            oPlan.Differential = false;
            QueuePlanForExecution(oPlan, false);
            _runImmediateEvent.Set();
            return oPlan.ID;
        }

        public int RunPurge()
        {
            // _purgeAllPlan stays null until LoadMaintenancePlans has finished once with valid
            // settings, so a purge before then is refused like a busy state.
            if (IsMaintenanceRunning() || _purgeAllPlan == null)
            {
                return int.MaxValue;
            }
            
            string dataSource;
            string database;
            // Out arguments bind by position: dataSource receives the catalog and database
            // receives the data source, so UpdateDBInformation gets data source then catalog, the
            // same order PreparePlan uses.
            GetDatabaseDatasource(out dataSource, out database);
            _purgeAllPlan.UpdateDBInformation(database, dataSource);
            // The one purge-all object is reused with a fresh ID on every request; it is queued
            // without a copy, so its tracker shares the object until a later reload replaces
            // _purgeAllPlan.
            _purgeAllPlan.ID = NextPlanId();
            QueuePlanForExecution(_purgeAllPlan, false);
            _runImmediateEvent.Set();
            return _purgeAllPlan.ID;
        }

        /// <summary>
        /// The flag is written before the event is set so that the Execute pass woken by it reads
        /// the new value; Execute clears the flag after that reload.
        /// </summary>
        public void RefreshPlans(bool readTask)
        {
            _bReadMaintenanceTask = readTask;
            _planRefreshEvent.Set();
        }

        /// <summary>
        /// Runs a copy of the first scheduled plan, the same one GetScheduledPlanInfo reports.
        /// Returns int.MaxValue when busy and the uninitialized ID when no plans are loaded, for
        /// example while a reload has just cleared the list.
        /// </summary>
        public int RunImmediately()
        {
            if (IsMaintenanceRunning())
            {
                return int.MaxValue;
            }

            int id = DbMaintenanceInfo.UninitializedId;
            lock (_plans)
            {
                if (_plans.Count == 0)
                {
                    return DbMaintenanceInfo.UninitializedId;
                }

                // A copy is queued so that status changes made while it runs do not touch the
                // entry in _plans, which a reload may replace at any time.
                DbMaintenancePlan workPlan = new DbMaintenancePlan(_plans[0]);
                if (String.IsNullOrEmpty(workPlan.DbName) || String.IsNullOrEmpty(workPlan.DbSource))
                {
                    string dataSource;
                    string database;
                    GetDatabaseDatasource(out database, out dataSource);
                    workPlan.UpdateDBInformation(dataSource, database);
                }
                id = workPlan.ID;
                // _plans is held while QueuePlanForExecution takes the writer lock;
                // QueueScheduledPlans uses the same order, and no method here takes _rwPlanLock
                // first and then _plans.
                QueuePlanForExecution(workPlan, false);
            }
            _runImmediateEvent.Set();
            return id;
        }

        /// <summary>
        /// True when any tracker is Unknown, Queued or Executing (a tracker without a plan reports
        /// Unknown); otherwise the answer comes from the shared owner lock, which another host may
        /// hold.
        /// </summary>
        public bool IsMaintenanceRunning()
        {
            bool bRunning = false;
            _rwPlanLock.AcquireReaderLock(-1);
            if (_executingPlans.Count > 0)
            {
                EPlanRunStatus runStatus;
                foreach (PlanTracker tracker in _executingPlans)
                {
                    runStatus = tracker.RunStatus;
                    if (runStatus == EPlanRunStatus.Unknown || runStatus == EPlanRunStatus.Queued ||
                        runStatus == EPlanRunStatus.Executing)
                    {
                        bRunning = true;
                        break;
                    }
                }
            }
            // The reader lock is released before the owner refresh so that the refresh does not
            // run while writers are blocked.
            _rwPlanLock.ReleaseReaderLock();
            if (bRunning)
            {
                return true;
            }

            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            owner.Refresh();
            return owner.IsLocked;
        }

        /// <summary>
        /// hostName is taken from the owner even when the busy state came from a local tracker, in
        /// which case the owner may not have been refreshed by this call.
        /// </summary>
        public bool IsMaintenanceRunning(out string hostName)
        {
            hostName = String.Empty;
            if (!IsMaintenanceRunning())
            {
                return false;
            }

            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            hostName = owner.LockHost;
            return true;
        }

        /// <summary>
        /// False for the sentinel ID and for IDs with no tracker, which includes plans removed by
        /// DequeueCompletePlans five minutes after they complete.
        /// </summary>
        public bool IsPlanComplete(int planID)
        {
            if (!IsValidPlanId(planID))
            {
                return false;
            }
            bool bComplete = false;
            _rwPlanLock.AcquireReaderLock(-1);
            foreach (PlanTracker tracker in _executingPlans)
            {
                if (tracker.Plan.ID == planID)
                {
                    bComplete = (tracker.RunStatus == EPlanRunStatus.Complete ||
                                 tracker.RunStatus == EPlanRunStatus.Reported)
                                    ? true
                                    : false;
                    break;
                }
            }
            _rwPlanLock.ReleaseReaderLock();
            return bComplete;
        }

        /// <summary>
        /// Unknown both for the sentinel ID and for an ID that no tracker holds.
        /// </summary>
        public EPlanRunStatus GetPlanRunStatus(int planID)
        {
            if (!IsValidPlanId(planID))
            {
                return EPlanRunStatus.Unknown;
            }
            
            EPlanRunStatus runStatus = EPlanRunStatus.Unknown;
            _rwPlanLock.AcquireReaderLock(-1);
            foreach (PlanTracker tracker in _executingPlans)
            {
                if (tracker.Plan.ID == planID)
                {
                    runStatus = tracker.RunStatus;
                    break;
                }
            }
            _rwPlanLock.ReleaseReaderLock();
            return runStatus;
        }
        
        /// <summary>
        /// With the uninitialized ID the first tracker in Executing state is used; otherwise the
        /// tracker with that ID. Returns null when none matches.
        /// </summary>
        public DbMaintenanceInfo GetQueuedPlanInfo(int planID)
        {
            DbMaintenanceInfo info = null;
            _rwPlanLock.AcquireReaderLock(-1);
            if (_executingPlans.Count > 0)
            {
                bool bUse;
                foreach (PlanTracker tracker in _executingPlans)
                {
                    bUse = false;
                    if (planID == DbMaintenanceInfo.UninitializedId)
                    {
                        if (tracker.RunStatus == EPlanRunStatus.Executing)
                        {
                            bUse = true;
                        }
                    }
                    else if (planID == tracker.Plan.ID)
                    {
                        bUse = true;
                    }
                    if (bUse)
                    {
                        // Reading a Reported plan moves it to Complete; both states count as
                        // complete for IsPlanComplete and CanRemove.
                        if (tracker.RunStatus == EPlanRunStatus.Reported)
                        {
                            tracker.RunStatus = EPlanRunStatus.Complete;
                        }
                        info = new DbMaintenanceInfo();
                        tracker.Plan.GetInfo(info);
                        break;
                    }
                }
            }
            _rwPlanLock.ReleaseReaderLock();
            return info;
        }

        public DbMaintenanceInfo GetScheduledPlanInfo(int planID, int timeout)
        {
            DbMaintenanceInfo info = null;
            // Quick exit without the lock; the count is checked again inside the lock because a
            // reload can clear the list in between.
            if (_plans == null || _plans.Count == 0)
            {
                return info;
            }

            DbMaintenancePlan plan = null;
            // get plan details. Only HomeTask is displayed
            lock (_plans)
            {
                if (_plans.Count == 0)
                {
                    return info;
                }
                plan = new DbMaintenancePlan(_plans[0]);
            }
            // Loading from the database happens on the copy after the lock is released, so a slow
            // read with this timeout does not hold up other users of _plans.
            plan.LoadFromDb(timeout);
            info = new DbMaintenanceInfo();
            plan.GetInfo(info);
            return info;
        }

        public void RefreshVersionUpdates()
        {
            // Shortens the monitor period to 2 seconds, resets the update helper and signals a
            // plan refresh; ProcessDatabaseUpdates then moves on to NewDatabase.
            SetRunMode(ERunMode.ConnectionChanged);
        }

        /// <summary>
        /// Set by Execute when the worker has run longer than MaxWorkTime and cleared again by
        /// Reset.
        /// </summary>
        public bool NeedsReset
        {
            get { return _bNeedReset; }
        }
        #endregion

        #region IThreadWorker members
        /// <summary>
        /// Clears the takeover state to its MaxValue sentinels, loads plans with a 3-second timeout
        /// and starts the worker thread; the worker thread's start result is returned.
        /// </summary>
        public bool Initialize(TemplateThread context)
        {
            _lifeLockInterval = CountdownInterval.FromMinutes(LifeLockMinutes);
            _maintenanceLate = false;
            _takeoverTriggerTime = DateTime.MaxValue;
            _uninitLatePlanTime = DateTime.MaxValue;
            LoadMaintenancePlans(3, false);
            return _workerThread.Start();
        }

        public bool Execute(TemplateThread context)
        {
            // The first pass ends the 1-second FirstRun period, so later waits are 60 seconds
            // unless another mode is chosen.
            if (_runMode == ERunMode.FirstRun)
            {
                SetRunMode(ERunMode.Normal);
            }

            bool bConnected = false;
            bool bRunPlans = CanRunPlans(out bConnected);
            // Without a usable connection string the pass ends early but returns true, so the loop
            // keeps retrying on the next period.
            if (!bConnected)
            {
                return true;
            }

            ProcessDatabaseUpdates();

            TimeSpan workTime = _worker.ElapsedRunTime;
            // A worker running for more than 23 hours makes this pass return false with NeedsReset
            // set; Reset is the method that clears the flag and rebuilds the worker thread.
            if (workTime > MaxWorkTime)
            {
                _bNeedReset = true;
                return false;
            }

            // A refresh signal reloads with no timeout and may read the task settings; every other
            // wake-up reloads with a 3-second timeout, so plan IDs in _plans are reassigned on
            // each pass.
            if (context.TriggeredHandle == _planRefreshEvent)
            {
                LoadMaintenancePlans(0, _bReadMaintenanceTask);
                _bReadMaintenanceTask = false;
            }
            else
            {
                LoadMaintenancePlans(3, false);
            }

            // The first pass does a full owner refresh; later passes rely on UpdateLifeLock and
            // CanRunPlans for refreshes.
            if (!_ownerLoaded)
            {
                _ownerLoaded = RefreshMaintenanceOwner(true);
            }

            UpdateLifeLock();

            DequeueCompletePlans();

            // evaluate the changing of maintenance ownership
            if (ManageMaintenanceOwnership())
            {
                bRunPlans = CanRunPlans(out bConnected);
            }

            if (bRunPlans)
            {
                QueueScheduledPlans();
            }

            // Every tracker still in Queued state is passed to the worker on each pass, including
            // one-shot plans queued by the Run* methods, until its status changes.
            SubmitQueuedPlans();

            // A purge plan made by a reload is initialized here once a data source is known, using
            // the same swapped out-argument names as RunPurge.
            if (_purgeAllPlan != null && !_purgeAllPlan.LoadedFromDb)
            {
                string dataSource;
                string database;
                GetDatabaseDatasource(out dataSource, out database);
                if (!String.IsNullOrEmpty(dataSource))
                {
                    _purgeAllPlan.UpdateDBInformation(database, dataSource);
                    _purgeAllPlan.Initialize(PurgeAllTimeoutSecs);
                }
            }

            return true;
        }

        /// <summary>
        /// Stops the old worker with a 1-second wait and starts a new one, so the next Execute
        /// reads ElapsedRunTime from the new worker; trackers in _executingPlans are kept as they
        /// are.
        /// </summary>
        public bool Reset(TemplateThread context)
        {
            _bNeedReset = false;
            _workerThread.Stop(TimeSpan.FromMilliseconds(WorkerShutdownPeriod));
            _workerThread = null;
            _worker = null;
            _worker = new DbMaintenanceWorker();

            _workerThread = new TemplateThread();
            _workerThread.Worker = _worker;
            _workerThread.Name = "Db Maintenance Worker";
            return _workerThread.Start();
        }

        /// <summary>
        /// Called when the monitor thread ends; stops the worker thread and drops both worker
        /// references.
        /// </summary>
        public bool Shutdown(TemplateThread context)
        {
            _workerThread.Stop(TimeSpan.FromMilliseconds(WorkerShutdownPeriod));
            _workerThread = null;
            _worker = null;
            return true;
        }

        /// <summary>
        /// Traces an exception reported by the monitor thread with the maintenance-task failure
        /// message.
        /// </summary>
        public void OnException(Exception ex)
        {
            DataServiceTrace.TraceError(MsgNum.MDataService + 107,
                    BtStrings.IDS_MAINTENANCETASKFAIL,
                    ex);
        }
        #endregion

        #region private members
        /// <summary>
        /// The tracker marks the plan Queued. With bCopyPlan true the tracker works on its own
        /// copy; with false it shares the caller's object, so the caller sees status changes.
        /// </summary>
        private void QueuePlanForExecution(DbMaintenancePlan plan, bool bCopyPlan)
        {
            PlanTracker tracker = new PlanTracker(plan, bCopyPlan);
            try
            {
                _rwPlanLock.AcquireWriterLock(-1);
                _executingPlans.Add(tracker);
            }
            finally
            {
                _rwPlanLock.ReleaseWriterLock();
            }
        }
        
        /// <summary>
        /// Candidates are gathered first and removed afterwards, because removing from a List while
        /// enumerating it throws InvalidOperationException. A tracker leaves the list when it has
        /// no plan or has been Complete or Reported for more than five minutes.
        /// </summary>
        private void DequeueCompletePlans()
        {
            try
            {
                _rwPlanLock.AcquireWriterLock(-1);
                if (_executingPlans.Count > 0)
                {
                    List<PlanTracker> removePlans = new List<PlanTracker>();
                    foreach (PlanTracker tracker in _executingPlans)
                    {
                        if (tracker.CanRemove)
                        {
                            removePlans.Add(tracker);
                        }
                    }
                    foreach (PlanTracker tracker in removePlans)
                    {
                        _executingPlans.Remove(tracker);
                    }
                    removePlans.Clear();
                }
            }
            finally
            {
                _rwPlanLock.ReleaseWriterLock();
            }
        }
        
        /// <summary>
        /// Only reads the tracker list, so a reader lock is enough while plans are handed to the
        /// worker.
        /// </summary>
        private void SubmitQueuedPlans()
        {
            _rwPlanLock.AcquireReaderLock(-1);
            foreach (PlanTracker tracker in _executingPlans)
            {
                if (tracker.RunStatus == EPlanRunStatus.Queued)
                {
                    // execute on worker thread
                    _worker.QueuePlan(tracker.Plan);
                }
            }
            _rwPlanLock.ReleaseReaderLock();
        }

        private void LoadMaintenancePlans(int timeout, bool readFromTask)
        {
            DataServiceMaintenance maint = GetMaintenanceSettings();
            // With no maintenance settings or an unusable connection string the existing plan list
            // and purge plan are left as they are.
            if (maint == null || !HaveValidConnectionString())
            {
                return;
            }
            // clear plan list
            lock (_plans)
            {
                _plans.Clear();
            }

            DbMaintenancePlan plan;
            // create plans and add to list
            if (maint.Tasks == null)
            {
                // create a one-shot plan that has default values
                plan = new DbMaintenancePlan();

                plan.LoadFromDb(timeout);
                if (String.IsNullOrEmpty(plan.Name))
                {
                    plan.Name = Utils.NameFromPlanType(plan.PlanType);
                }

                AddPlan(plan);
            }
            else
            {
                // load all tasks, create plans
                foreach (DataServiceMaintenanceTasksTask task in maint.Tasks)
                {
                    DbMaintenancePlan taskPlan = new DbMaintenancePlan(task, timeout, readFromTask);
                    AddPlan(taskPlan);
                }
            }
            // also create maint. plan to do purge
            _purgeAllPlan = new DbPurgeAllPlan(timeout);
        }

        /// <summary>
        /// Assigns the ID and adds the plan under the same lock, so every plan gets its ID before
        /// others can see it in the list.
        /// </summary>
        private int AddPlan(DbMaintenancePlan plan)
        {
            int returnID;
            lock (_plans)
            {
                plan.ID = NextPlanId();
                _plans.Add(plan);
                returnID = plan.ID;
            }
            return returnID;
        }

        /// <summary>
        /// Does nothing until the life-lock countdown has expired or when a full owner refresh
        /// fails. While the lock is held, this host sends a heartbeat if it is the locker.
        /// </summary>
        private void UpdateLifeLock()
        {
            if (!_lifeLockInterval.Expired)
            {
                return;
            }
            
            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            if (!RefreshMaintenanceOwner(true))
            {
                return;
            }

            if (owner.IsLocked)
            {
                if (owner.IsLockerLocalHost)
                {
                    owner.SendHeartbeatUpdate();
                }

                // check for dead host
                TimeSpan deadHostTimeSpan = TimeSpan.FromMinutes(DeadLockHostMinutes);
                // The holder's heartbeat is converted with ToLocalUTC before comparing. Example: a
                // heartbeat 31 minutes old exceeds the 30-minute limit and leads to
                // LockMaintenance(false, true), whichever host holds the lock.
                TimeSpan span = DateTime.UtcNow - RemoteMaintenanceCalc.Instance.ToLocalUTC(owner.LockHostHeartbeat);
                if (span > deadHostTimeSpan)
                {
                    owner.LockMaintenance(false, true);
                }
            }
        }

        /// <summary>
        /// Two-step takeover for a host that is enabled, is not the primary and finds the owner
        /// unlocked. The first pass that sees a late recurring plan sets a trigger time offset per
        /// host name; a later pass after that time checks again and, if a plan is still late, makes
        /// this host primary. Returns true only after BecomePrimary.
        /// </summary>
        private bool ManageMaintenanceOwnership()
        {
            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            // take no action if this host is primary or locked or disabled
            if (owner.IsPrimaryMaintenanceHost || owner.IsLocked || !owner.IsEnabled)
            {
                return false;
            }

            bool bTaskActionTaken = false;
            if (!_maintenanceLate)
            {
                // check if any plans are late
                bool bSchedPlanDue = false;
                lock (_plans)
                {
                    foreach (DbMaintenancePlan plan in _plans)
                    {
                        // Only recurring plans that are due and not already queued or executing
                        // can start a takeover; due one-shot plans are ignored.
                        if (!plan.IsOneShot && plan.IsTimeToRun &&
                            (plan.RunStatus != EPlanRunStatus.Queued &&
                             plan.RunStatus != EPlanRunStatus.Executing &&
                             plan.RunStatus != EPlanRunStatus.ExecutingUploadReportedManually))
                        {
                            bSchedPlanDue = true;
                            break;
                        }
                    }
                }
                
                // some plans do not rely on the manager (session data)
                if (!bSchedPlanDue)
                {
                    return false;
                }

                // find late plan and set up takeover trigger
                if (LatePlanFound())
                {
                    _maintenanceLate = true;
                    // The delay comes from DbMaintenanceOwner.GetTimeOffset for this host's simple
                    // name and is measured in local time, like the later check.
                    _takeoverTriggerTime = DateTime.Now.AddSeconds(DbMaintenanceOwner.GetTimeOffset(Utils.SimpleHostName));
                }
            }
            else
            {
                // check if maintenace is now late
                if (DateTime.Now > _takeoverTriggerTime)
                {
                    // check for late plan again
                    if (LatePlanFound())
                    {
                    // take control of maintenance
                        owner.BecomePrimary(true);
                        bTaskActionTaken = true;
                    }

                    // reset late plan watch
                    _maintenanceLate = false;
                    // The watch is reset after the trigger time passes, whether or not a takeover
                    // happened, so a new late plan restarts the first step.
                    _takeoverTriggerTime = DateTime.MaxValue;
                    _uninitLatePlanTime = DateTime.MaxValue;
                }
            }
            return bTaskActionTaken;
        }

        /// <summary>
        /// A due recurring plan is late when more than one minute has passed since its last
        /// attempt. Example: a last attempt at 10:00 UTC after ToLocalUTC, checked at 10:01:30 UTC,
        /// counts as late.
        /// </summary>
        private bool LatePlanFound()
        {
            lock (_plans)
            {
                DateTime checkTime;
                bool bUninit;
                DateTime latePlanTime;
                foreach (DbMaintenancePlan plan in _plans)
                {
                    if (!plan.IsOneShot && plan.IsTimeToRun)
                    {
                        // check if this would cause the host to take over
                        bUninit = false;
                        // A plan never attempted has no time of its own, so the first sighting
                        // starts a local UTC clock and returns false at once without checking the
                        // remaining plans; later calls measure from that clock until the watch is
                        // reset.
                        if (DbMaintenanceInfo.IsUninitialized(plan.LastAttemptTime))
                        {
                            if (_uninitLatePlanTime == DateTime.MaxValue)
                            {
                                _uninitLatePlanTime = DateTime.UtcNow;
                                return false;
                            }
                            checkTime = _uninitLatePlanTime;
                            bUninit = true;
                        }
                        else
                        {
                            checkTime = plan.LastAttemptTime;
                        }
                        
                        // convert interval to local for comparison
                        latePlanTime = bUninit ? checkTime : RemoteMaintenanceCalc.Instance.ToLocalUTC(checkTime);
                        latePlanTime = latePlanTime.AddMinutes(1); // increase so takeover host has first opportunity
                        // check if plan is late
                        if (DateTime.UtcNow > latePlanTime)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first due plan is checked with bLocalHostRunsPlan true; after it, every plan
        /// passes false to the owner checks. A one-shot plan the owner refuses is skipped without a
        /// next-run update, so it stays due; a refused recurring plan still gets new DB information
        /// and a calculated next run time but is not queued.
        /// </summary>
        private void QueueScheduledPlans()
        {
            lock (_plans)
            {
                DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
                bool bLocalHostRunsPlan = true;
                bool bRunPlanHere;
                string sDatabase, sDataSource;
                foreach (DbMaintenancePlan plan in _plans)
                {
                    if (plan.IsTimeToRun)
                    {
                        bRunPlanHere = true;
                        if (plan.IsOneShot)
                        {
                            // override 'canRunNow' result only if host is unlocked
                            // allow only one one-shot plan to run per host
                            if (owner.CanRunOneShotMaintenance(bLocalHostRunsPlan))
                            {
                                // run the plan
                            }
                            else
                            {
                                bLocalHostRunsPlan = false;
                                continue;
                            }
                        }
                        else
                        {
                            if (!owner.CanRunScheduledMaintenance(bLocalHostRunsPlan))
                            {
                                bRunPlanHere = false;
                            }
                        }

                        bLocalHostRunsPlan = false;
                        GetDatabaseDatasource(out sDatabase, out sDataSource);
                        
                        // The data source and catalog are taken again from the settings for every
                        // due plan.
                        plan.UpdateDBInformation(sDataSource, sDatabase);
                        plan.CalculateNextRunTime();
                        if (bRunPlanHere)
                        {
                            // Queued as a copy so that running status lives on the tracker's copy,
                            // not on the schedule entry in _plans.
                            plan.UpdateNextRunTime();
                            // run on a new thread and allow concurrency
                            QueuePlanForExecution(plan, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// bConnected tells Execute whether to do anything at all. When the owner state is
        /// available, the owner decides; otherwise only an explicitly disabled maintenance setting
        /// stops plans, and missing settings allow them.
        /// </summary>
        private bool CanRunPlans(out bool bConnected)
        {
            bConnected = HaveValidConnectionString();
            if (!bConnected)
            {
                return false;
            }

            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            if (RefreshMaintenanceOwner(false))
            {
                return owner.CanRunScheduledMaintenance(false);
            }
            
            DataServiceMaintenance maint = GetMaintenanceSettings();
            if (maint != null && !maint.Enable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires the system database setup flag and a non-empty connection string that contains
        /// both the data source and catalog keys. Example: "Data Source=a;Initial Catalog=b"
        /// passes, while "Server=a;Database=b" fails because the plain builder does not map
        /// synonyms. A malformed string makes the builder throw instead of returning false.
        /// </summary>
        private bool HaveValidConnectionString()
        {
            if (!_serviceProperties.DataServiceOptions.Settings.SystemDbIsSetup)
            {
                return false;
            }

            DataServiceDatabase dbSettings = GetDatabaseSettings();
            if (dbSettings == null || dbSettings.ConnectionString == null ||
                String.IsNullOrEmpty(dbSettings.ConnectionString.Value))
            {
                return false;
            }

            System.Data.Common.DbConnectionStringBuilder builder =
                new System.Data.Common.DbConnectionStringBuilder();
            builder.ConnectionString = dbSettings.ConnectionString.Value;
            if (!builder.ContainsKey(DataSourceTitle) || !builder.ContainsKey(CatalogTitle))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// A partial refresh reuses an earlier refresh when one has happened; a full refresh always
        /// asks the owner again.
        /// </summary>
        private bool RefreshMaintenanceOwner(bool doFullRefresh)
        {
            DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
            if (!doFullRefresh && owner.WasRefreshed)
            {
                return true;
            }

            return owner.Refresh();
        }

        /// <summary>
        /// The field default FirstRun applies until Start or RefreshVersionUpdates sets a mode.
        /// ConnectionChanged moves to NewDatabase on the next pass, and NewDatabase moves to Normal
        /// when the update helper's reloads complete or expire.
        /// </summary>
        private enum ERunMode { FirstRun=0, Normal, ConnectionChanged, NewDatabase};
        /// <summary>
        /// IDs start just above int.MinValue. Example: with the counter at int.MaxValue - 2 the
        /// call returns int.MaxValue - 1; the next call resets the counter to the sentinel plus one
        /// and returns the sentinel plus two, so the sentinel is skipped.
        /// </summary>
        private int NextPlanId()
        {
            int nextId;
            lock (_idLock)
            {
                if (_nextPlanId >= int.MaxValue - 1)
                {
                    _nextPlanId = DbMaintenanceInfo.UninitializedId + 1;
                }
                _nextPlanId++;
                nextId = _nextPlanId;
            }
            return nextId;
        }

        /// <summary>
        /// Builds a one-shot plan with a fresh ID and the data source and catalog from the current
        /// settings.
        /// </summary>
        private DbMaintenancePlan PreparePlan(EMaintenanceTypes planType)
        {
            DbMaintenancePlan plan = new DbMaintenancePlan();
            plan.ID = NextPlanId();
            plan.IsOneShot = true;
            plan.PlanType = planType;

            string database, dataSource;
            GetDatabaseDatasource(out database, out dataSource);
            plan.UpdateDBInformation(dataSource, database);
            return plan;
        }

        /// <summary>
        /// May return null when the service options have no maintenance section; callers check for
        /// that.
        /// </summary>
        private DataServiceMaintenance GetMaintenanceSettings()
        {
            XmlDataService options = _serviceProperties.DataServiceOptions;
            return options.Maintenance;
        }

        /// <summary>
        /// FirstRun and ConnectionChanged also reset the update helper so its updates start over;
        /// ConnectionChanged additionally sets the refresh event so the next pass reloads plans
        /// straight away.
        /// </summary>
        private void SetRunMode(ERunMode mode)
        {
            _runMode = mode;
            switch (mode)
            {
                case ERunMode.FirstRun:
                    _monitorThread.SyncroTimeout = TimeSpan.FromSeconds(FirstRunSecs);
                    _updateHelper.Reset();
                    break;

                case ERunMode.ConnectionChanged:
                    _monitorThread.SyncroTimeout = TimeSpan.FromSeconds(NewDbRunSecs);
                    _updateHelper.Reset();
                    // run now to support legacy upload maintenance plan
                    _planRefreshEvent.Set();
                    break;

                case ERunMode.NewDatabase:
                    _monitorThread.SyncroTimeout = TimeSpan.FromSeconds(NewDbRunSecs);
                    break;

                case ERunMode.Normal:
                    _monitorThread.SyncroTimeout = TimeSpan.FromSeconds(NormalRunSecs);
                    break;
            }
        }

        /// <summary>
        /// A ConnectionChanged pass only switches to NewDatabase and skips the updates until the
        /// next pass. Later passes run the update helper until its updates complete or its retries
        /// run out.
        /// </summary>
        private void ProcessDatabaseUpdates()
        {
            if (_runMode == ERunMode.ConnectionChanged)
            {
                SetRunMode(ERunMode.NewDatabase);
                return;
            }

            else if (_runMode == ERunMode.NewDatabase &&
                (_updateHelper.ReloadComplete || _updateHelper.ReloadsExpired))
            {
                SetRunMode(ERunMode.Normal);
            }

            // fallen into 'normal' mode without changing to 'new db' ?
            else if (_runMode == ERunMode.Normal && 
                !_updateHelper.ReloadComplete && !_updateHelper.ReloadsExpired)
            {
                SetRunMode(ERunMode.NewDatabase);
            }

            // perform updates 
            if (!_updateHelper.UpdatesComplete && !_updateHelper.RetriesExpired)
            {
                _updateHelper.Execute();
                // A bad connection drops back to the 60-second period; the next pass returns to
                // NewDatabase while reloads are still pending.
                if (_updateHelper.HasBadConnection)
                {
                    SetRunMode(ERunMode.Normal);
                }
            }
        }

        /// <summary>
        /// Static, so it reads ServiceProperties.Instance directly rather than the instance field.
        /// </summary>
        private static DataServiceDatabase GetDatabaseSettings()
        {
            XmlDataService dds = ServiceProperties.Instance.DataServiceOptions;
            return dds.Database;
        }

        /// <summary>
        /// Returns empty strings when there are no database settings or no connection string. For a
        /// non-empty string both keys must be present, because the builder's indexer throws for a
        /// missing key. The data source passes through SqlDSNameHelper.FullName before being
        /// returned.
        /// </summary>
        private static void GetDatabaseDatasource(out string sDatabase, out string sDatasource)
        {
            // MISSION: get the database/datasource values
            sDatabase = string.Empty;
            sDatasource = string.Empty;

            System.Data.Common.DbConnectionStringBuilder builder =
                new System.Data.Common.DbConnectionStringBuilder();
            DataServiceDatabase dds = GetDatabaseSettings();
            if (dds == null || dds.ConnectionString == null)
            {
                return;
            }
            builder.ConnectionString = dds.ConnectionString.Value;
            if (String.IsNullOrEmpty(builder.ConnectionString))
            {
                return;
            }
            sDatabase = builder[CatalogTitle].ToString();
            SqlDSNameHelper dsNameHelper = new SqlDSNameHelper();
            dsNameHelper.FullName = builder[DataSourceTitle].ToString();
            sDatasource = dsNameHelper.FullName;
        }
        #endregion

        #region private members
         
        #region The maintenance thread control members
         // Set up the monitor thread
        private TemplateThread _monitorThread = null; 

        // Set up the worker thread
        private TemplateThread _workerThread = null;
        /// <summary>
        /// Replaced by Reset and set to null by Shutdown.
        /// </summary>
        private DbMaintenanceWorker _worker = null;
        /// <summary>
        /// Countdown checked by UpdateLifeLock; created in Initialize.
        /// </summary>
        private CountdownInterval _lifeLockInterval;
        private readonly ServiceProperties _serviceProperties = ServiceProperties.Instance;

        /// <summary>
        /// The current schedule, rebuilt by every LoadMaintenancePlans call and guarded by
        /// lock(_plans).
        /// </summary>
        private List<DbMaintenancePlan> _plans = null;
        /// <summary>
        /// Null until the first successful plan load.
        /// </summary>
        private DbPurgeAllPlan _purgeAllPlan = null;
        /// <summary>
        /// Trackers for queued, running and recently finished plans, guarded by _rwPlanLock and
        /// pruned by DequeueCompletePlans.
        /// </summary>
        private List<PlanTracker> _executingPlans = null;
        private ReaderWriterLock _rwPlanLock = null;
        private AutoResetEvent _planRefreshEvent = null;
        private AutoResetEvent _runImmediateEvent = null;

        
        /// <summary>
        /// Guarded by _idLock and advanced only through NextPlanId.
        /// </summary>
        private int _nextPlanId = int.MinValue;
        private object _idLock = new object();
        private static readonly DbMaintenanceManager _instance;

        // response to external condition flags
        private DbUpdateHelper _updateHelper = null;

        // response to internal condition flags
        private bool _bNeedReset = false;
        /// <summary>
        /// Read and cleared by the Execute pass that handles the refresh event.
        /// </summary>
        private bool _bReadMaintenanceTask = false;
        /// <summary>
        /// Takeover watch state; the MaxValue dates mean that no trigger or uninitialized-plan
        /// clock is running.
        /// </summary>
        private bool _maintenanceLate = false;
        private DateTime _takeoverTriggerTime;
        private DateTime _uninitLatePlanTime;
        /// <summary>
        /// Set once the first full owner refresh in Execute succeeds.
        /// </summary>
        private bool _ownerLoaded = false;

        private ERunMode _runMode;

        /// <summary>
        /// Worker run time after which Execute requests a worker reset.
        /// </summary>
        private static readonly TimeSpan MaxWorkTime = TimeSpan.FromHours(23);
        #endregion

        #endregion

    }

    
    /// <summary>
    /// Wraps one plan in the execution queue; status reads and writes go straight to the plan, and
    /// a tracker without a plan reports Unknown and is always removable.
    /// </summary>
    internal class PlanTracker
    {
        private DbMaintenancePlan _plan = null;
        public DbMaintenancePlan Plan
        {
            get { return _plan; }
            set { _plan = value; }
        }
        
        public EPlanRunStatus RunStatus
        {
            get { 
                if (_plan != null)
                {
                    return _plan.RunStatus;
                }
                return EPlanRunStatus.Unknown;
            }
            set
            {
                if (_plan != null)
                {
                    _plan.RunStatus = value;
                }
            }
        }

        /// <summary>
        /// True only in Executing state; queued plans do not count.
        /// </summary>
        public bool IsRunning
        {
            get { 
                if (_plan == null) {
                    return false;
                }
                return (_plan.RunStatus == EPlanRunStatus.Executing);
            }
        }

        /// <summary>
        /// A finished plan stays visible to the status queries for five minutes, measured in local
        /// time from CompleteTime. Example: completed at 10:00, the tracker is kept at 10:04 and
        /// removable at 10:06.
        /// </summary>
        public bool CanRemove
        {
            get
            {
                if (_plan == null)
                {
                    return true;
                }
                if (_plan.RunStatus == EPlanRunStatus.Complete ||
                    _plan.RunStatus == EPlanRunStatus.Reported)
                {
                    TimeSpan compSpan = DateTime.Now - _plan.CompleteTime;
                    if (compSpan > TimeSpan.FromMinutes(5))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Leaves the plan null, so RunStatus reports Unknown and CanRemove is true.
        /// </summary>
        public PlanTracker()
        {

        }

        /// <summary>
        /// With bMakeCopy the tracker works on a copy made by the plan's copy constructor, so
        /// marking it Queued and later status changes leave the original untouched.
        /// </summary>
        public PlanTracker(DbMaintenancePlan plan, bool bMakeCopy)
        {
            if (bMakeCopy)
            {
                _plan = new DbMaintenancePlan(plan);
            }
            else
            {
                _plan = plan;
            }
            if (_plan != null)
            {
                _plan.RunStatus = EPlanRunStatus.Queued;
            }
        }

    }
}
