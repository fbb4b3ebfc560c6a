/*
 * Exposes the service-settings table as the context's only set; the two constructors differ only
 * in where the connection string for the SQLite connection factory comes from.
 */
using System.Data.Entity;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    /// <summary>
    /// Entity Framework context over a SQLite file (the provider is registered by PrintSchedulerDbConfiguration).
    /// </summary>
    public class PrintSchedulerDbContext : DbContext
    {
        private static readonly PrintSchedulerDbConfigurationSingleton _dbConfiguration =
            PrintSchedulerDbConfigurationSingleton.Instance;

        public PrintSchedulerDbContext()
        {
            // Database.DefaultConnectionFactory is static, so each constructor call replaces the
            // factory for every context created afterwards, not just this one.
            Database.DefaultConnectionFactory =
                new SQLiteConnectionFactory(_dbConfiguration.ConnectionString);
        }

        public PrintSchedulerDbContext(string connectionString)
        {
            Database.DefaultConnectionFactory =
                new SQLiteConnectionFactory(connectionString);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Registered during model building, which happens before Entity Framework initializes
            // the database on first use, so PrintSchedulerDbInitializer rather than the default
            // initializer prepares the schema.
            Database.SetInitializer<PrintSchedulerDbContext>(new PrintSchedulerDbInitializer());
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<ServiceSettingsEntity> Settings { get; set; }
    }
}
