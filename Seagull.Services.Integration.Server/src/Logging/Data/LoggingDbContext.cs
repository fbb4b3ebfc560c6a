using System.Data.Entity;
using System.Data.SQLite;
using Seagull.Services.Integration.Server.Data;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    /// <summary>
    /// Entity Framework context over the logged messages, kept in the integration database file.
    /// </summary>
    public class LoggingDbContext : DbContext
    {
        static LoggingDbContext()
        {
            Database.SetInitializer(new LoggingDbInitializer());
        }

        public LoggingDbContext()
            : base(new SQLiteConnection(IntegrationDbConfigurationSingleton.Instance.ConnectionString), true)
        {
        }

        public DbSet<MessageEntity> Messages { get; set; }
    }
}
