/*
 * Runs database maintenance plans (backup, backup-then-delete, purge, restore) one at a time on a
 * worker thread. QueuePlan marks a plan queued and sends it through a message queue, and
 * Initialize registers that queue's signal with the thread context. Each Execute call takes one
 * plan, checks the maintenance owner lock, dispatches to the matching Perform method and logs the
 * start and the completion. A plan refused because the lock is taken stays in m_readyPlan and is
 * retried on a later Execute instead of being received again. The start time and error text are
 * shared with other threads through m_propLock, which backs ElapsedRunTime and ErrorMessage.
 */
using System;
using Seagull.Framework.Threading;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A worker thread responsible for processing maintenance plans.
    /// </summary>
    class DbMaintenanceWorker : IThreadWorker
    {

        /// <summary>
        /// Plans sent by QueuePlan wait here until Execute receives them; Reset and Shutdown
        /// discard any that are still pending.
        /// </summary>
        ThreadMessageQueue<DbMaintenancePlan> m_messages = new ThreadMessageQueue<DbMaintenancePlan>();
        /// <summary>
        /// Holds the plan being run, or one held over because the maintenance lock was taken; it is
        /// null when the worker is idle.
        /// </summary>
        DbMaintenancePlan m_readyPlan;
        /// <summary>
        /// Execute stamps this when a plan starts and sets it back to the uninitialized marker in
        /// its finally block, so it holds a real time only while a plan runs.
        /// </summary>
        DateTime m_startTime = DbMaintenanceInfo.UninitializedTime;
        string m_sError = string.Empty;

        /// <summary>
        /// Guards m_startTime and m_sError, which the worker thread writes while other threads read
        /// them through the properties.
        /// </summary>
        object m_propLock = new object();
        public TimeSpan ElapsedRunTime
        {
            get
            {
                TimeSpan ts;

                lock (m_propLock)
                {
                    // An idle worker reports zero; otherwise the result is the time since the
                    // current plan started, e.g. a start at 10:00:00 read at 10:00:45 gives 45
                    // seconds.
                    if (DbMaintenanceInfo.IsUninitialized(m_startTime))
                        ts = TimeSpan.Zero;
                    else
                        ts = DateTime.Now - m_startTime;
                }
                return ts;
            }
        }

        /// <summary>
        /// Execute clears this at each plan start, Reset clears it, and OnException fills it.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                string s;
                lock (m_propLock) { s = m_sError; }
                return s;
            }
            set
            {
                lock (m_propLock) { m_sError = value; }
            }
        }


        // Asynchronous attempt to queue a "Clean Up Now" plan
        public void QueuePlan(DbMaintenancePlan plan)
        {
            // Update the status so users seeing it reflected in the UI
            plan.RunStatus = EPlanRunStatus.QueuedForExecution;
            // Enqueue a plan for execution
            m_messages.Send(plan);
        }

        public bool NeedsReset
        {
            get { return false; }
        }

        public bool Initialize(TemplateThread context)
        {
            // Registers the queue's MessageAvailable handle with the context so the thread can
            // wait on incoming plans.
            context.AddWaitHandle(m_messages.MessageAvailable, false);
            return true;
        }

        public bool Execute(TemplateThread context)
        {
            // bNewPlan separates a freshly received plan from one held over after a lock refusal;
            // bLocked decides in the finally block whether the plan is kept.
            bool bNewPlan = false;
            bool bLocked = false;

            // Receive only when nothing is held over, so a held plan is retried before any newly
            // queued one.
            if (m_readyPlan == null)
            {
                m_readyPlan = m_messages.Receive();
                bNewPlan = true;
            }

            // Nothing is queued, so there is no work on this pass.
            if (m_readyPlan == null)
                return true;

            DateTime dtStarted = DateTime.Now;
            // The previous error is cleared and the start is stamped under the lock, so readers of
            // ElapsedRunTime and ErrorMessage see the two change together.
            lock (m_propLock)
            {
                m_sError = string.Empty;
                m_startTime = dtStarted;
            }
            try
            {
                bool bPassed = true;

                // Record the attempt time of a newly received scheduled plan
                if (bNewPlan && !m_readyPlan.IsOneShot)
                {
                    // Only scheduled plans, and only on first receipt, get an attempt time; it is
                    // converted to remote UTC and written back through UpdateLastAttemptTime, so a
                    // retried plan keeps its first attempt time.
                    m_readyPlan.LastAttemptTime =
                        RemoteMaintenanceCalc.Instance.ToRemoteUTC(DateTime.UtcNow);
                    m_readyPlan.UpdateLastAttemptTime();
                }

                DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
                // Refresh runs before IsLocked is read, so the decision uses current ownership.
                owner.Refresh();
                bLocked = owner.IsLocked;

                // Returning here still runs the finally block, but with bLocked true the plan
                // stays in m_readyPlan with its status left as it was, to be tried again on the
                // next Execute.
                if (bLocked)
                    return true; // We already know that we can't do this, don't bother doing it

                // Ok, we are setup to run this, indicate we are running.
                if (bNewPlan)
                {
                    // Only a newly received plan has its error cleared and is marked Running.
                    m_readyPlan.ErrorMessage = string.Empty;
                    m_readyPlan.RunStatus = EPlanRunStatus.Running;
                }

                // log the start of the maintenance operation
                LogStartMessage(dtStarted);

                // Perform the actual DB maintenance here
                if (   m_readyPlan.IsBackup)
                   bPassed = PerformBackup(m_readyPlan);
                else if (m_readyPlan.IsBackupAndDelete)
                    bPassed = PerformBackupDelete(m_readyPlan);
                else if (m_readyPlan.IsPurge)
                    bPassed = PerformPurge(m_readyPlan);
                else if (m_readyPlan.PlanType == EMaintenanceTypes.Restore)
                    bPassed = PerformRestore(m_readyPlan, false);

               // Passed feeds LogCompletedMessage; if none of the branches above matched, bPassed
               // keeps its initial true.
               m_readyPlan.Passed = bPassed;

               // Last Success values are important for the UI so they know what was recently done so that they can guide
               // the user on when to do the next operation.
               // Upate the DataBase with the new Last Success attributes.
               if (!m_readyPlan.IsOneShot)
               {
                   // Scheduled plans store the outcome as their last success values; one-shot
                   // plans do not.
                   m_readyPlan.UpdateLastSuccessValues(bPassed);
               }

                LogCompletedMessage(m_readyPlan);
            }
            catch (Exception ex)
            {
                // Exceptions from the attempt-time update, the lock refresh or the Perform methods
                // land here; the plan's error gets the composite exception text and the failure is
                // traced.
                m_readyPlan.ErrorMessage = DataServiceTrace.ExceptionCompositeMessage(ex);
                DataServiceTrace.TraceError(MsgNum.IDS_MAINTENANCETASKFAIL, BtStrings.IDS_MAINTENANCETASKFAIL, ex);
                
                // Last Success values are important for the UI so they know what was recently done so that they can guide
                // the user on when to do the next operation.
                // Upate the DataBase with the new Last Success attributes.
                if (!m_readyPlan.IsOneShot)
                {
                    // A scheduled plan records a failed outcome in the database.
                    m_readyPlan.UpdateLastSuccessValues(false);
                }

                // A failed restore calls PerformRestore again with ResetMultiUserMode set, and its
                // return value is ignored.
                if (m_readyPlan.PlanType == EMaintenanceTypes.Restore)
                    PerformRestore(m_readyPlan, true);
            }
            finally
            {
                // A plan that ran or threw is marked NotRunning and released; a lock-blocked plan
                // is kept for the next pass.
                if (m_readyPlan != null && !bLocked)
                {
                    m_readyPlan.RunStatus = EPlanRunStatus.NotRunning;
                    m_readyPlan = null;
                }
                lock (m_propLock)
                {
                    // Setting the uninitialized marker back makes ElapsedRunTime report zero
                    // between plans.
                    m_startTime = DbMaintenanceInfo.UninitializedTime;
                }
            }

            return true;
        }

        public bool Reset(TemplateThread context)
        {
            // Drops the last error and every queued plan; a plan held in m_readyPlan is left in
            // place.
            ErrorMessage = string.Empty;
            m_messages.Clear();
            return false;
        }

        public bool Shutdown(TemplateThread context)
        {
            // Queued plans are discarded without being run.
            m_messages.Clear();
            return false;
        }

        public void OnException(Exception ex)
        {
            // The composite exception text is stored through the locked setter so ErrorMessage
            // readers see it, and the failure is traced.
            ErrorMessage = DataServiceTrace.ExceptionCompositeMessage(ex);
            DataServiceTrace.TraceError(MsgNum.IDS_MAINTENANCETASKFAIL, BtStrings.IDS_MAINTENANCETASKFAIL, ex);
        }

        private bool PerformPurge(DbMaintenancePlan plan)
        {
            // PurgeStampsAndDocuments plans map to the command type of the same name; every other
            // purge plan becomes PurgeDesigns.
            DbMaintenanceCommand cmd = new DbMaintenanceCommand((plan.PlanType == EMaintenanceTypes.PurgeStampsAndDocuments) ?
                                                    DbMaintenanceCommandType.PurgeStampsAndDocuments :
                                                    DbMaintenanceCommandType.PurgeDesigns);
            
            // Only design purges take the categories and the age filter given by StaleCount in
            // StaleUnits.
            if (plan.PlanType != EMaintenanceTypes.PurgeStampsAndDocuments)
            {
                cmd.Categories = plan.Categories;
                cmd.OlderThan = plan.StaleCount;
                cmd.OlderThanUnits = plan.StaleUnits;
            }

            bool bSuccess = cmd.Execute();
            // Caches are cleared whether or not the purge succeeded.
            DataServiceSingleton.ClearAllCaches();
            // If this is a purge, shutdown all adapter and browse managers to force them to disconnect
            // in order to free subscription seats. Also cause the configuration engine to reload from
            // it's database, so the designs that were purged show up as expected.
            if (bSuccess && plan.PlanType == EMaintenanceTypes.PurgeStampsAndDocuments)
            {
                SDSNotifier notifirr = SDSNotifier.Instance;
                notifirr.NotifyClients(SDSClientNotifyTask.ShutDown);
            }

            // A lock failure sets the plan's error to a message naming the host that holds the
            // lock.
            if (!bSuccess && cmd.IsLockFailure)
                plan.ErrorMessage = string.Format(BtStrings.IDS_ERR_MAINTENANCE_RUNNING, cmd.LockHost);

            return bSuccess;
        }


        private bool PerformBackup(DbMaintenancePlan plan)
        {
            // Without a backup device no command is built; the failure is traced and the plan
            // counts as failed.
            if ( string.IsNullOrEmpty(plan.BackupDevice) )
            {
                DataServiceTrace.TraceError(MsgNum.IDS_SERVICES_MAINTENANCE_BACKUPFAIL, "BarTender System Maintenance", BtStrings.IDS_NULL_BACKUP_FILE);
                return false;
            }

            DbMaintenanceCommand cmd = new DbMaintenanceCommand(DbMaintenanceCommandType.Backup);
            DbProviderProperties prop = DbProviderProperties.Instance;

            // The connection string is assigned first, so a database name it carries wins;
            // otherwise the plan's DbName is used, then the provider default.
            cmd.AssignConnectionString(plan.ConnectionString);

            if (string.IsNullOrEmpty(cmd.DatabaseName))
                cmd.DatabaseName = string.IsNullOrEmpty(plan.DbName) ? prop.DatabaseName : plan.DbName;

            cmd.DeviceName = plan.BackupDevice;
            cmd.IsDifferential = plan.Differential;
            cmd.IsTape = plan.UseTape;
            // FileSerialized is forced off for one-shot plans; scheduled plans follow the plan
            // setting.
            cmd.FileSerialized = plan.IsOneShot ? false : plan.FilesSerialized;

            bool bSuccess = cmd.Execute();
            if (!bSuccess && cmd.IsLockFailure)
                plan.ErrorMessage = string.Format(BtStrings.IDS_ERR_MAINTENANCE_RUNNING, cmd.LockHost);

            return bSuccess;
        }


        private bool PerformBackupDelete(DbMaintenancePlan plan)
        {
            if ( string.IsNullOrEmpty(plan.BackupDevice) )
            {
                DataServiceTrace.TraceError(MsgNum.IDS_SERVICES_MAINTENANCE_BACKUPFAIL, "BarTender System Maintenance", BtStrings.IDS_NULL_BACKUP_FILE);
                return false;
            }

            DbMaintenanceCommand cmd = new DbMaintenanceCommand(DbMaintenanceCommandType.BackupDelete);
            DbProviderProperties prop = DbProviderProperties.Instance;

            cmd.AssignConnectionString(plan.ConnectionString);

            // Uses the same database-name fallback as PerformBackup.
            if (string.IsNullOrEmpty(cmd.DatabaseName))
                cmd.DatabaseName = string.IsNullOrEmpty(plan.DbName) ? prop.DatabaseName : plan.DbName;

            cmd.DeviceName = plan.BackupDevice;
            cmd.IsDifferential = plan.Differential;
            cmd.IsTape = plan.UseTape;
            cmd.FileSerialized = plan.IsOneShot ? false : plan.FilesSerialized;
            // Beyond the backup settings, the delete step gets the categories and the age filter.
            cmd.Categories = plan.Categories;
            cmd.OlderThan  = plan.StaleCount;
            cmd.OlderThanUnits  = plan.StaleUnits;

            bool bSuccess = cmd.Execute();

            if (!bSuccess && cmd.IsLockFailure)
                plan.ErrorMessage = string.Format(BtStrings.IDS_ERR_MAINTENANCE_RUNNING, cmd.LockHost);

            // Caches are cleared after the command, whatever its outcome.
            DataServiceSingleton.ClearAllCaches();
            return bSuccess;
        }


        private bool PerformRestore(DbMaintenancePlan plan, bool bIsResetMultiUser)
        {
            if (string.IsNullOrEmpty(plan.BackupDevice))
            {
                DataServiceTrace.TraceError(MsgNum.IDS_SERVICES_MAINTENANCE_RESTOREFAIL, 
                    "BarTender System Maintenance", BtStrings.IDS_NULL_BACKUP_FILE);
                return false;
            }

            DbRestoreCommand cmd = new DbRestoreCommand();
            DbProviderProperties prop = DbProviderProperties.Instance;
            // The restore target is always the provider's configured database, not the plan's
            // DbName or connection string.
            cmd.DatabaseName = prop.DatabaseName;
            cmd.DeviceName = plan.BackupDevice;
            // This is true only for the retry in Execute's catch block.
            cmd.ResetMultiUserMode = bIsResetMultiUser;

            return cmd.Execute();
        }

        private void LogStartMessage(DateTime dtStart)
        {
            // Tracing errors are swallowed, so a logging fault cannot send the plan into Execute's
            // failure path.
            try
            {
                string s = string.Format(BtStrings.IDS_MAINTENANCE_STARTED, dtStart.ToLongDateString() + " " + dtStart.ToLongTimeString());
                DataServiceTrace.TraceInformation(MsgNum.IDS_SERVICES_MAINTENANCESTART, "BarTender System Maintenance", s);
            }
            catch (Exception) { }
        }

        private void LogCompletedMessage(DbMaintenancePlan plan)
        {
            try
            {
                DateTime dtCompleted = DateTime.Now;
                string s = string.Empty;
                string completionMessage = string.Empty;
                string detail = string.Empty;
                MsgNum num;

                // A passed plan logs a type-specific success entry and then a completion entry; a
                // failed plan logs a single warning.
                if (plan.Passed)
                {
                    // This default message number is kept for plan types the switch does not list,
                    // which also leave s empty.
                    num = MsgNum.IDS_SERVICES_MAINTENANCE_BACKUPDONE;
                    switch (plan.PlanType)
                    {
                        case EMaintenanceTypes.Backup:
                            s = string.Format(BtStrings.IDS_BACKUP_SUCCESS, plan.DbName, plan.DbSource, plan.FileLocation);
                            num = MsgNum.IDS_SERVICES_MAINTENANCE_BACKUPDONE;
                            break;

                        case EMaintenanceTypes.BackupThenDelete:
                            s = string.Format(BtStrings.IDS_BACKUP_SUCCESS, plan.DbName, plan.DbSource,
                                 (plan.FileLocation + "\r\n" + string.Format(BtStrings.IDS_DELETE_OLDER_COMPLETE,
                                 plan.StaleCount, plan.GetStaleUnitsString(), plan.DbName, plan.DbSource)));
                            // detail is filled only for the two delete-type plans and is placed in
                            // the completion message below.
                            detail = string.Format(BtStrings.IDS_MAINTENANCE_DETAIL_MSG,
                                plan.StaleCount, plan.GetStaleUnitsString(), BtStrings.IDS_ARCHIVED_AND_DELETED);
                            num = MsgNum.IDS_SERVICES_MAINTENANCE_BACKUPDELETEDONE;
                            break;

                        case EMaintenanceTypes.DeleteRecords:
                            s = string.Format(BtStrings.IDS_DELETE_OLDER_COMPLETE, plan.StaleCount, plan.GetStaleUnitsString(), plan.DbName, plan.DbSource);
                            detail = string.Format(BtStrings.IDS_MAINTENANCE_DETAIL_MSG,
                                plan.StaleCount, plan.GetStaleUnitsString(), BtStrings.IDS_DELETED);
                            num = MsgNum.IDS_SERVICES_MAINTENANCE_DELETEDONE;
                            break;

                        case EMaintenanceTypes.PurgeStampsAndDocuments:
                            s = string.Format(BtStrings.IDS_PURGE_COMPLETE, plan.DbName, plan.DbSource);
                            num = MsgNum.IDS_SERVICES_MAINTENANCE_PURGEDONE;
                            break;

                        case EMaintenanceTypes.Restore:
                            s = string.Format(BtStrings.IDS_RESTORE_SUCCESS, plan.DbName, plan.DbSource, plan.FileLocation);
                            num = MsgNum.IDS_SERVICES_MAINTENANCE_RESTOREDONE;
                            break;
                    }

                    DataServiceTrace.TraceInformation(num, "BarTender System Maintenance", s);
                    // Pauses the worker thread for one second between the type-specific entry and
                    // the completion entry.
                    System.Threading.Thread.Sleep(1000);
                    completionMessage = string.Format(BtStrings.IDS_MAINTENANCE_COMPLETE, dtCompleted.ToLongDateString() + " " + dtCompleted.ToLongTimeString(), detail);
                    DataServiceTrace.TraceInformation(MsgNum.IDS_SERVICES_MAINTENANCECOMPLETED, "BarTender System Maintenance", completionMessage);
                }
                else
                {
                    // Gives the task name used in the warning; unlisted plan types leave it empty.
                    string sTask = string.Empty;
                    switch (plan.PlanType)
                    {
                        case EMaintenanceTypes.Backup: sTask = BtStrings.IDS_BACKUP; break;
                        case EMaintenanceTypes.BackupThenDelete: sTask = BtStrings.IDS_ARCHIVE_DELETE_RECORDS; break;
                        case EMaintenanceTypes.DeleteRecords: sTask = BtStrings.IDS_DELETE_RECORDS; break;
                        case EMaintenanceTypes.PurgeStampsAndDocuments: sTask = BtStrings.IDS_PURGE; break;
                        case EMaintenanceTypes.Restore: sTask = BtStrings.IDS_RESTORE_DB; break;
                    }

                    // The warning carries the plan's ErrorMessage, such as the lock-holder text
                    // set by a Perform method or the exception text set in Execute.
                    completionMessage = string.Format(BtStrings.IDS_MAINTENANCE_OPERATION_STATUS_FAIL_ERROR_TIMESTAMP, sTask, dtCompleted.ToLongDateString() + " " + dtCompleted.ToLongTimeString(), plan.ErrorMessage);
                    DataServiceTrace.TraceWarning(MsgNum.IDS_MAINTENANCECOMPLETED, "BarTender System Maintenance", completionMessage);
                }
            }
            catch (Exception) { }
        }
    }
}
