using System;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Kinds of maintenance plan. The schedule's names (EMaintenanceType*) and the worker's names
    /// stand for the same plans.
    /// </summary>
    public enum EMaintenanceTypes
    {
        EMaintenanceTypeFileBackup = 0,
        Backup = EMaintenanceTypeFileBackup,
        BackupType = EMaintenanceTypeFileBackup,
        EMaintenanceTypeFileBackupAndDelete = 1,
        BackupThenDelete = EMaintenanceTypeFileBackupAndDelete,
        EMaintenanceTypePurge = 2,
        DeleteRecords = EMaintenanceTypePurge,
        EMaintenanceTypeDevice = 3,
        PurgeStampsAndDocuments = EMaintenanceTypeDevice,
        Weekly = EMaintenanceTypeDevice,
        Restore = 4,
        RestoreType = Restore
    }

    public enum EMaintenancePeriods
    {
        EMaintenancePeriodDays = 0,
        EMaintenancePeriodWeeks = 1,
        EMaintenancePeriodMonths = 2
    }

    /// <summary>Bit numbers of the purge categories.</summary>
    public enum EMaintenanceCategoryBits
    {
        BtMessages = 0,
        BtLabelImages = 1,
        BtLabelData = 2,
        BtPrintJobs = 3,
        BtFormatBlobs = 4,
        BtFormats = 5,
        AppMessages = 6,
        PmPrinterEvents = 7,
        PmInventoryEvents = 8,
        ScSecurityEvents = 9,
        AllCategories = 10
    }

    public enum EMaintenanceCategories
    {
        DbPurgeAll = EMaintenanceCategoryBits.AllCategories
    }

    public enum EPlanRunStatus
    {
        Unknown,
        NotRunning,
        QueuedForExecution,
        Queued = QueuedForExecution,
        Running,
        Executing = Running,
        ExecutingUploadReportedManually,
        Reported,
        Complete
    }

    /// <summary>
    /// The state of a maintenance plan: what it does, its schedule and its last run. Times are
    /// the database server's UTC; DateTime.MinValue and UninitializedId mark unset values.
    /// </summary>
    public class DbMaintenanceInfo
    {
        public const int UninitializedId = int.MinValue;
        public static readonly DateTime UninitializedTime = DateTime.MinValue;

        public DbMaintenanceInfo()
        {
            ID = UninitializedId;
            Name = string.Empty;
            ErrorMessage = string.Empty;
            Categories = string.Empty;
            File = string.Empty;
            DbName = string.Empty;
            DbSource = string.Empty;
            DisplayFriendlyDbSource = string.Empty;
            ScheduledTime = NextRunTime = LastAttemptTime = LastRunTime = CompleteTime = UninitializedTime;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public EMaintenanceTypes PlanType { get; set; }
        public EPlanRunStatus RunStatus { get; set; }
        public EMaintenancePeriods Recurrence { get; set; }
        public DayOfWeek Weekday { get; set; }
        public DateTime ScheduledTime { get; set; }
        public DateTime NextRunTime { get; set; }
        public DateTime LastAttemptTime { get; set; }
        public DateTime LastRunTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public bool Passed { get; set; }
        public string ErrorMessage { get; set; }
        public string Categories { get; set; }
        public int StaleCount { get; set; }
        public EMaintenancePeriods StaleUnits { get; set; }
        public string File { get; set; }
        public bool FileNameSerialized { get; set; }
        public string DbName { get; set; }
        public string DbSource { get; set; }
        public string DisplayFriendlyDbSource { get; set; }

        public static bool IsUninitialized(DateTime time)
        {
            return time == UninitializedTime;
        }

        public static bool IsUninitializedId(int id)
        {
            return id == UninitializedId;
        }

        public void CopyVitals(DbMaintenanceInfo rhs)
        {
            ID = rhs.ID;
            Name = rhs.Name;
            PlanType = rhs.PlanType;
            RunStatus = rhs.RunStatus;
            Recurrence = rhs.Recurrence;
            Weekday = rhs.Weekday;
            ScheduledTime = rhs.ScheduledTime;
            NextRunTime = rhs.NextRunTime;
            LastAttemptTime = rhs.LastAttemptTime;
            LastRunTime = rhs.LastRunTime;
            CompleteTime = rhs.CompleteTime;
            Passed = rhs.Passed;
            ErrorMessage = rhs.ErrorMessage;
            Categories = rhs.Categories;
            StaleCount = rhs.StaleCount;
            StaleUnits = rhs.StaleUnits;
            File = rhs.File;
            FileNameSerialized = rhs.FileNameSerialized;
            DbName = rhs.DbName;
            DbSource = rhs.DbSource;
            DisplayFriendlyDbSource = rhs.DisplayFriendlyDbSource;
        }

        /// <summary>
        /// Takes the plan from a task of Config.xml: delete maps to a purge plan, an archive to a
        /// backup-and-delete plan; the schedule recurs daily or weekly at its time of day.
        /// </summary>
        public void LoadFromTask(DataServiceMaintenanceTasksTask task)
        {
            PlanType = task.Type == DataServiceMaintenanceTasksTaskActionType.Delete
                ? EMaintenanceTypes.EMaintenanceTypePurge : EMaintenanceTypes.EMaintenanceTypeFileBackupAndDelete;
            StaleCount = task.OlderThan;
            StaleUnits = (EMaintenancePeriods)(int)task.PeriodUnit;
            File = task.ArchiveFile ?? string.Empty;
            FileNameSerialized = task.ArchiveFileSerialized;
            if (task.Schedule != null)
            {
                Recurrence = task.Schedule.Frequency == DataServiceMaintenanceTasksTaskFrequencyType.Weekly
                    ? EMaintenancePeriods.EMaintenancePeriodWeeks : EMaintenancePeriods.EMaintenancePeriodDays;
                if (task.Schedule.DayOfWeekSpecified)
                    Weekday = task.Schedule.DayOfWeek;
                if (task.Schedule.TimeSpecified)
                    ScheduledTime = task.Schedule.Time;
            }
        }
    }

    /// <summary>
    /// Maintenance schedules are kept in the database server's clock: this keeps the offset of
    /// that clock from this machine's and computes a plan's next run.
    /// </summary>
    public class RemoteMaintenanceCalc
    {
        private static readonly RemoteMaintenanceCalc s_instance = new RemoteMaintenanceCalc();
        private TimeSpan m_utcOffset = TimeSpan.Zero;
        private TimeSpan m_zoneOffset = TimeSpan.Zero;

        public static RemoteMaintenanceCalc Instance { get { return s_instance; } }

        /// <summary>Takes the database server's clock, read now.</summary>
        public void Update(DateTime serverTimeUtc, DateTime serverTime)
        {
            lock (this)
            {
                m_utcOffset = serverTimeUtc - DateTime.UtcNow;
                m_zoneOffset = serverTime - serverTimeUtc;
            }
        }

        public DateTime ToRemoteUTC(DateTime localUtc)
        {
            lock (this)
                return localUtc + m_utcOffset;
        }

        public DateTime ToLocalUTC(DateTime remoteUtc)
        {
            lock (this)
                return remoteUtc - m_utcOffset;
        }

        /// <summary>
        /// The next run: the scheduled time of day (server local time) on the next day, or on the
        /// plan's weekday for a weekly plan, after now; kept as server UTC in NextRunTime.
        /// </summary>
        public void CalcNextRunTime(DbMaintenanceInfo info)
        {
            DateTime nowLocal;
            TimeSpan zone;
            lock (this)
            {
                zone = m_zoneOffset;
                nowLocal = DateTime.UtcNow + m_utcOffset + zone;
            }
            TimeSpan timeOfDay = DbMaintenanceInfo.IsUninitialized(info.ScheduledTime) ? TimeSpan.Zero : info.ScheduledTime.TimeOfDay;
            DateTime next = nowLocal.Date + timeOfDay;
            if (info.Recurrence == EMaintenancePeriods.EMaintenancePeriodWeeks)
            {
                next = next.AddDays(((int)info.Weekday - (int)next.DayOfWeek + 7) % 7);
                if (next <= nowLocal)
                    next = next.AddDays(7);
            }
            else if (info.Recurrence == EMaintenancePeriods.EMaintenancePeriodMonths)
            {
                if (next <= nowLocal)
                    next = next.AddMonths(1);
            }
            else if (next <= nowLocal)
            {
                next = next.AddDays(1);
            }
            info.NextRunTime = next - zone;
        }
    }

    /// <summary>Codes the purge notifier sends to its pipe clients.</summary>
    public static class SDSClientNotifyTask
    {
        public const int ShutDown = 1;
        public const int Restart = 2;
    }
}
