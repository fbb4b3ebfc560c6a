/*
 * Prepares a SQLite logging database: on initialization it looks for the IntegrationMessages table
 * in sqlite_master and, only when the table is missing, creates it and then adds its indexes
 * through Seed. A database that already has the table is left as it is, including its rows and
 * indexes.
 */
using System.Data.Entity;
using System.Linq;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    /// <summary>
    /// Creates the IntegrationMessages table and its indexes where the database file lacks them
    /// (the SQLite provider creates no schema); stored messages are kept.
    /// </summary>
    public class LoggingDbInitializer : IDatabaseInitializer<LoggingDbContext>
    {
        /// <summary>
        /// The statement has no IF NOT EXISTS, so it depends on the sqlite_master check that runs
        /// before it.
        /// </summary>
        private const string CreateMessagesTable =
            "CREATE TABLE IntegrationMessages (MessageID integer PRIMARY KEY, InstanceID uniqueidentifier NOT NULL, " +
            "MessageTimestampTicks bigint NOT NULL, MessageTimestamp datetime NOT NULL, MessageNumber int NOT NULL, " +
            "Severity nvarchar, Message nvarchar, User nvarchar, MachineName nvarchar, Source nvarchar, ServiceSource nvarchar, " +
            "ServiceInstanceName nvarchar, MessageType int NOT NULL, IntegrationActionState nvarchar, " +
            "ActionGUID uniqueidentifier NOT NULL, ParentGUID uniqueidentifier NOT NULL, IntegrationGUID uniqueidentifier NOT NULL, " +
            "ConnectionGUID uniqueidentifier NOT NULL, IntegrationEventGUID uniqueidentifier NOT NULL, " +
            "IntegrationFileGUID uniqueidentifier NOT NULL, ActionName nvarchar, IntegrationName nvarchar, IntegrationFileName nvarchar)";

        public void InitializeDatabase(LoggingDbContext context)
        {
            // SQLite returns count(*) as a 64-bit integer, hence long; a count of zero means the
            // table is absent.
            if (context.Database.SqlQuery<long>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = 'IntegrationMessages'").Single() == 0)
            {
                context.Database.ExecuteSqlCommand(CreateMessagesTable);
                Seed(context);
            }
        }

        /// <summary>
        /// Runs only right after the table is created; the CREATE INDEX statements have no IF NOT
        /// EXISTS and would fail if an index already existed.
        /// </summary>
        protected virtual void Seed(LoggingDbContext context)
        {

            // Create Table indexes
            CreateIndex("IntegrationMessages", "MessageID", context);
            CreateIndex("IntegrationMessages", "MessageTimestampTicks", context);
            CreateIndex("IntegrationMessages", "InstanceID", context);
            CreateIndex("IntegrationMessages", "Severity", context);
            CreateIndex("IntegrationMessages", "MessageTimestamp", context);
            
            context.SaveChanges();
        }

        private void CreateIndex(string tableName, string field, DbContext context)
        {
            // Example: field Severity on table IntegrationMessages gives CREATE INDEX IX_Severity
            // ON IntegrationMessages (Severity); the index name depends only on the field, so it
            // must be unique across the database.
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
