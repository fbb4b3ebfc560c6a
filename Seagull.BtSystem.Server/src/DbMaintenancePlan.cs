/*
 * Keeps one maintenance plan's schedule, settings and last-run status in a DbMaintenanceInfo, and
 * mirrors them to two DB rows: a scheduled-task row and a maintenance-plan row that the task
 * points to through PlanID. The info object is also the lock for every property and every copy to
 * or from the DB entities. LoadScheduledTask finds the task row by the cached ID or by name, then
 * caches the ID, so later reads and writes hit the same row. UpdatePlan loads from the DB, falls
 * back on task values, computes the next run time, and saves only on the primary maintenance host.
 * Every DB method opens its own connection and swallows exceptions.
 */
using System;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.BtSystem.BtStringResources;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// The DbMaintenancePlan class maintains all the attributes and operations
    /// associated with a single maintenance plan.
    /// </summary>
    internal class DbMaintenancePlan
    {
        /// <summary>
        /// Task name for every non-device plan. Device plans use their own Name instead, both when
        /// the task row is written (CopyToDbPlan) and when it is looked up (LoadScheduledTask), so
        /// all non-device plans resolve by name to one task row.
        /// </summary>
        private const string DefaultPlanName = "Plan01"; // used for device plans
        /// <summary>
        /// Task row ID, with int.MinValue meaning not yet known. LoadScheduledTask fills it on the
        /// first lookup by name that succeeds, and UpdateToDb fills it when it inserts a new row;
        /// after that, lookups go by ID.
        /// </summary>
        private int m_taskID = int.MinValue;
        private string m_sConnectionStr = String.Empty;

        /// <summary>
        /// Single store for the plan's state and the monitor that every property accessor and DB
        /// copy locks, so readers on other threads see whole updates.
        /// </summary>
        private DbMaintenanceInfo m_planInfo = new DbMaintenanceInfo();
        /// <summary>
        /// Set by UpdatePlan from the result of LoadFromDb and exposed through LoadedFromDb.
        /// </summary>
        protected bool m_bDbLoaded;
        /// <summary>
        /// Purge category bits changed by SelectCategory and ClearCategories and copied by
        /// CopyVitals. The category string written to the plan row comes from m_planInfo.Categories
        /// instead.
        /// </summary>
        protected BitFlags m_categories = new BitFlags();

        // file backup attributes
        private bool m_bUseTape;
        private bool m_bDifferential;

        private bool m_bOneShot;

        // repository to track strings pulled out of DB
        private SqlDSNameHelper m_nameHelper = new SqlDSNameHelper();

        /// <summary>
        /// This will get the status from the DB.  (All fetch, no update operation -- from UI)
        /// </summary>
        public void RefreshStatusFromDb(int timeout)
        {
            // Reads only the last-run status columns. If the task row is not found or any step
            // throws, the cached status stays as it was.
            try
            {
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true, timeout))
                {
                    DsScheduledTasksEntity dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    if (LoadScheduledTask(dsTask))
                    {
                        m_planInfo.Passed = dsTask.LastAttemptPassed;
                        m_planInfo.LastRunTime = dsTask.LastSuccessfulTime;
                        // A DB null error message becomes an empty string, so callers of
                        // ErrorMessage never get DBNull.
                        if (dsTask.ErrorMessage == System.DBNull.Value)
                        {
                            m_planInfo.ErrorMessage = String.Empty;
                        }
                        else
                        {
                            m_planInfo.ErrorMessage =  (string)dsTask.ErrorMessage;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save the LastAttemptTime to DB as next timepoint to schedule plan
        /// </summary>
        public void UpdateLastAttemptTime()
        {
            try
            {
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true))
                {
                    DsScheduledTasksEntity dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    if (LoadScheduledTask(dsTask))
                    {
                        // Writes the cached LastAttemptTime property, so callers set that property
                        // first. Only the row found by LoadScheduledTask is updated; when no row
                        // exists nothing is inserted.
                        dsTask.LastAttemptedTime = LastAttemptTime;
                        dsTask.Update(false, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save the NextRunTime to DB as next timepoint to schedule plan
        /// </summary>
        public void UpdateNextRunTime()
        {
            try
            {
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true))
                {
                    DsScheduledTasksEntity dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    if (LoadScheduledTask(dsTask))
                    {
                        // Writes whatever NextRunTime holds now, normally the value
                        // CalculateNextRunTime just produced.
                        dsTask.NextScheduledTime = m_planInfo.NextRunTime;
                        dsTask.Update(false, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This will update the last run information in DB.
        /// </summary>
        public void UpdateLastSuccessValues(bool bSuccess)
        {
            try
            {
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true))
                {
                    DsScheduledTasksEntity dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    if (LoadScheduledTask(dsTask))
                    {
                        // A failure is recorded as well as a pass; only the success time below
                        // depends on the outcome.
                        dsTask.LastAttemptPassed = bSuccess;
                        if (bSuccess)
                        {
                            // The success time moves forward only on a pass, so after a failure
                            // the previous success time is kept. It is converted to remote UTC,
                            // the same basis IsTimeToRun compares against.
                            dsTask.LastSuccessfulTime = RemoteMaintenanceCalc.Instance.ToRemoteUTC(DateTime.UtcNow);
                        }
                        // The message written is whatever ErrorMessage holds at call time, so it
                        // should be set before this call, including cleared on success.
                        dsTask.ErrorMessage = ErrorMessage;
                        dsTask.Update(false, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the task row and, if it references a plan, the plan row, then copies both into the
        /// cached info. Returns false when no task row exists or when anything throws. The plan's
        /// Find result is not checked, so true is returned even if no plan row matched.
        /// </summary>
        public bool LoadFromDb(int timeout)
        {
            bool bRet = false;
            try
            {
                DsScheduledTasksEntity dsTask;
                DsMaintenancePlansEntity dsPlan = null;
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true, timeout))
                {
                    dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    if (false == LoadScheduledTask(dsTask))
                    {
                        // no task, no plan either
                        return bRet;
                    }
                    // An int.MinValue PlanID means the task has no plan. dsPlan then stays null,
                    // and CopyFromDbPlan applies only the task columns.
                    if (dsTask.PlanID != int.MinValue)
                    {
                        dsPlan = EntityFactory.CreateEntity<DsMaintenancePlansEntity>(entityConnection);
                        dsPlan.PlanID = dsTask.PlanID;
                        dsPlan.Find(false, false);
                    }
                }

                // Runs after the using block has closed the connection; it only reads values
                // already loaded into the entities.
                CopyFromDbPlan(dsTask, dsPlan);
                bRet = true;
            }
            catch (Exception)
            {
            }

            return bRet;
        }

        /// <summary>
        /// Updates the task and plan rows when they exist and inserts them otherwise. Returns true
        /// even when an exception stopped it part way, so the result does not show success.
        /// </summary>
        protected bool UpdateToDb(int timeout)
        {
            try
            {
                DsScheduledTasksEntity dsTask;
                DsMaintenancePlansEntity dsPlan;
                using (EntityConnection entityConnection = EntityFactory.CreateConnection(true, timeout))
                {
                    dsTask = EntityFactory.CreateEntity<DsScheduledTasksEntity>(entityConnection);
                    dsPlan = EntityFactory.CreateEntity<DsMaintenancePlansEntity>(entityConnection);
                    bool bTaskExists = LoadScheduledTask(dsTask);
                    bool bPlanExists = false;
                    if (bTaskExists)
                    {
                        dsPlan.PlanID = dsTask.PlanID;
                        // The plan counts as existing only when the task row exists and its PlanID
                        // matches a plan row. A new task therefore always gets a new plan.
                        bPlanExists = dsPlan.Find(false, false) > 0;
                    }
                    // Cached values go onto both entities before either is written, so updates and
                    // inserts both carry the current settings.
                    CopyToDbPlan(dsTask, dsPlan);
                    if (bPlanExists)
                    {
                        dsPlan.Update(false, true);
                    }
                    else
                    {
                        // The plan is inserted first because Save returns its new ID, which must
                        // be in the task's PlanID before the task row is written.
                        dsTask.PlanID = dsPlan.Save();
                    }

                    if (bTaskExists)
                    {
                        dsTask.Update(false, true);
                    }
                    else
                    {
                        // A new task starts with a failed last attempt. The ID returned by Save is
                        // cached, so later calls find this row by ID rather than by name.
                        dsTask.LastAttemptPassed = false;
                        m_taskID = dsTask.Save();
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Applies DB values to the cached info. A null task copies nothing; a null plan applies
        /// only the task columns.
        /// </summary>
        private void CopyFromDbPlan(DsScheduledTasksEntity dsTask, DsMaintenancePlansEntity dsPlan)
        {
            if (dsTask == null)
            {
                return;
            }
            
            // Update info
            lock (m_planInfo)
            {
                // Integer columns are cast straight to the enums, so the stored numbers must match
                // the enum values.
                m_planInfo.Weekday = (DayOfWeek)dsTask.ScheduledDayOfWeek;
                m_planInfo.Recurrence = (EMaintenancePeriods)dsTask.Recurrence;
                m_planInfo.ScheduledTime = dsTask.ScheduledTimeOfDay;
                m_planInfo.NextRunTime = dsTask.NextScheduledTime;
                m_planInfo.LastAttemptTime = dsTask.LastAttemptedTime;
                m_planInfo.Passed = dsTask.LastAttemptPassed;  // Last run information
                m_planInfo.LastRunTime = dsTask.LastSuccessfulTime; // Last success time
                
                // Last run failure message
                if (dsTask.ErrorMessage == System.DBNull.Value)
                {
                    m_planInfo.ErrorMessage = String.Empty;
                }
                else
                {
                    m_planInfo.ErrorMessage = (string)dsTask.ErrorMessage;
                }
            }

            if (dsTask.ErrorMessage != System.DBNull.Value)
            {
                // Update cached error message also
                ErrorMessage = (string)dsTask.ErrorMessage;
            }

            if (dsPlan == null)
            {
                return;
            }

            // Update info
            lock (m_planInfo)
            {
                // DeviceName maps to File, which both FileLocation and BackupDevice return.
                m_planInfo.File = dsPlan.DeviceName;   // this will always override sql source from task
                m_planInfo.FileNameSerialized = dsPlan.SerializeFiles;
                m_planInfo.StaleCount = dsPlan.OlderThan;
                m_planInfo.StaleUnits = (EMaintenancePeriods)dsPlan.OlderThanUnits;
                // Maps the two flags back to a type: both true gives FileBackupAndDelete; backup
                // only gives FileBackup; no backup gives Purge whatever DoPurge holds. Device is
                // never produced here, so a device plan saved as purge-only reads back as Purge.
                if (dsPlan.DoBackup && dsPlan.DoPurge)
                {
                    m_planInfo.PlanType = EMaintenanceTypes.EMaintenanceTypeFileBackupAndDelete;
                }
                else
                {
                    if (dsPlan.DoBackup)
                    {
                        m_planInfo.PlanType = EMaintenanceTypes.EMaintenanceTypeFileBackup;
                    }
                    else
                    {
                        m_planInfo.PlanType = EMaintenanceTypes.EMaintenanceTypePurge;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the cached info to the entities before UpdateToDb writes them. A null task
        /// writes nothing; a null plan sets only the task columns.
        /// </summary>
        private void CopyToDbPlan(DsScheduledTasksEntity dsTask, DsMaintenancePlansEntity dsPlan)
        {
            if (dsTask == null)
            {
                return;
            }

            // Update info
            lock (m_planInfo)
            {
                // Same naming rule as LoadScheduledTask, so a row inserted here can be found again
                // by name before its ID is cached.
                dsTask.Name = PlanType == EMaintenanceTypes.EMaintenanceTypeDevice ? Name : DefaultPlanName;
                dsTask.ScheduledDayOfWeek = (int)m_planInfo.Weekday;
                dsTask.Recurrence = (int)m_planInfo.Recurrence;
                dsTask.ScheduledTimeOfDay = m_planInfo.ScheduledTime;
                dsTask.NextScheduledTime = m_planInfo.NextRunTime;
                dsTask.LastAttemptedTime = m_planInfo.LastAttemptTime;
                dsTask.LastSuccessfulTime = m_planInfo.LastRunTime;
                dsTask.ErrorMessage = m_planInfo.ErrorMessage;
            }

            if (dsPlan == null)
            {
                return;
            }

            lock (m_planInfo)
            {
                dsPlan.DeviceName = m_planInfo.File;
                dsPlan.OlderThan = m_planInfo.StaleCount;
                dsPlan.OlderThanUnits = (int)m_planInfo.StaleUnits;
                dsPlan.Categories = m_planInfo.Categories;
                // Maps the plan type to the two flags: FileBackup gives backup only,
                // FileBackupAndDelete gives both, Purge and Device give purge only. Any other
                // value sets both flags.
                switch (m_planInfo.PlanType)
                {
                    case EMaintenanceTypes.EMaintenanceTypeFileBackup:
                        dsPlan.DoBackup = true;
                        dsPlan.DoPurge = false;
                        break;
                    case EMaintenanceTypes.EMaintenanceTypeFileBackupAndDelete:
                        dsPlan.DoBackup = true;
                        dsPlan.DoPurge = true;
                        break;
                    case EMaintenanceTypes.EMaintenanceTypePurge:
                    case EMaintenanceTypes.EMaintenanceTypeDevice:
                        dsPlan.DoPurge = true;
                        dsPlan.DoBackup = false;
                        break;
                    default: // this case assumed for old plans, for bw compatibility
                        dsPlan.DoBackup = true;
                        dsPlan.DoPurge = true;
                        break;
                }
                dsPlan.SerializeFiles = m_planInfo.FileNameSerialized;
            }
        }
        /// <summary>
        /// Fills the entity with the task row and returns whether it was found. With a cached ID it
        /// looks the row up by ID; otherwise it looks it up by name.
        /// </summary>
        private bool LoadScheduledTask(DsScheduledTasksEntity entity)
        {
            if (m_taskID != int.MinValue)
            {
                entity.TaskID = m_taskID;
                return (entity.Find(false, false) > 0);
            }

            // Look the task up by name
            entity.Name = (PlanType == EMaintenanceTypes.EMaintenanceTypeDevice) ? Name : DefaultPlanName;
            bool bRet = false;
            if (entity.Find(false, true) > 0)
            {
                // The found ID is cached, so every later call takes the ID branch above.
                m_taskID = entity.TaskID;
                bRet = true;
            }

            return bRet;
        }

        #region Properties

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.Name;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.Name = value;
                }
            }
        }
        
        /// <summary>
        /// ID
        /// </summary>               
        public int ID
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.ID;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.ID = value;
                }
            }
        }

        /// <summary>
        /// PlanType
        /// </summary>
        public EMaintenanceTypes PlanType
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.PlanType;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.PlanType = value;
                }
                // Setting PlanType also replaces Name with the name derived from the type. A Name
                // set before this is lost, so any custom Name must be set afterwards.
                Name = Utils.NameFromPlanType(value);
            }
        }

        /// <summary>
        /// RunStatus
        /// </summary>       
        public EPlanRunStatus RunStatus
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.RunStatus;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.RunStatus = value;
                }
            }
        }

        /// <summary>
        /// CompleteTime
        /// </summary> 
        public DateTime CompleteTime
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.CompleteTime;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.CompleteTime = value;
                }
            }
        }

        /// <summary>
        /// Recurrence
        /// </summary>
        public EMaintenancePeriods Recurrence
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.Recurrence;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.Recurrence = value;
                }
            }
        }

        /// <summary>
        /// WeekDay
        /// </summary>
        public DayOfWeek WeekDay
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.Weekday;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.Weekday = value;
                }
            }
        }

        /// <summary>
        /// ScheduledTime
        /// </summary>
        public DateTime ScheduledTime
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.ScheduledTime;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.ScheduledTime = value;
                }
            }
        }

        /// <summary>
        /// NextRunTime
        /// </summary>
        public DateTime NextRunTime
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.NextRunTime;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.NextRunTime = value;
                }
            }
        }

        /// <summary>
        /// LastAttemptTime
        /// </summary>
        public DateTime LastAttemptTime
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.LastAttemptTime;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.LastAttemptTime = value;
                }
            }
        }

        /// <summary>
        /// LastRunTime
        /// </summary>
        public DateTime LastRunTime
        {
            get
            {
                // Read-only; it changes only when task values are loaded from the DB.
                lock (m_planInfo)
                {
                    return m_planInfo.LastRunTime;
                }
            }
        }

        /// <summary>
        /// Passed
        /// </summary>
        public bool Passed
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.Passed;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.Passed = value;
                }
            }
        }

        /// <summary>
        /// ErrorMessage
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.ErrorMessage;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.ErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// DbName
        /// </summary>         
        public string DbName
        {
            get
            {
                // Read-only; set only through UpdateDBInformation.
                lock (m_planInfo)
                {
                    return m_planInfo.DbName;
                }
            }
        }

        /// <summary>
        /// DbSource
        /// </summary>                   
        public string DbSource
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.DbSource;
                }
            }
        }

        /// <summary>
        /// FileLocation
        /// </summary>
        public string FileLocation
        {
            get
            {
                lock (m_planInfo)
                {
                    // Same field as BackupDevice; the DB stores it as the plan's DeviceName.
                    return m_planInfo.File;
                }
            }
        }

        /// <summary>
        /// FilesSerialized
        /// </summary>
        public bool FilesSerialized
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.FileNameSerialized;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.FileNameSerialized = value;
                }
            }
        }

        /// <summary>
        /// IsBackup
        /// </summary>
        public bool IsBackup
        {
            get
            {
                lock (m_planInfo)
                {
                    // True only for plain backup. Backup-and-delete plans report false here and
                    // true from IsBackupAndDelete.
                    return (m_planInfo.PlanType == EMaintenanceTypes.EMaintenanceTypeFileBackup);
                }
            }
        }

        /// <summary>
        /// IsPurge
        /// </summary>
        public bool IsPurge
        {
            get
            {
                lock (m_planInfo)
                {
                    // Device plans count as purge, matching CopyToDbPlan, which stores them with
                    // purge only.
                    return (m_planInfo.PlanType == EMaintenanceTypes.EMaintenanceTypePurge ||
                            m_planInfo.PlanType == EMaintenanceTypes.EMaintenanceTypeDevice);
                }
            }
        }

        /// <summary>
        /// IsBackupAndDelete
        /// </summary>
        public bool IsBackupAndDelete
        {
            get
            {
                lock (m_planInfo)
                {
                    return (m_planInfo.PlanType == EMaintenanceTypes.EMaintenanceTypeFileBackupAndDelete);
                }
            }
        }

        /// <summary>
        /// Categories
        /// </summary>
        public string Categories
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.Categories;
                }
            } // get
        } // property Categories

        /// <summary> 
        /// Stale Count
        /// </summary>
        public int StaleCount
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.StaleCount;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.StaleCount = value;
                }
            }
        }

        /// <summary>
        /// Stale Units
        /// </summary>
        public EMaintenancePeriods StaleUnits
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.StaleUnits;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.StaleUnits = value;
                }
            }
        }

        /// <summary>
        /// BackupDevice
        /// </summary>
        public string BackupDevice
        {
            get
            {
                lock (m_planInfo)
                {
                    return m_planInfo.File;
                }
            }
            set
            {
                lock (m_planInfo)
                {
                    m_planInfo.File = value;
                }
            }
        }

        /// <summary>
        /// IsTimeToRun
        /// </summary>
        public bool IsTimeToRun
        {
            get
            {
                lock (m_planInfo)
                {
                    // A plan with no next run time set is never due.
                    if (DbMaintenanceInfo.IsUninitialized(m_planInfo.NextRunTime))
                    {
                        return false;
                    }
                    // Due once remote UTC now reaches or passes NextRunTime. For example, with
                    // NextRunTime at 02:00, a check at 01:59 gives false and a check at 02:00
                    // gives true.
                    return DateTime.Compare(RemoteMaintenanceCalc.Instance.ToRemoteUTC(DateTime.UtcNow), m_planInfo.NextRunTime) >= 0;
                }
            }
        }

        public bool LoadedFromDb
        {
            // Set only by UpdatePlan.
            get { return m_bDbLoaded; }
        }
        
        public string ConnectionString
        {
            get { return m_sConnectionStr; }
            set { m_sConnectionStr = value; }
        }

        public bool UseTape
        {
            get { return m_bUseTape; }
            set { m_bUseTape = value; }
        }

        public bool Differential
        {
            get { return m_bDifferential; }
            set { m_bDifferential = value; }
        }

        public bool IsOneShot
        {
            get { return m_bOneShot; }
            set { m_bOneShot = value; }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Default constructor creates a DbMaintenancePlan object with no plan information.
        /// </summary>
        public DbMaintenancePlan()
        {
            // Rebuilding DateTime.MaxValue from its parts drops the sub-second ticks, so the
            // default LastAttemptTime is the last whole second of DateTime.MaxValue, not MaxValue
            // itself.
            DateTime dtMax = DateTime.MaxValue;
            LastAttemptTime = new DateTime(
                dtMax.Year,
                dtMax.Month,
                dtMax.Day,
                dtMax.Hour,
                dtMax.Minute,
                dtMax.Second);
        }

        /// <summary>
        /// this() runs first, so the default LastAttemptTime is in place before UpdatePlan
        /// overwrites it from the DB or the task.
        /// </summary>
        public DbMaintenancePlan(DataServiceMaintenanceTasksTask task, int timeout, bool readFromTask) : this()
        {
            UpdatePlan(task, timeout, readFromTask);
        }
        #endregion Constructors

        #region Constructors

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="rhs">Plan to construct from</param>
        public DbMaintenancePlan(DbMaintenancePlan rhs)
        {
            // Does not chain to the default constructor, so the default LastAttemptTime is not set
            // here. CopyVitals is virtual, so a subclass override runs before the subclass
            // constructor body.
            CopyVitals(rhs);
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Toggle a purge category on or off
        /// </summary>
        public void SelectCategory(EMaintenanceCategoryBits which, bool bOnOff)
        {            
            // The enum value is used directly as the bit index.
            m_categories.Toggle((int)which, bOnOff);
        }

        /// <summary>
        /// Clear all purge categories
        /// </summary>
        public void ClearCategories()
        {
            m_categories.Clear();
        }

        /// <summary>
        /// GetInfo
        /// </summary>
        /// <param name="info"></param>
        public void GetInfo(DbMaintenanceInfo info)
        {
            lock (m_planInfo)
            {
                // The copy is made under the lock, so the caller gets a consistent snapshot.
                info.CopyVitals(m_planInfo);
            }
        }

        /// <summary>
        /// Calculates the next run time and sets the NextRunTime property
        /// </summary>
        public void CalculateNextRunTime()
        {
            RemoteMaintenanceCalc remoteMaintenanceCalc = RemoteMaintenanceCalc.Instance;
            lock (m_planInfo)
            {
                // The calculator works on the live info while the lock is held, and no other
                // accessor can read a half-updated schedule.
                remoteMaintenanceCalc.CalcNextRunTime(m_planInfo);
            }
        }

        public string GetStaleUnitsString()
        {
            // Only days, weeks and months have display text; any other unit gives an empty string.
            switch (StaleUnits)
            {
                case EMaintenancePeriods.EMaintenancePeriodDays:
                    return BtStrings.IDS_DAYS;
                case EMaintenancePeriods.EMaintenancePeriodWeeks:
                    return BtStrings.IDS_WEEKS;
                case EMaintenancePeriods.EMaintenancePeriodMonths:
                    return BtStrings.IDS_MONTHS;
                default:
                    break;
            }
            return String.Empty;
        }

        /// <summary>
        /// Set DB information
        /// </summary>
        public bool UpdateDBInformation(string dbsource, string dbname)
        {
            lock (m_planInfo)
            {
                m_planInfo.DbSource = dbsource;
                // The helper is given the raw source, and its FullName is read back as the
                // display-friendly form; DbSource keeps the raw value.
                m_nameHelper.FullName = dbsource;
                m_planInfo.DisplayFriendlyDbSource = m_nameHelper.FullName;
                m_planInfo.DbName = dbname;
            }
            // Always returns true.
            return true;
        }
        #endregion Public methods

        
        /// <summary>
        /// Protected virtual copy constructor. This allows subclasses to override
        /// the copy operations and perform subclass specific copies from
        /// a base class pointer.
        /// </summary>
        /// <param name="rhs">Plan to copy from</param>
        protected virtual void CopyVitals(DbMaintenancePlan rhs)
        {
            lock (m_planInfo)
            {
                // Copies the info into this plan's own object. The connection string and the
                // loaded flag are not copied, and neither is the name helper.
                m_planInfo.CopyVitals(rhs.m_planInfo);
            }
            m_taskID = rhs.m_taskID;
            m_bUseTape = rhs.m_bUseTape;
            m_bDifferential = rhs.m_bDifferential;
            // Assigns rhs's flag value into this plan's own BitFlags instance rather than sharing
            // rhs's instance.
            m_categories.Flags = rhs.m_categories.Flags;

            m_bOneShot = rhs.m_bOneShot;
        }

        private string GetCategoryName(EMaintenanceCategoryBits cat)
        {
            // Maps each category to a four-letter code. AllCategories and any unknown value both
            // give "ALLR".
            switch (cat)
            {
                case EMaintenanceCategoryBits.BtMessages:
                    return "BTMS";  
                case EMaintenanceCategoryBits.BtLabelImages:
                    return "BTLI";  
                case EMaintenanceCategoryBits.BtLabelData:
                    return "BTLD";  
                case EMaintenanceCategoryBits.BtPrintJobs:
                    return "BTPJ";  
                case EMaintenanceCategoryBits.BtFormatBlobs:
                    return "BTFB";  
                case EMaintenanceCategoryBits.BtFormats:
                    return "BTFM";  
                case EMaintenanceCategoryBits.AppMessages:
                    return "APMS";  
                case EMaintenanceCategoryBits.PmPrinterEvents:
                    return "PMPR";
                case EMaintenanceCategoryBits.PmInventoryEvents:
                    return "PMIN"; 
                case EMaintenanceCategoryBits.ScSecurityEvents:
                    return "SCEV";  
                case EMaintenanceCategoryBits.AllCategories:
                    return "ALLR";  
                default:
                    return "ALLR";  
            }
        }

        /// <summary>
        /// Builds the plan state for a task. DB values win unless readFromTask is set or no task
        /// row exists; in those cases the task values replace them and are saved on the primary
        /// host.
        /// </summary>
        private void UpdatePlan(DataServiceMaintenanceTasksTask task, int timeout, bool readFromTask)
        {
            // Determine if the database software is remote and support remote maintenance
            DbMaintenanceOwner dbMaintenanceOwner = DbMaintenanceOwner.Instance;

            // The DB is read first, so a plan already stored keeps its own schedule and run
            // history.
            m_bDbLoaded = LoadFromDb(timeout);
            // Name is rebuilt from the loaded type. The setter is bypassed because the PlanType
            // value is unchanged here.
            m_planInfo.Name = Utils.NameFromPlanType(PlanType);

            // Only a missing next run time is computed. A stored one is kept, so a loaded schedule
            // is not moved.
            if (DbMaintenanceInfo.IsUninitialized(m_planInfo.NextRunTime))
            {
                CalculateNextRunTime();
            }
            // no need to update from task if the scheduled task already exists in the DB
            if (m_bDbLoaded && readFromTask == false)
            {
                return;
            }

            // Values from the task replace what was loaded, so the name and the next run time are
            // computed again from them.
            m_planInfo.LoadFromTask(task);
            m_planInfo.Name = Utils.NameFromPlanType(PlanType);
            CalculateNextRunTime();

            // Category bit 10 is turned on every time the plan is rebuilt from the task.
            m_categories.Toggle(10, true);

            // Only save to the DB if we are operating on the server that owns maintenance
            if (dbMaintenanceOwner.IsPrimaryMaintenanceHost)
            {
                // Its result is ignored and its exceptions are swallowed inside it, so the cached
                // plan stays as built even if the save fails.
                UpdateToDb(timeout);
            }
        }
    }
}
