using System;

namespace Seagull.BtSystem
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
    /// the database server's UTC; DateTime.MinValue and UninitializedId mark unset values. The
    /// service hands it to its clients by value.
    /// </summary>
    [Serializable]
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

        /// <summary>A plan waiting to run or running.</summary>
        public static bool IsInProcess(EPlanRunStatus status)
        {
            return status == EPlanRunStatus.Queued || status == EPlanRunStatus.Executing ||
                   status == EPlanRunStatus.ExecutingUploadReportedManually;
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

        /// <summary>
        /// Writes the plan into a task of Config.xml (the reverse of LoadFromTask); an archive task
        /// keeps its kind of archiving, and a day of week is given for a weekly schedule only.
        /// </summary>
        public void ExportToTask(DataServiceMaintenanceTasksTask task)
        {
            if (PlanType == EMaintenanceTypes.EMaintenanceTypePurge)
                task.Type = DataServiceMaintenanceTasksTaskActionType.Delete;
            else if (task.Type == DataServiceMaintenanceTasksTaskActionType.Delete)
                task.Type = DataServiceMaintenanceTasksTaskActionType.MoveToArchive;
            task.OlderThan = StaleCount;
            task.PeriodUnit = (PeriodUnitType)(int)StaleUnits;
            task.ArchiveFile = File;
            task.ArchiveFileSerialized = FileNameSerialized;
            if (task.Schedule == null)
                task.Schedule = new DataServiceMaintenanceTasksTaskSchedule();
            bool weekly = Recurrence == EMaintenancePeriods.EMaintenancePeriodWeeks;
            task.Schedule.Frequency = weekly ? DataServiceMaintenanceTasksTaskFrequencyType.Weekly : DataServiceMaintenanceTasksTaskFrequencyType.Daily;
            task.Schedule.FrequencySpecified = true;
            task.Schedule.DayOfWeek = Weekday;
            task.Schedule.DayOfWeekSpecified = weekly;
            task.Schedule.Time = ScheduledTime;
            task.Schedule.TimeSpecified = !IsUninitialized(ScheduledTime);
        }
    }
}
