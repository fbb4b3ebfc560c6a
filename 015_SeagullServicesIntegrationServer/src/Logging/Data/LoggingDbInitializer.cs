using System.Data.Entity;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    public class LoggingDbInitializer : DropCreateDatabaseIfModelChanges<LoggingDbContext>
    {
        protected override void Seed(LoggingDbContext context)
        {
            base.Seed(context);

            // Create Table indexes
            CreateIndex("Messages", "MessageID", context);
            // Each index is named IX_ plus the column, so two tables indexing a column of the same
            // name would collide.
            CreateIndex("Messages", "MessageTimestampTicks", context);
            CreateIndex("Messages", "InstanceID", context);
            CreateIndex("Messages", "Severity", context);
            CreateIndex("Messages", "MessageTimestamp", context);
            
            // The indexes are created by direct SQL, so this save only commits tracked entity
            // changes.
            context.SaveChanges();
        }

        /// <summary>
        /// The arguments are formatted straight into SQL, so only fixed identifiers may be passed.
        /// </summary>
        private void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
