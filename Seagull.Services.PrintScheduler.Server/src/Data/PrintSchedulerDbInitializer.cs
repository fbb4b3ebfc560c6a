/*
 * InitializeDatabase runs the raw CREATE statement through the context and then calls Seed, which
 * only saves pending changes; a subclass can override Seed to add rows.
 */
using System.Data.Entity;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    /// <summary>
    /// Creates the settings table of ServiceSettingsEntity where the database file lacks it (the
    /// SQLite provider creates no schema); stored settings are kept.
    /// </summary>
    public class PrintSchedulerDbInitializer : IDatabaseInitializer<PrintSchedulerDbContext>
    {
        /// <summary>
        /// Column names and types must match the ServiceSettingsEntity properties, since Entity
        /// Framework maps each property to a column of the same name. IF NOT EXISTS leaves an
        /// existing table untouched, so a column added here is not added to an older file.
        /// ServiceSettingsID as integer PRIMARY KEY lets SQLite assign the key on insert.
        /// </summary>
        private const string CreateSettingsTable =
            "CREATE TABLE IF NOT EXISTS PrintScheduler_ServiceSettings (ServiceSettingsID integer PRIMARY KEY, " +
            "PrintEngineSetting_NumberOfPrintEngines int NOT NULL, PrintEngineSetting_StartupCommand nvarchar, " +
            "PrintEngineSetting_DesktopHeap int NOT NULL, PrintEngineSetting_RestartMethod int NOT NULL, " +
            "PrintEngineSetting_Recoverable bit NOT NULL, PrintEngineSetting_RecoverableQueueName nvarchar, " +
            "PrintEngineSetting_DynamicEngineScaling bit NOT NULL, PrintEngineSetting_StartOnDemand bit NOT NULL, " +
            "PrintEngineSetting_MaxDynamicEngines int NOT NULL, PrintEngineSetting_IdleShutdownTimeout int NOT NULL, " +
            "CacheSetting_OpenDocumentLimit int NOT NULL, CacheSetting_OpenDocumentIdleTime int NOT NULL, " +
            "CacheSetting_OpenDocumentRefreshTime int NOT NULL, RecoverySetting_TerminateAndRestartUnresponsivePrintEngine bit NOT NULL, " +
            "RecoverySetting_TimeBeforeRestartMilliseconds int NOT NULL, RecoverySetting_ResendFailedJobs bit NOT NULL, " +
            "RecoverySetting_ResendFailedJobsRetries int NOT NULL)";

        public void InitializeDatabase(PrintSchedulerDbContext context)
        {
            context.Database.ExecuteSqlCommand(CreateSettingsTable);
            Seed(context);
        }

        protected virtual void Seed(PrintSchedulerDbContext context)
        {
            context.SaveChanges();
        }

        /// <summary>
        /// For field Name and table T this builds CREATE INDEX IX_Name ON T (Name). Names go in
        /// unquoted and there is no IF NOT EXISTS, so a second call for the same field fails.
        /// </summary>
        void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
