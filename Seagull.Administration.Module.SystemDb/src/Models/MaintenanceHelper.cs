using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Seagull.BtSystem;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.Client;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.UI;
using Seagull.Framework.Utility;
using Seagull.Security;

namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    ///   Functions used by Maintenance Backup, Restore, Purge
    /// </summary>
    public class MaintenanceHelper
    {
        public enum EOperation
        {
            None,          
            Backup,        
            Restore,       
            Purge,
            RunNow
        }

        private ServiceClientHelper m_helper;
        private EOperation m_operation = EOperation.None;
        private string m_sBackupPath = string.Empty;
        private Exception m_opException = null;

        // time in milliseconds to sleep between tests for backup or restore completed
        private const double cnDefaultSleep = 1000.0;
        private double m_sleepInterval = cnDefaultSleep;           
        private const string cnsBackupFile = "Backup.bak";          
        private string m_opName = string.Empty;

        /// <summary>
        ///   Initialize a new MaintenanceHelper class.
        /// </summary>
        public MaintenanceHelper()
        {
        }

        /// <summary>
        /// Indicates whether the edition supports Backup and Restore
        /// </summary>
        /// <returns></returns>
        public static bool IsRequiredEdition()
        {
            return true;
        }

        /// <summary>
        ///   Backup and Restore require Administer
        /// </summary>
        public static bool HasAdministerPermission(out string permission, out string application)
        {
            var md = Application.OpenForms.Count > 0 ? Application.OpenForms[0].Handle : IntPtr.Zero;
            var isApi = false;
            var hasPermission = SecurityManager.Instance.HasPermission(SecurityPermission.Administer, md, false, out isApi);
            if(!hasPermission)
            {
                permission = SecurityManager.SecurityPermissionText(SecurityPermission.Administer);
                application = SecurityManager.SecurityApplicationText(SecurityApplication.Seagull);
            }
            else
            {
                permission = String.Empty;
                application = String.Empty;
            }
            return hasPermission;
        }

        public ServiceClientHelper ClientHelper
        {
            get { return m_helper; }
            set { m_helper = value; }
        }

        public string BackupPath
        {
            get { return m_sBackupPath; }
            set { m_sBackupPath = value; }
        }

        /// <summary>
        ///   Returns one one of the following:
        /// 
        ///     Backup,
        ///     Restore,
        ///     Purge
        /// </summary>
        public string LastOperation
        {
            get { return m_opName; }
        }


        /// <summary>
        ///   The exception returned by the last operation, if one occurred; otherwise null
        /// </summary>
        public Exception LastException
        {
            get { return m_opException; }
        }


        /// <summary>
        ///   Set the the sleep interval. Generally used for DataService test runs.
        /// </summary>
        /// <value>The sleep interval milliseconds.</value>
        public double SleepIntervalMillisecs
        {
            set { m_sleepInterval = value; }
        }

        /// <summary>
        ///   Executes the <see cref = "EOperation.Backup" /> operation 
        /// </summary>
        public int Backup()
        {
            return RunOperation(EOperation.Backup, BtStrings.IDS_BACKUP);
        }


        /// <summary>
        ///   Executes the <see cref = "EOperation.Restore" /> operation 
        /// </summary>
        public int Restore()
        {
            return RunOperation(EOperation.Restore, BtStrings.IDS_RESTORE);
        }


        /// <summary>
        ///   Executes the <see cref = "EOperation.Purge" /> operation 
        /// </summary>
        public int Purge()
        {
            return RunOperation(EOperation.Purge, BtStrings.IDS_PURGE);
        }

        /// <summary>
        ///   Executes the <see cref = "EOperation.RunNow" /> operation 
        /// </summary>
        public int RunNow(string immediatePlanName)
        {
            return RunOperation(EOperation.RunNow, immediatePlanName);
        }

        /// <summary>
        ///   Executes the operation specified in the argument. 
        /// </summary>
        /// <param name = "op">The op.</param>
        /// <param name = "sOpName">Name of the op.</param>
        /// <returns></returns>
        public int RunOperation(EOperation op, string sOpName)
        {
            // int.MaxValue is the failure result for every early exit; callers and
            // WaitForPlanToComplete treat it as "no plan started".
            const int errResult = int.MaxValue;
            m_operation = op;
            m_opName = sOpName;
            // Initialize connects only when no helper exists yet, so later calls reuse the first
            // connection.
            if(!Initialize())
            {
                return errResult;
            }

            // first determine whether the database is locked for maintenance.
            if(TestMaintenanceRunning(SeagullMessage.MsgNum.MaintenanceLock))
            {
                return errResult;
            }

            var conn = m_helper.DataServiceConnection;
            if(conn == null)
            {
                return errResult;
            }

            var result = errResult;
            switch(m_operation)
            {
                case EOperation.Backup :
                    // The path is resolved before both backup and restore, so an empty or invalid
                    // path falls back to the archive directory; a restore from a missing directory
                    // therefore uses a new time-stamped name.
                    InitializeBackupPath();
                    result = conn.Backup(String.Empty /*configuration*/, m_sBackupPath, false, ref m_opException);
                    break;
                case EOperation.Restore:
                    InitializeBackupPath();
                    result = conn.Restore(m_sBackupPath, ref m_opException);
                    break;
                case EOperation.Purge:
                    result = conn.Purge(ref m_opException);
                    break;
                case EOperation.RunNow:
                    result = conn.RunMaintenanceImmediate(ref m_opException);
                    break;
            }
            // An uninitialized plan id or int.MaxValue means the service never started the plan;
            // the error is logged here and the value is still returned to the caller.
            if(DbMaintenanceInfo.IsUninitializedId(result) || result == int.MaxValue)
            {
                // this happens if there is an exception thrown attempting to 
                // configure the service or we encounter some other error
                // preventing the service from running the maintenance plan
                ShowErrorMessage(sOpName, m_opException);
            }
            return result;
        }


        /// <summary>
        /// Connects to dataservice.
        /// </summary>
        /// <returns></returns>
        public bool ConnectToClientHelper()
        {
            // A new helper replaces any old one; when the connection then fails the helper is
            // cleared, so Initialize will retry.
            m_helper = null;
            m_helper = new ServiceClientHelper();

            // Connecting alone is not enough; the connection also has to return data service
            // options, otherwise it counts as a failure.
            if(!m_helper.Connect() ||
               null == m_helper.DataServiceConnection.GetDataServiceOptions(false, - 1))
            {
                // couldn't connect to the data service on the local or remote machine
                if(StringUtility.EqualInvariantCultureIgnoreCase(m_helper.Host.Name, "localhost"))
                {
                    LogPublisher.Error(
                        (int)SeagullMessage.MsgNum.MaintenanceDataService,
                        SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceDataService),
                        UiHelper.AppName, BtStrings.IDS_DATASERVICE_NAME, Utils.LocalMachineName);
                }
                else
                {
                    LogPublisher.Error(
                        (int)SeagullMessage.MsgNum.MaintenanceDataService,
                        SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceDataService),
                        UiHelper.AppName, BtStrings.IDS_DATASERVICE_NAME, m_helper.Host.GetFullName());
                }
                m_helper = null;
                return false;
            }

            return true;
        }


        /// <summary>
        ///   Gets the current maintenance info.
        /// </summary>
        /// <returns></returns>
        public DbMaintenanceInfo GetCurrentMaintenanceInfo(int runningPlanID)
        {
            if(m_helper == null || m_helper.DataServiceConnection == null)
            {
                return null;
            }

            var conn = m_helper.DataServiceConnection;
            return conn == null ? null : conn.GetQueuedPlanInfo(runningPlanID, ref m_opException);
        }


        /// <summary>
        ///   Gets the maintenance info that is currently configured
        /// </summary>
        /// <returns></returns>
        public DbMaintenanceInfo GetConfiguredMaintenanceInfo()
        {
            // The created object is discarded; the method returns null when there is no
            // connection.
            new DbMaintenanceInfo(); // default ctor always results is DB_ID_UNINITIALIZED
            if (m_helper == null || m_helper.DataServiceConnection == null)
            {
                return null;
            }

            Exception ex = null;
            // Plan id 0 asks for the current scheduled plan, with at most 120 trace rows.
            return m_helper.DataServiceConnection.GetScheduledPlanInfo(
                                        0,          // return info just for the current maintenance plan
                                        120,        // number of trace rows to query
                                        ref ex);
        }

        /// <summary>
        /// Gets the configured plan name.
        /// </summary>
        /// <returns></returns>
        public string GetConfiguredPlanName()
        {
            DbMaintenanceInfo info = new DbMaintenanceInfo();
            if (m_helper == null || m_helper.DataServiceConnection == null)
            {
                return string.Empty;
            }

            Exception ex = null;
            info = m_helper.DataServiceConnection.GetScheduledPlanInfo(
                                        0,          // return info just for the current maintenance plan
                                        120,        // number of trace rows to query
                                        ref ex);
            if(info == null)
            {
                return string.Empty;
            }

            return info.Name;
        }



        /// <summary>
        ///   Determines whether [is plan in process] [the specified info].
        /// </summary>
        /// <returns></returns>
        public bool IsPlanInProcess(int runningPlanID)
        {
            var info = GetCurrentMaintenanceInfo(runningPlanID);
            var running = false;
            if(info != null)
            {
                running = DbMaintenanceInfo.IsInProcess(info.RunStatus);
            }
            return running;
        }

        /// <summary>
        /// Wait in increments while plan is completing.  Return true if the plan runs to completion or false if it was cancelled.
        /// </summary>
        /// <param name="runningPlanID"> The id of the plan running in the DBMaint service.  Is set by the dataservice when the plan is run manually.  For manual operations,
        /// the returned id is set from the ^PlanID entry in the Context</param>
        /// <param name="waitLimit">Maximum amount of time to wait for the plan to complete.</param>
        public bool WaitForPlanToComplete(int runningPlanID, TimeSpan waitLimit)
        {
            // int.MinValue and int.MaxValue mark a plan that was never started, so there is
            // nothing to wait for.
            if (runningPlanID == int.MinValue  ||
                runningPlanID == int.MaxValue)
            {
                return false;
            }
            // With TimeSpan.MaxValue the elapsed time is never advanced, so the loop only ends
            // when the plan is no longer in process.
            bool noTimeOut = waitLimit == TimeSpan.MaxValue;
            double limit = waitLimit.TotalMilliseconds;
            TimeSpan interval = TimeSpan.FromMilliseconds(m_sleepInterval);
            double elapsed = 0.0d;
            // Each pass sleeps first and then checks, so the shortest wait is one interval; with
            // the default 1000 ms and a 5 s limit the plan is checked at most 5 times.
            while (elapsed < limit)
            {
                Thread.Sleep(interval);
                // A plan whose info cannot be read counts as not in process, so a lost connection
                // ends the wait as a success.
                if (!IsPlanInProcess(runningPlanID))
                {
                    return true;
                }
                if (!noTimeOut) 
                { 
                    elapsed += m_sleepInterval; 
                }
            }
            return false;
        }

        /// <summary>
        ///   Determines whether [is maintenance running].
        /// </summary>
        /// <returns></returns>
        public bool TestMaintenanceRunning()
        {
            string ignored;
            return TestMaintenanceRunning(out ignored);
        }


        /// <summary>
        ///   Determines whether [is maintenance running].
        /// </summary>
        public bool TestMaintenanceRunning(out string hostName)
        {
            hostName = string.Empty;

            // The helper is assumed to be set here; calling before a connection exists throws on
            // the null helper.
            var conn = m_helper.DataServiceConnection;
            if(conn == null)
            {
                return false;
            }
            
            Exception ignored = null;
            return conn.IsMaintenanceRunning(out hostName, ref ignored);
        }

        /// <summary>
        /// Tests the maintenance running.
        /// </summary>
        /// <param name="msgNum">The message num.</param>
        /// <returns></returns>
        public bool TestMaintenanceRunning(SeagullMessage.MsgNum msgNum)
        {
            var conn = m_helper.DataServiceConnection;
            if(conn == null)
            {
                return false;
            }

            Exception ignored = null;
            var hostName = string.Empty;
            if(conn.IsMaintenanceRunning(out hostName, ref ignored))
            {
                LogPublisher.Error((int) msgNum, SeagullMessage.GetFormat(msgNum), hostName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the path for backup,restore.  If the directory doesn't exist 
        /// it frefaults to the archive directory in Strings.History for backup.
        /// the default archive directory exists. DataPath also exists during
        /// InitializeDataServices so there is no way for this to be changed
        /// between entering this function and the
        /// exit from this function.
        /// </summary>
        [Localizable(false)]
        public void InitializeBackupPath()
        {
            // An empty path uses the default archive file name "Backup.bak" without a time stamp,
            // so it replaces the previous default backup.
            if(m_sBackupPath.IsNullOrEmpty())
            {
                Utils.GetArchivePath(out m_sBackupPath);
                m_sBackupPath += cnsBackupFile;
            }
            else
            {
                // the directory may exist but we've seen cases
                // where the default archive directory is deleted
                // after DataService was installed later is changed.
                string directory = Path.GetDirectoryName(m_sBackupPath);
                if(!Directory.Exists(directory))
                {
                    var message = SeagullMessage.GetFormat(SeagullMessage.MsgNum.IgnoreInvalidPath);
                    LogPublisher.Error(
                        (int)SeagullMessage.MsgNum.IgnoreInvalidPath, message, directory);

                    // reset the path to where DataService puts the Data directory
                    Utils.GetArchivePath(out m_sBackupPath);
                    m_sBackupPath += cnsBackupFile;

                    // get the path up to the .bak file
                    var sDirectory = Path.GetDirectoryName(m_sBackupPath);

                    // get the file name
                    var fileName = Path.GetFileNameWithoutExtension(m_sBackupPath);

                    // get the extension
                    var extension = Path.GetExtension(m_sBackupPath);

                    // create a time stamp, using the invariant culture, so that
                    // previous backup files are never overwritten
                    var time = string.Format(
                        "{0}", DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss",
                        DateTimeFormatInfo.InvariantInfo));

                    // format the full pathname in the archive directory with the time stamp
                    m_sBackupPath =
                        sDirectory + Path.DirectorySeparatorChar + fileName + time + extension;
                }
            }
        }


        /// <summary>
        /// Shows the status notification.
        /// </summary>
        /// <param name="bCommanded">if set to <c>true</c> [b commanded].</param>
        /// <param name="runningPlanId">The running PLAN id.</param>
        /// <param name="origInfo">The orig info.</param>
        public void ShowStatusNotification
                    (int runningPlanId, bool bCommanded, DbMaintenanceInfo origInfo)
        {
            // there is not a running plan if the service is disabled, so determine the
            // state of the manually configured plan that is in the DBold PlanTable by
            // calling GetCurrentMaintenanceInfo if m_helper is initialized and the data
            // service is enabled (and that is what bCommanded indicates); otherwise we
            // have been provided with the configuration information either from after the
            // plan was started by the data service (running), originally configured when
            // there is no service enabled or the dbmaint service is locked.

            DbMaintenanceInfo info = null;

            // Current plan info is queried only when a command was given and the connection still
            // exists; otherwise the supplied info is used, and the scheduled plan table is the
            // last fallback.
            if(bCommanded && m_helper != null && m_helper.DataServiceConnection != null)
            {
                // either we runNow, lock or unlock the service; either way query the
                // data service for the most current maintenance info
                info = GetCurrentMaintenanceInfo(runningPlanId);
            }
            else if(origInfo != null)
            {
                // use the configuration info we were provided after completing any service
                //	command.
                info = origInfo;
            }
            else
            {
                // one last resort; requery the plan table; this will always provide us
                // with the configuration of the most recently completed plan
                info = GetConfiguredMaintenanceInfo();
            }

            if(info == null)
            {
                // the dataservice was probably cycled by the user after we checked to
                // ensure that DatService was initialized; otherwise we will always return
                // the most recently configured plan information in the PlanTable;
                // extremely rare condition, so don't inform the user
                return;
            }

            // Get the operation the user wanted performed.  It may not be what was 
            // in the service configuration
            switch(m_operation)
            {
                case EOperation.Backup:
                    if(info.Passed)
                    {
                        // backup succeeded
                        LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenanceBackupCompletedUnified,
                                                 SeagullMessage.GetFormat(SeagullMessage.MsgNum.
                                                                              MaintenanceBackupCompletedUnified),
                                                 info.DbName, info.DisplayFriendlyDbSource, info.File);
                        return;
                    }
                    break;
                case EOperation.Restore:
                    if(info.Passed)
                    {
                        LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenanceRestoreCompletedUnified,
                                                 SeagullMessage.GetFormat(SeagullMessage.MsgNum.
                                                                              MaintenanceRestoreCompletedUnified),
                                                 info.DbName, info.DisplayFriendlyDbSource, info.File);
                        return;
                    }
                    break;
                case EOperation.Purge:
                    if(info.Passed)
                    {
                        LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenancePurgeCompletedUnified,
                                                 SeagullMessage.GetFormat(SeagullMessage.MsgNum.
                                                                              MaintenancePurgeCompletedUnified),
                                                 info.DbName, info.DisplayFriendlyDbSource);
                        return;
                    }
                    // A failed purge with an error text gets its own message and returns here; a
                    // failed purge without error text falls through to the general messages below.
                    if (info.ErrorMessage.IsNotNullOrEmpty())
                    {
                            LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenancePurgeFailedUnified,
                                                     SeagullMessage.GetFormat(SeagullMessage.MsgNum.
                                                                                  MaintenancePurgeFailedUnified),
                                                     info.DbName, info.ErrorMessage);
                            return;
                    }
                    break;
            }

            // EOperation.RunNow or a failed operation: we don't want to report the
            // maintenance event with the configured plan name, so determine the name
            // of the plan that we just ran
            if(m_opName.IsNullOrEmpty())
            {
                m_opName = info.Name;
            }
            if(info.Passed)
            {
                LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenanceCompletedUnified
                                         , SeagullMessage.GetFormat(SeagullMessage.MsgNum.
                                                                        MaintenanceCompletedUnified), m_opName);
            }
            else if (info.ErrorMessage.IsNullOrEmpty())
            {
                LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenanceCompleted1,
                                         SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceCompleted1),
                                         m_opName);
            }
            else
            {
                LogPublisher.Information((int)SeagullMessage.MsgNum.MaintenanceCompleted2,
                                         SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceCompleted2),
                                         m_opName, info.ErrorMessage);
            }
        }


        /// <summary>
        ///   Initializes this instance if m_helper is null.
        /// </summary>
        /// <returns></returns>
        private bool Initialize()
        {
            if(m_helper != null)
            {
                return true; // we've already established a valid connection
            }
            return ConnectToClientHelper();
        }


        private void ShowErrorMessage(string sCommand, Exception ex)
        {
            // Bugz 25042: if the data service is disabled in local services, the
            // service manager dialog will pop up a cannot connect message or
            // timed out message, then it calls this function
            if(ex == null || ex is System.Runtime.Remoting.RemotingException)
            {
                LogPublisher.Error(
                    (int)SeagullMessage.MsgNum.MaintenanceBackupRestoreCommand,
                    SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceBackupRestoreCommand), sCommand,
					// Bugz 29525: display Seagull Data Service, NOT DataService.Host
                    BtStrings.IDS_DATASERVICE_NAME, Utils.LocalMachineName);
            }
            else
            {
                // display whatever error the service returned that was not timeout
                // or that we were unable to communicate with the service.
                LogPublisher.Error(
                    (int)SeagullMessage.MsgNum.MaintenanceCompleted2,
                    SeagullMessage.GetFormat(SeagullMessage.MsgNum.MaintenanceCompleted2),
                    sCommand, ex.Message);
            }
        }
    }
}
