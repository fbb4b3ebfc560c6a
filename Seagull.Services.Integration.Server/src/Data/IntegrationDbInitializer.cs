using System.Data.Entity;

namespace Seagull.Services.Integration.Server.Data
{
    /// <summary>
    /// Creates the Integration_Files table where the database file lacks it (the SQLite provider
    /// creates no schema); stored files are kept.
    /// </summary>
    public class IntegrationDbInitializer : IDatabaseInitializer<IntegrationDbContext>
    {
        private const string CreateFilesTable =
            "CREATE TABLE IF NOT EXISTS Integration_Files (FileID integer PRIMARY KEY, GUID uniqueidentifier NOT NULL, " +
            "Name nvarchar, SourcePath nvarchar, Contents blob)";

        public void InitializeDatabase(IntegrationDbContext context)
        {
            context.Database.ExecuteSqlCommand(CreateFilesTable);
            Seed(context);
        }

        protected virtual void Seed(IntegrationDbContext context)
        {
            context.SaveChanges();
        }

        private void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
