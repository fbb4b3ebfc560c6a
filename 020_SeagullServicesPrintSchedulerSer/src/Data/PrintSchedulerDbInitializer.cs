using System.Data.Entity;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    /// <summary>
    /// The database file is dropped and recreated whenever the entity model changes, so stored
    /// settings are lost after a schema change.
    /// </summary>
    public class PrintSchedulerDbInitializer : DropCreateDatabaseIfModelChanges<PrintSchedulerDbContext>
    {
        protected override void Seed(PrintSchedulerDbContext context)
        {
            base.Seed(context);
            context.SaveChanges();
        }

        /// <summary>
        /// The field name is used both as the column and in the index name, e.g. field Name on
        /// table T gives IX_Name ON T (Name).
        /// </summary>
        void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
