/*
 * Backs the administration screens for the system database. It polls a status model and a service
 * client helper, exposes connection, size, logging, cache and maintenance-schedule values as
 * change-notifying properties, and writes edits back to the data service. StartRefreshing runs one
 * pass at once and then repeats it at an interval; a pass does work only while the status model
 * reports Online, refreshing connection and maintenance status each time but loading the
 * user-editable fields only once. A single maintenance task object, _task, is shared: the loaders
 * fill it and copy it into properties, and both Save implementations copy properties back into it,
 * store it in slot 0 and serialize it as the service settings. Backup, restore, purge and run-now
 * go through a maintenance helper, and run-now pauses the periodic maintenance-status poll until
 * it finishes.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Seagull.Administration.Common.Models;
using Seagull.BtSystem;
using Seagull.BtSystem.Client;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.BtSystem.Support;
using Seagull.Framework.Threading;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    /// One instance serves every listed interface, so a caller holding any of them sees the same
    /// fields, the same shared task object and the same background refresh.
    /// </summary>
    public class SystemDbModel : PropertyChangedBase, IConnectionStatusModel, IMaintenanceStatusModel, ISystemDbSetupModel, IMaintenanceSetupModel, INotifyPropertyChanged, IAdminTasksModel, ISystemDbSizeModel
    {
        /// <summary>
        /// Polling periods in milliseconds; GetTaskInterval picks 500 for a server on this machine
        /// and 5000 for a remote one.
        /// </summary>
        private const int LocalInterval = 500;                 // 0.5 seconds
        private const int RemoteInterval = 5000;               // 5 seconds
        /// <summary>
        /// Keys read from the connection string in UpdateConnectionStatus;
        /// DbConnectionStringBuilder matches keys without regard to case, so "Data Source=..." is
        /// found too.
        /// </summary>
        private const string DataSource = "data source";
        private const string InitialCatalog = "initial catalog";
        /// <summary>
        /// Host names that GetServerLocation replaces with this machine's name before asking
        /// whether the SQL Server is local.
        /// </summary>
        private const string LocalHost = "localhost";
        private const string LocalSqlServer = "(local)";
        /// <summary>
        /// Fallback levels for the logging and schedule settings, used when the stored settings
        /// omit a value or when no settings were returned.
        /// </summary>
        private const TraceLevel DefaultSystemDbTraceLevel = TraceLevel.Info;
        private const TraceLevel DefaultEventLogTraceLevel = TraceLevel.Error;
        private const DataServiceMaintenanceTasksTaskFrequencyType DefaultMaintenanceRecurrence = DataServiceMaintenanceTasksTaskFrequencyType.Daily;
        private const DayOfWeek DefaultMaintenanceDayOfWeek = DayOfWeek.Monday;

        /// <summary>
        /// Read once per process and shared by all instances; it replaces "localhost" or "(local)"
        /// in GetServerLocation.
        /// </summary>
        private static readonly string _localMachineName = Dns.GetHostName();
        /// <summary>
        /// Value the service reports for a plan that has never run; UpdateMaintenanceStatus
        /// compares LastRunTime with it and shows null instead.
        /// </summary>
        private readonly DateTime _serviceNullDateTime;

        /// <summary>
        /// Last message settings read by UpdateLogInformation; null when the task carries none.
        /// </summary>
        private MessagesType _logInfo;
        private DataServiceMaintenanceTasksTask _task;
        /// <summary>
        /// Created anew by each StartRefreshing; its token is handed to every refresh pass and to
        /// the run-now chain, and StopRefreshing cancels it.
        /// </summary>
        private CancellationTokenSource _cancelSource;
        /// <summary>
        /// True while a run-now is in progress; UpdateAllStatus then skips UpdateMaintenanceStatus
        /// so the periodic poll does not overwrite the InProgress status set locally.
        /// </summary>
        private bool _suspendMaintenanceStatusUpdates;
        /// <summary>
        /// Set to true after the first Online pass loads the editable fields and never cleared in
        /// this class, so later passes and later restarts do not overwrite unsaved user edits.
        /// </summary>
        private bool _editableDataUpdated;

        /// <summary>
        /// Taken by start/stop, the run-now flag and each update step, so the background passes do
        /// not interleave their property writes.
        /// </summary>
        private readonly object _lock;
        private readonly ServiceClientHelper _clientHelper;
        private readonly RemoteTimeHelper _serverTimeHelper;
        private readonly DateTime _defaultMaintenanceStartTime;
        private readonly MaintenanceHelper _maintenanceHelper;
        private readonly ISystemDbStatusModel _systemDbStatusModel;

        #region AutoNotifyPropertys

        private readonly AutoNotifyProperty<string> _databaseServerName;
        private readonly AutoNotifyProperty<string> _databaseName;
        private readonly AutoNotifyProperty<string> _databaseVersion;
        private readonly AutoNotifyProperty<SystemDatabaseStatus> _systemDatabaseStatus;
        private readonly AutoNotifyProperty<string> _databaseStatusErrorMessage;
        private AutoNotifyProperty<bool> _isRemoteServer;
        private AutoNotifyProperty<bool> _databaseIsSetUp;
        private AutoNotifyProperty<bool> _logToSystemDb;
        private AutoNotifyProperty<bool> _logToEventLog;
        private AutoNotifyProperty<TraceLevel> _systemDbTraceLevel;
        private AutoNotifyProperty<TraceLevel> _eventLogTraceLevel;

        private AutoNotifyProperty<bool> _isCacheEnabled;
        private AutoNotifyProperty<int> _cacheSize;

        private AutoNotifyProperty<DateTime?> _nextRunTime;
        private AutoNotifyProperty<DateTime?> _lastRunTime;
        private AutoNotifyProperty<RunStatus?> _lastRunStatus;
        private AutoNotifyProperty<string> _maintenanceTaskName;
        private AutoNotifyProperty<bool> _isMaintenanceEnabled;
        private AutoNotifyProperty<int> _deleteAfterAge;
        private AutoNotifyProperty<PeriodUnitType> _deleteAfterAgeUnit;
        private AutoNotifyProperty<bool> _archiveDeletedRecords;
        private AutoNotifyProperty<string> _archiveFile;
        private AutoNotifyProperty<bool> _appendDateAndTimeToArchive;
        private AutoNotifyProperty<DataServiceMaintenanceTasksTaskFrequencyType> _recurrence;
        private AutoNotifyProperty<DateTime> _maintenanceStartTime;
        private AutoNotifyProperty<DayOfWeek> _maintenanceDayOfWeek;
        private AutoNotifyProperty<bool> _isStarted;

        private readonly AutoNotifyProperty<bool> _isMaintenanceRunning;
        private readonly AutoNotifyProperty<bool> _isLocalMaintenanceRunning;
        private readonly AutoNotifyProperty<string> _errorMessage;

        #endregion

        /// <summary>
        /// All state is built here; no service call is made until StartRefreshing or a command
        /// runs.
        /// </summary>
        public SystemDbModel(ISystemDbStatusModel systemDbStatusModel)
        {
            _lock = new object();
            _serverTimeHelper = new RemoteTimeHelper();
            _systemDbStatusModel = systemDbStatusModel;
            // DateTime.MaxValue with its fractional second dropped, that is 9999-12-31 23:59:59
            // exactly, so it compares equal to a whole-second "never" value from the service.
            _serviceNullDateTime = new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day,
                DateTime.MaxValue.Hour, DateTime.MaxValue.Minute, DateTime.MaxValue.Second);
            _clientHelper =  new ServiceClientHelper();
            // The maintenance helper works through the same client helper, so the settings and
            // connection it uses match those this model reads and writes.
            _maintenanceHelper = new MaintenanceHelper(){ClientHelper = _clientHelper};
            // Default schedule time of 00:01 on the minimum date, used when no plan is returned or
            // the plan leaves its time unspecified.
            _defaultMaintenanceStartTime = new DateTime(1, 1, 1, 0, 1, 0);

            // Each wrapper gets the property's expression and the NotifyOfPropertyChange callback
            // from PropertyChangedBase, which lets it raise the change under the property's own
            // name.
            _databaseName = new AutoNotifyProperty<string>(() => DatabaseName, NotifyOfPropertyChange);
            _databaseServerName = new AutoNotifyProperty<string>(() => DatabaseServerName, NotifyOfPropertyChange);
            _databaseVersion = new AutoNotifyProperty<string>(() => DatabaseVersion, NotifyOfPropertyChange);

            _systemDatabaseStatus = new AutoNotifyProperty<SystemDatabaseStatus>(() => SystemDatabaseStatus, NotifyOfPropertyChange);
            _databaseStatusErrorMessage = new AutoNotifyProperty<string>(() => DatabaseStatusErrorMessage, NotifyOfPropertyChange);

            _databaseIsSetUp = new AutoNotifyProperty<bool>(() => DatabaseIsSetUp, NotifyOfPropertyChange);
            _isRemoteServer = new AutoNotifyProperty<bool>(() => IsRemoteServer, NotifyOfPropertyChange);

            _nextRunTime = new AutoNotifyProperty<DateTime?>(() => NextRunTime, NotifyOfPropertyChange);
            _lastRunTime = new AutoNotifyProperty<DateTime?>(() => LastRunTime, NotifyOfPropertyChange);
            _lastRunStatus = new AutoNotifyProperty<RunStatus?>(() => LastRunStatus, NotifyOfPropertyChange);
            _maintenanceTaskName = new AutoNotifyProperty<string>(() => MaintenanceTaskName, NotifyOfPropertyChange);
            _errorMessage = new AutoNotifyProperty<string>(() => ErrorMessage, NotifyOfPropertyChange);

            _logToEventLog = new AutoNotifyProperty<bool>(() => LogToEventLog, NotifyOfPropertyChange);
            _logToSystemDb = new AutoNotifyProperty<bool>(() => LogToSystemDb, NotifyOfPropertyChange);
            _eventLogTraceLevel = new AutoNotifyProperty<TraceLevel>(() => EventLogTraceLevel, NotifyOfPropertyChange);
            _systemDbTraceLevel = new AutoNotifyProperty<TraceLevel>(() => SystemDbTraceLevel, NotifyOfPropertyChange);

            _isCacheEnabled = new AutoNotifyProperty<bool>(() => IsCacheEnabled, NotifyOfPropertyChange);
            _cacheSize = new AutoNotifyProperty<int>(() => CacheSize, NotifyOfPropertyChange);

            _isMaintenanceEnabled = new AutoNotifyProperty<bool>(() => IsMaintenanceEnabled, NotifyOfPropertyChange);
            _deleteAfterAge = new AutoNotifyProperty<int>(() => DeleteAfterAge, NotifyOfPropertyChange);
            _deleteAfterAgeUnit = new AutoNotifyProperty<PeriodUnitType>(() => DeleteAfterAgeUnit, NotifyOfPropertyChange);
            _archiveDeletedRecords = new AutoNotifyProperty<bool>(() => ArchiveDeletedRecords, NotifyOfPropertyChange);
            _archiveFile = new AutoNotifyProperty<string>(() => ArchiveFile, NotifyOfPropertyChange);
            _appendDateAndTimeToArchive = new AutoNotifyProperty<bool>(() => AppendDateAndTimeToArchive, NotifyOfPropertyChange);
            _recurrence = new AutoNotifyProperty<DataServiceMaintenanceTasksTaskFrequencyType>(() => MaintenanceRecurrence, NotifyOfPropertyChange);
            _maintenanceStartTime = new AutoNotifyProperty<DateTime>(() => MaintenanceStartTime, NotifyOfPropertyChange);
            _maintenanceDayOfWeek = new AutoNotifyProperty<DayOfWeek>(() => MaintenanceDayOfWeek, NotifyOfPropertyChange);
            _isStarted = new AutoNotifyProperty<bool>(() => IsStarted, NotifyOfPropertyChange);
            _isMaintenanceRunning = new AutoNotifyProperty<bool>(() => IsMaintenanceRunning, NotifyOfPropertyChange);
            _isLocalMaintenanceRunning = new AutoNotifyProperty<bool>(() => IsLocalMaintenanceRunning, NotifyOfPropertyChange);
        }

        #region Properties

        public string DatabaseServerName
        {
            get { return _databaseServerName.Value; }
            private set { _databaseServerName.Value = value; }
        }

        public string DatabaseName
        {
            get { return _databaseName.Value; }
            private set { _databaseName.Value = value; }
        }

        public string DatabaseVersion
        {
            get { return _databaseVersion.Value; }
            private set { _databaseVersion.Value = value; }
        }

        /// <summary>
        /// Private: only the refresh code reads it, to decide whether a pass should touch the
        /// service.
        /// </summary>
        private SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDatabaseStatus.Value; }
            set { _systemDatabaseStatus.Value = value; }
        }

        public string DatabaseStatusErrorMessage
        {
            get { return _databaseStatusErrorMessage.Value; }
            private set { _databaseStatusErrorMessage.Value = value; }
        }

        public bool IsRemoteServer
        {
            get { return _isRemoteServer.Value; }
            // IsLocalServer has no field of its own, so its change is raised here whenever
            // IsRemoteServer is set.
            private set
            {
                _isRemoteServer.Value = value;
                NotifyOfPropertyChange(() => IsLocalServer);
            }
        }

        public bool IsLocalServer
        {
            get { return (!IsRemoteServer); }
        }

        public bool DatabaseIsSetUp
        {
            get { return _databaseIsSetUp.Value; }
            set { _databaseIsSetUp.Value = value; }
        }

        public bool LogToSystemDb
        {
            get { return _logToSystemDb.Value; }
            set { _logToSystemDb.Value = value; }
        }

        public bool LogToEventLog
        {
            get { return _logToEventLog.Value; }
            set { _logToEventLog.Value = value; }
        }

        public TraceLevel SystemDbTraceLevel
        {
            get { return _systemDbTraceLevel.Value; }
            set { _systemDbTraceLevel.Value = value; }
        }

        public TraceLevel EventLogTraceLevel
        {
            get { return _eventLogTraceLevel.Value; }
            set { _eventLogTraceLevel.Value = value; }
        }

        public bool IsCacheEnabled
        {
            get { return _isCacheEnabled.Value; }
            set { _isCacheEnabled.Value = value; }
        }

        public int CacheSize
        {
            get { return _cacheSize.Value; }
            set { _cacheSize.Value = value; }
        }

        public DateTime? NextRunTime
        {
            get { return _nextRunTime.Value; }
            private set { _nextRunTime.Value = value; }
        }

        public DateTime? LastRunTime
        {
            get { return _lastRunTime.Value; }
            private set { _lastRunTime.Value = value; }
        }

        public RunStatus? LastRunStatus
        {
            get { return _lastRunStatus.Value; }
            private set { _lastRunStatus.Value = value; }
        }

        public string MaintenanceTaskName
        {
            get { return _maintenanceTaskName.Value; }
            private set { _maintenanceTaskName.Value = value; }
        }

        public bool IsMaintenanceEnabled
        {
            get { return _isMaintenanceEnabled.Value; }
            set { _isMaintenanceEnabled.Value = value; }
        }

        public int DeleteAfterAge
        {
            get { return _deleteAfterAge.Value; }
            set { _deleteAfterAge.Value = value; }
        }

        public PeriodUnitType DeleteAfterAgeUnit
        {
            get { return _deleteAfterAgeUnit.Value; }
            set { _deleteAfterAgeUnit.Value = value; }
        }

        public bool ArchiveDeletedRecords
        {
            get { return _archiveDeletedRecords.Value; }
            set { _archiveDeletedRecords.Value = value; }
        }

        public string ArchiveFile
        {
            get { return _archiveFile.Value; }
            set { _archiveFile.Value = value; }
        }

        public bool AppendDateAndTimeToArchive
        {
            get { return _appendDateAndTimeToArchive.Value; }
            set { _appendDateAndTimeToArchive.Value = value; }
        }

        public DataServiceMaintenanceTasksTaskFrequencyType MaintenanceRecurrence
        {
            get { return _recurrence.Value; }
            set { _recurrence.Value = value; }
        }

        public DateTime MaintenanceStartTime
        {
            get { return _maintenanceStartTime.Value; }
            set { _maintenanceStartTime.Value = value; }
        }

        public DayOfWeek MaintenanceDayOfWeek
        {
            get { return _maintenanceDayOfWeek.Value; }
            set { _maintenanceDayOfWeek.Value = value; }
        }

        public bool IsStarted
        {
            get { return _isStarted.Value; }
            private set { _isStarted.Value = value; }
        }

        /// <summary>
        /// The stored flag is OR-ed with a fresh helper check on every read, so the result can be
        /// true while the field is false.
        /// </summary>
        public bool IsMaintenanceRunning
        {
            get { return (_isMaintenanceRunning.Value || _maintenanceHelper.TestMaintenanceRunning()); }
            set { _isMaintenanceRunning.Value = value; }
        }

        public bool IsLocalMaintenanceRunning
        {
            get { return _isLocalMaintenanceRunning.Value; }
            set { _isLocalMaintenanceRunning.Value = value; }
        }

        /// <summary>
        /// Each read asks the helper to initialize its backup path before returning it, so the
        /// value can differ from the path last passed to BackupDatabase or RestoreDatabase.
        /// </summary>
        public string BackupPath
        {
            get
            {
                _maintenanceHelper.InitializeBackupPath();
                return _maintenanceHelper.BackupPath;
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage.Value; }
            private set { _errorMessage.Value = value; }
        }

        /// <summary>
        /// Builds a new object on each read; with an empty or blank connection string it is
        /// returned unfilled and no database query is made.
        /// </summary>
        public DatabaseSizeInfo DatabaseSizeInfo
        {
            get
            {
                var sizeInfo = new DatabaseSizeInfo();

                var connStr = _clientHelper.ConnectionStr;
                if (!string.IsNullOrWhiteSpace(connStr))
                {
                    var sqlClassifier = new SqlClassifier(connStr);
                    sqlClassifier.ReadDbSizeInfo(sizeInfo);
                }

                return sizeInfo;
            }
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Starts the background refresh; a second call while IsStarted is true does nothing, as
        /// the check and the flag change happen under the lock.
        /// </summary>
        public void StartRefreshing()
        {
            lock (_lock)
            {
                if (!IsStarted)
                {
                    // A fresh source per start, because StopRefreshing cancels the previous one
                    // and a cancelled token cannot be reused.
                    _cancelSource = new CancellationTokenSource();
                    var cancellationToken = _cancelSource.Token;

                    // Run it the first time 
                    TaskExtensionMethods.DoNow(() =>
                    {
                        SystemDatabaseStatus = _systemDbStatusModel.Status;
                        if (SystemDatabaseStatus == SystemDatabaseStatus.Online)
                        {
                            UpdateAllStatus(cancellationToken);
                            UpdateAllUserEditableData(cancellationToken);
                        }
                    }, CancellationToken.None)
                    .IgnoreExceptions()
                    .ThenDoAtInterval(() =>
                    {
                        SystemDatabaseStatus = _systemDbStatusModel.Status;
                        if (SystemDatabaseStatus == SystemDatabaseStatus.Online)
                        {
                            UpdateAllStatus(cancellationToken);
                            UpdateAllUserEditableData(cancellationToken);
                        }
                    }, GetTaskInterval(IsRemoteServer), cancellationToken, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously)
                    .IgnoreExceptions();

                    IsStarted = true;
                }
            }
        }

        /// <summary>
        /// Cancels first, outside the lock, so a pass holding the lock sees the cancellation at its
        /// next check; IsStarted is then cleared so StartRefreshing can build a new chain.
        /// </summary>
        public void StopRefreshing()
        {
            _cancelSource.Cancel();

            lock (_lock)
            {
                IsStarted = false;
            }
        }

        #endregion Public Commands

        #region Task Commands

        /// <summary>
        /// The chosen path is stored on the helper before the call and stays there for later
        /// operations.
        /// </summary>
        public void BackupDatabase(string backupPath)
        {
            _maintenanceHelper.BackupPath = backupPath;
            _maintenanceHelper.Backup();
        }

        public void RestoreDatabase(string backupPath)
        {
            _maintenanceHelper.BackupPath = backupPath;
            _maintenanceHelper.Restore();
        }

        // This can run right away
        public void PurgeDatabase()
        {
            _maintenanceHelper.Purge();
        }

        // This can run right away
        public void RunScheduledMaintenance()
        {
            var cancellationToken = _cancelSource.Token;

            // Run it the first time 
            TaskExtensionMethods.DoNow(() =>
            {
                RunMaintenanceNow(cancellationToken);
            }, CancellationToken.None)
            .IgnoreExceptions()
            .ThenDo(() =>
            {
                // Called directly rather than through UpdateAllStatus, so it still runs while
                // _suspendMaintenanceStatusUpdates is true and can replace InProgress with the
                // service's result.
                UpdateMaintenanceStatus(cancellationToken);
            }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously)
            .IgnoreExceptions()
            .ThenDo(() =>
            {
                // Clears the suspension so the periodic poll resumes updating the maintenance
                // status.
                RunMaintenanceNowCleanup(cancellationToken);
            }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously)
            .IgnoreExceptions();
        }

        #endregion Task Commands

        #region Save Commands

        /// <summary>
        /// Writes the maintenance page's edits: the enabled flag goes to the helper and, when
        /// connected, to the service; the schedule and retention fields go into the shared task,
        /// which is then sent as the service settings.
        /// </summary>
        void IMaintenanceSetupModel.Save()
        {
            Exception exception = null;
            _clientHelper.MaintenanceEnabled = IsMaintenanceEnabled;
            if (_clientHelper.DataServiceConnection != null)
            {
                _clientHelper.DataServiceConnection.EnableMaintenance(IsMaintenanceEnabled, ref exception);
            }

            // Normally _task was loaded by UpdateAllUserEditableData; a new one is created only
            // when Save runs before any Online pass.
            if (_task == null)
            {
                _task = new DataServiceMaintenanceTasksTask();
            }

            _task.OlderThan = DeleteAfterAge;
            _task.PeriodUnit = DeleteAfterAgeUnit;
            // Archiving maps to MoveToArchive; a task loaded as MoveToArchiveContinueOnError shows
            // as archiving and is saved back as plain MoveToArchive.
            _task.Type = ArchiveDeletedRecords ? DataServiceMaintenanceTasksTaskActionType.MoveToArchive : DataServiceMaintenanceTasksTaskActionType.Delete;
            _task.ArchiveFile = ArchiveFile;
            _task.ArchiveFileSerialized = AppendDateAndTimeToArchive;

            if (_task.Schedule == null)
            {
                _task.Schedule = new DataServiceMaintenanceTasksTaskSchedule();
            }
            _task.Schedule.FrequencySpecified = true;
            _task.Schedule.Frequency = MaintenanceRecurrence;
            _task.Schedule.TimeSpecified = true;
            _task.Schedule.Time = MaintenanceStartTime;

            // Only a Weekly schedule carries a day; for Daily and other frequencies
            // DayOfWeekSpecified is cleared so the stored day is marked absent.
            if (MaintenanceRecurrence == DataServiceMaintenanceTasksTaskFrequencyType.Weekly)
            {
                _task.Schedule.DayOfWeekSpecified = true;
                _task.Schedule.DayOfWeek = MaintenanceDayOfWeek;
            }
            else
            {
                _task.Schedule.DayOfWeekSpecified = false;
            }

            // The task is kept in slot 0 of the helper, the same slot UpdateAllUserEditableData
            // reads it from.
            _clientHelper.SetTask(0, _task);

            // PrepareSettings serializes the same _task, so the setup page's message settings
            // stored in it are sent along with the schedule.
            var sentSettingsXml = PrepareSettings();

            if (!string.IsNullOrWhiteSpace(sentSettingsXml) && _clientHelper.DataServiceConnection != null)
            {
                // Both follow-up calls run only when the service accepts the settings; their
                // exceptions are collected into the local variable.
                var result = _clientHelper.DataServiceConnection.SetServiceProperties(sentSettingsXml, null, -1);
                if (result == SetPropertiesResult.Success)
                {
                    _clientHelper.DataServiceConnection.BecomeMaintenancePrimary(true, ref exception);
                    _clientHelper.DataServiceConnection.RefreshMaintenancePlans(true, ref exception);
                }
            }
        }

        /// <summary>
        /// Writes the setup page's edits: cache values to the helper, message levels to the helper
        /// and into the shared task, then sends the serialized task and submits the service
        /// properties.
        /// </summary>
        void ISystemDbSetupModel.Save()
        {
            Exception exception = null;
            _clientHelper.CacheEnabled = IsCacheEnabled;
            _clientHelper.CacheMinSize = CacheSize;

            // A disabled log is written as TraceLevel.Off with LevelSpecified true. For example,
            // LogToEventLog false with EventLogTraceLevel Warning saves Off, and
            // UpdateLogInformation later reads that back as disabled with level Error.
            var logs = new MessagesType
            {
                EventLogMessage = new MessageType { LevelSpecified = true, Level = LogToEventLog ? EventLogTraceLevel : TraceLevel.Off },
                DbMessage = new MessageType { LevelSpecified = true, Level = LogToSystemDb ? SystemDbTraceLevel : TraceLevel.Off }
            };
            _clientHelper.DatabaseMessagesSettings = logs;

            if (_task == null)
            {
                _task = new DataServiceMaintenanceTasksTask();
            }

            // The same message object is put into the task so the serialized settings carry it
            // too.
            _task.Messages = logs;
            _clientHelper.SetTask(0, _task);

            var sentSettingsXml = PrepareSettings();
            // An empty serialization ends the save here, before the service or
            // SubmitServiceProperties is called.
            if(string.IsNullOrWhiteSpace(sentSettingsXml))
                return;

            var result = _clientHelper.DataServiceConnection.SetServiceProperties(sentSettingsXml, null, -1);
            if (result == SetPropertiesResult.Success)
            {
                _clientHelper.DataServiceConnection.BecomeMaintenancePrimary(true, ref exception);
                _clientHelper.DataServiceConnection.RefreshMaintenancePlans(true, ref exception);
            }
            // Called whether or not SetServiceProperties succeeded.
            _clientHelper.SubmitServiceProperties();
        }

        #endregion Save Commands

        #region Private Methods

        /// <summary>
        /// Sets the suspension flag under the lock before anything else, so a refresh pass already
        /// waiting on the lock sees it and skips the maintenance status update.
        /// </summary>
        private void RunMaintenanceNow(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                _suspendMaintenanceStatusUpdates = true;
            }

            IsLocalMaintenanceRunning = true;
            LastRunStatus = RunStatus.InProgress;
            // Runs the plan named by the last status refresh; if no plan was found that name is
            // null.
            _maintenanceHelper.RunNow(MaintenanceTaskName);
        }

        private void RunMaintenanceNowCleanup(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                _suspendMaintenanceStatusUpdates = false;
                IsLocalMaintenanceRunning = false;
            }
        }

        /// <summary>
        /// Refreshes server name, database name, version, set-up flag and local/remote location;
        /// nothing is read when cancelled or when the client helper has no service connection.
        /// </summary>
        private void UpdateConnectionStatus(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            if (_clientHelper.DataServiceConnection == null)
                return;

            lock (_lock)
            {
                // Settings are refreshed under the lock first, since Contract and ConnectionStr
                // below are read from the helper afterwards.
                _clientHelper.RefreshSettings();

                if (_clientHelper.Contract != null)
                {
                    DatabaseIsSetUp = _systemDbStatusModel.IsConfigured;

                    _clientHelper.GetDatabaseVersion();
                    if (_clientHelper.Contract.Database != null)
                    {
                        DatabaseVersion = _clientHelper.Contract.Database.Version;
                    }

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    if (_clientHelper.Settings != null && cancellationToken.IsCancellationRequested)
                        return;

                    if (_clientHelper.ConnectionStr != null)
                    {
                        // Example: "Data Source=localhost\SQLEXPRESS;Initial Catalog=Sys" gives
                        // DatabaseServerName "localhost\SQLEXPRESS" and DatabaseName "Sys"; a
                        // missing key leaves the previous value.
                        var builder = new DbConnectionStringBuilder { ConnectionString = _clientHelper.ConnectionStr };
                        if (builder.ContainsKey(DataSource))
                        {
                            DatabaseServerName = builder[DataSource] as string;
                        }
                        if (builder.ContainsKey(InitialCatalog))
                        {
                            DatabaseName = builder[InitialCatalog] as string;
                        }
                    }

                    // Worked out after DatabaseServerName is set, because GetServerLocation splits
                    // that value.
                    IsRemoteServer = GetServerLocation();
                }
            }
        }

        /// <summary>
        /// Refreshes the read-only plan status shown to the user; it leaves the editable schedule
        /// fields alone.
        /// </summary>
        private void UpdateMaintenanceStatus(CancellationToken cancellationToken)
        {
            Exception ex = null;
            DbMaintenanceInfo maintInfo = null;
            if (cancellationToken.IsCancellationRequested)
                return;

            lock (_lock)
            {
                // Rechecked under the lock because the status may have changed since the pass
                // tested it.
                if (SystemDatabaseStatus != SystemDatabaseStatus.Online)
                {
                    return;
                }

                if (_clientHelper.DataServiceConnection != null)
                {
                    maintInfo = _clientHelper.DataServiceConnection.GetScheduledPlanInfo(0, 120, ref ex);
                }

                if (cancellationToken.IsCancellationRequested)
                    return;

                // No plan info clears all five status values together, so old values do not stay
                // on screen.
                if (maintInfo == null)
                {
                    NextRunTime = null;
                    LastRunTime = null;
                    LastRunStatus = null;
                    MaintenanceTaskName = null;
                    ErrorMessage = null;
                }
                else
                {
                    NextRunTime = TranslateRemoteTime(maintInfo.NextRunTime);
                    // The "never run" sentinel becomes null instead of a converted far-future
                    // time.
                    LastRunTime = maintInfo.LastRunTime == _serviceNullDateTime ? (DateTime?)null : (TranslateRemoteTime(maintInfo.LastRunTime));
                    // A null LastRunTime also makes the status null; otherwise the Passed flag
                    // picks Passed or Failed.
                    LastRunStatus = LastRunTime == null ? (RunStatus?)null : (maintInfo.Passed ? RunStatus.Passed : RunStatus.Failed);
                    MaintenanceTaskName = maintInfo.Name;
                    ErrorMessage = maintInfo.ErrorMessage;
                }
            }
        }

        /// <summary>
        /// Updates the maintenance information only.
        /// </summary>
        private void UpdateMaintenanceInformation(CancellationToken cancellationToken)
        {
            // Expects _task to be set; UpdateAllUserEditableData assigns it before calling this.
            Exception ex = null;
            DbMaintenanceInfo maintInfo = null;
            if (cancellationToken.IsCancellationRequested)
                return;

            lock (_lock)
            {
                // update maintenance enabled no matter what
                IsMaintenanceEnabled = (_clientHelper.DataServiceConnection != null)
                    ? _clientHelper.DataServiceConnection.IsMaintenanceEnabled(ref ex)
                    : _clientHelper.MaintenanceEnabled;

                if (_clientHelper.DataServiceConnection != null)
                {
                    maintInfo = _clientHelper.DataServiceConnection.GetScheduledPlanInfo(0, 120, ref ex);
                }

                if (cancellationToken.IsCancellationRequested)
                    return;

                // Without plan info only the schedule is reset to Daily at 00:01 on Monday;
                // retention and archive fields keep their values.
                if (maintInfo == null)
                {
                    MaintenanceRecurrence = DefaultMaintenanceRecurrence;
                    MaintenanceStartTime = _defaultMaintenanceStartTime;
                    MaintenanceDayOfWeek = DefaultMaintenanceDayOfWeek;
                }
                else
                {
                    // The plan info is copied into the shared task first, and the properties are
                    // then read from the task, so a later Save starts from these values.
                    maintInfo.ExportToTask(_task);
                    DeleteAfterAge = _task.OlderThan;
                    DeleteAfterAgeUnit = _task.PeriodUnit;
                    // Both archive action types count as archiving.
                    ArchiveDeletedRecords = (_task.Type == DataServiceMaintenanceTasksTaskActionType.MoveToArchive ||
                                             _task.Type == DataServiceMaintenanceTasksTaskActionType.MoveToArchiveContinueOnError);
                    ArchiveFile = _task.ArchiveFile;
                    AppendDateAndTimeToArchive = _task.ArchiveFileSerialized;
                    MaintenanceRecurrence = _task.Schedule.Frequency;
                    // Unspecified time or day falls back to the defaults, so the view always has a
                    // value to show.
                    MaintenanceStartTime = _task.Schedule.TimeSpecified ? _task.Schedule.Time : _defaultMaintenanceStartTime;
                    MaintenanceDayOfWeek = _task.Schedule.DayOfWeekSpecified ? _task.Schedule.DayOfWeek : DefaultMaintenanceDayOfWeek;
                }
            }
        }

        /// <summary>
        /// Loads the editable fields once, on the first pass that finds the database Online.
        /// </summary>
        private void UpdateAllUserEditableData(CancellationToken cancellationToken)
        {
            if (SystemDatabaseStatus == SystemDatabaseStatus.Online && !_editableDataUpdated)
            {
                // A slot holding nothing, or an object of another type, gives an empty task so the
                // loaders below can write into it.
                _task = _clientHelper.GetTask(0) as DataServiceMaintenanceTasksTask
                        ?? new DataServiceMaintenanceTasksTask();

                // Order matters: UpdateLogInformation exports the configured info into _task
                // before UpdateMaintenanceInformation exports the scheduled plan info over it.
                UpdateSetupInformation(cancellationToken);
                UpdateMaintenanceInformation(cancellationToken);

                _editableDataUpdated = true;
            }
        }

        /// <summary>
        /// The value is treated as UTC: ToLocalTime converts it to this machine's zone (an
        /// Unspecified kind counts as UTC), and the helper then shifts it to the server's time.
        /// </summary>
        private DateTime TranslateRemoteTime(DateTime remoteUtc)
        {
            var remoteLocal = remoteUtc.ToLocalTime();
            return _serverTimeHelper.ToRemoteTime(remoteLocal);
        }

        /// <summary>
        /// Connection status runs first so server name and location are current; maintenance status
        /// is skipped while a run-now is in progress.
        /// </summary>
        private void UpdateAllStatus(CancellationToken cancellationToken)
        {
            UpdateConnectionStatus(cancellationToken);
            if (!_suspendMaintenanceStatusUpdates)
            {
                UpdateMaintenanceStatus(cancellationToken);
            }
        }

        private void UpdateSetupInformation(CancellationToken cancellationToken)
        {
            UpdateLogInformation(cancellationToken);
            UpdateCacheInformation(cancellationToken);
        }

        /// <summary>
        /// Builds a new settings object each call with maintenance enabled and exactly one task,
        /// the shared _task, and returns its serialized form.
        /// </summary>
        private string PrepareSettings()
        {
            var settings = new XmlDataService();
            if (settings.Maintenance == null)
            {
                settings.Maintenance = new DataServiceMaintenance();
            }

            settings.Maintenance.Enable = true;
            settings.Maintenance.Tasks = new DataServiceMaintenanceTasksTask[1];
            settings.Maintenance.Tasks[0] = _task;
            return XmlDataService.Serialize(settings);
        }

        /// <summary>
        /// Reads the logging settings into the four log properties, going through the shared task's
        /// Messages.
        /// </summary>
        private void UpdateLogInformation(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            lock (_lock)
            {
                // The configured info, when present, is exported into _task, so Messages below
                // reflects it; otherwise the task's existing messages are used.
                var info = _maintenanceHelper.GetConfiguredMaintenanceInfo();
                if (info != null)
                {
                    info.ExportToTask(_task);
                }

                _logInfo = (_task != null) ? _task.Messages : null;
                if (_logInfo != null)
                {
                    // Enabled means any level other than Off, whether or not LevelSpecified is
                    // set.
                    LogToEventLog = (_logInfo.EventLogMessage.Level != TraceLevel.Off);
                    LogToSystemDb = (_logInfo.DbMessage.Level != TraceLevel.Off);

                    // An unspecified level falls back to the default, and Off is shown as Error
                    // (event log) or Info (database), so the level picker never shows Off.
                    // Example: a specified Warning stays Warning.
                    var evTraceLevel = _logInfo.EventLogMessage.LevelSpecified ? _logInfo.EventLogMessage.Level : DefaultEventLogTraceLevel;
                    EventLogTraceLevel = (evTraceLevel == TraceLevel.Off) ? TraceLevel.Error : evTraceLevel;

                    var dbTraceLevel = _logInfo.DbMessage.LevelSpecified ? _logInfo.DbMessage.Level : DefaultSystemDbTraceLevel;
                    SystemDbTraceLevel = (dbTraceLevel == TraceLevel.Off) ? TraceLevel.Info : dbTraceLevel;
                }
                else
                {
                    // No message settings means both logs are shown disabled with default levels.
                    LogToEventLog = false;
                    LogToSystemDb = false;
                    EventLogTraceLevel = DefaultEventLogTraceLevel;
                    SystemDbTraceLevel = DefaultSystemDbTraceLevel;
                }
            }
        }

        /// <summary>
        /// Copies the helper's cached values into the properties.
        /// </summary>
        private void UpdateCacheInformation(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            lock (_lock)
            {
                IsCacheEnabled = _clientHelper.CacheEnabled;
                CacheSize = _clientHelper.CacheMinSize;
            }
        }

        /// <summary>
        /// Returns true when the server is not this machine. The name is split on the path
        /// separator, a backslash on Windows, so "localhost\SQLEXPRESS" gives host "localhost".
        /// </summary>
        private bool GetServerLocation()
        {
            var parts = DatabaseServerName.Split(Path.DirectorySeparatorChar);
            if (StringUtility.EqualInvariantCultureIgnoreCase(parts[0], LocalHost) ||
                StringUtility.EqualInvariantCultureIgnoreCase(parts[0], LocalSqlServer))
            {
                // "localhost" and "(local)" are replaced by this machine's name before the local
                // check.
                parts[0] = _localMachineName;
            }
            return !SqlDSNameHelper.IsLocalSQLServer(parts[0]);
        }

        /// <summary>
        /// Example: true gives 5000 ms, false gives 500 ms.
        /// </summary>
        private TimeSpan GetTaskInterval(bool isRemoteServer)
        {
            return TimeSpan.FromMilliseconds(isRemoteServer ? RemoteInterval : LocalInterval);
        }

        #endregion Private Methods
    }
}
