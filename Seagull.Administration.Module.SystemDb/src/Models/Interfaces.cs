using System;
using System.ComponentModel;
using System.Diagnostics;
using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess.SqlClient;

namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    /// Which System Database the service uses and whether it is set up; refreshed while a page shows it.
    /// </summary>
    public interface IConnectionStatusModel : INotifyPropertyChanged
    {
        string DatabaseServerName { get; }
        string DatabaseName { get; }
        string DatabaseVersion { get; }
        bool DatabaseIsSetUp { get; }
        void StartRefreshing();
        void StopRefreshing();
    }

    /// <summary>
    /// The service's logging and cache settings, written back by Save.
    /// </summary>
    public interface ISystemDbSetupModel : INotifyPropertyChanged
    {
        bool LogToSystemDb { get; set; }
        bool LogToEventLog { get; set; }
        TraceLevel SystemDbTraceLevel { get; set; }
        TraceLevel EventLogTraceLevel { get; set; }
        bool IsCacheEnabled { get; set; }
        int CacheSize { get; set; }
        void Save();
        void StartRefreshing();
        void StopRefreshing();
    }

    /// <summary>
    /// The maintenance task's last and next runs.
    /// </summary>
    public interface IMaintenanceStatusModel : INotifyPropertyChanged
    {
        DateTime? NextRunTime { get; }
        DateTime? LastRunTime { get; }
        RunStatus? LastRunStatus { get; }
        bool IsMaintenanceRunning { get; }
        bool IsLocalMaintenanceRunning { get; }
        string ErrorMessage { get; }
        void RunScheduledMaintenance();
        void StartRefreshing();
        void StopRefreshing();
    }

    /// <summary>
    /// The maintenance task's schedule and what it deletes or archives, written back by Save.
    /// </summary>
    public interface IMaintenanceSetupModel : INotifyPropertyChanged
    {
        bool IsMaintenanceEnabled { get; set; }
        int DeleteAfterAge { get; set; }
        PeriodUnitType DeleteAfterAgeUnit { get; set; }
        bool ArchiveDeletedRecords { get; set; }
        string ArchiveFile { get; set; }
        bool AppendDateAndTimeToArchive { get; set; }
        DataServiceMaintenanceTasksTaskFrequencyType MaintenanceRecurrence { get; set; }
        DateTime MaintenanceStartTime { get; set; }
        DayOfWeek MaintenanceDayOfWeek { get; set; }
        void Save();
        void StartRefreshing();
        void StopRefreshing();
    }

    /// <summary>
    /// Backup, restore, purge and an immediate maintenance run.
    /// </summary>
    public interface IAdminTasksModel : INotifyPropertyChanged
    {
        string BackupPath { get; }
        bool IsLocalServer { get; }
        bool IsMaintenanceRunning { get; }
        void BackupDatabase(string backupPath);
        void RestoreDatabase(string backupPath);
        void PurgeDatabase();
        void RunScheduledMaintenance();
    }

    /// <summary>
    /// The sizes of the System Database's parts.
    /// </summary>
    public interface ISystemDbSizeModel
    {
        DatabaseSizeInfo DatabaseSizeInfo { get; }
    }
}
