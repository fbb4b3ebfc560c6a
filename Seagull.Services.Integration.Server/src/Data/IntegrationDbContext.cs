using System.Data.Entity;
using System.Data.SQLite;

namespace Seagull.Services.Integration.Server.Data
{
    /// <summary>
    /// Entity Framework context over the integration database file of
    /// IntegrationDbConfigurationSingleton.
    /// </summary>
    public class IntegrationDbContext : DbContext
    {
        static IntegrationDbContext()
        {
            Database.SetInitializer(new IntegrationDbInitializer());
        }

        public IntegrationDbContext()
            : base(new SQLiteConnection(IntegrationDbConfigurationSingleton.Instance.ConnectionString), true)
        {
        }

        public DbSet<IntegrationFileEntity> IntegrationFiles { get; set; }
    }
}
