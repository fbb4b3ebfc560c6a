using System.Data.Entity;

namespace Seagull.Services.Integration.Server.Data
{
    /// <summary>
    /// Seed runs only when the database is created or recreated after a model change, so anything
    /// added here is lost and redone on each recreation.
    /// </summary>
    public class IntegrationDbInitializer : DropCreateDatabaseIfModelChanges<IntegrationDbContext>
    {
        protected override void Seed(IntegrationDbContext context)
        {
            base.Seed(context);

            context.SaveChanges();
        }

        private void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0} ON {1} ({0})", field, tableName));
        }
    }
}
