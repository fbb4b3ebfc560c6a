using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    /// <summary>
    /// Entity Framework's registration of the SQLite provider that keeps the settings database; EF finds it beside
    /// PrintSchedulerDbContext, so no configuration file entries are needed.
    /// </summary>
    public class PrintSchedulerDbConfiguration : DbConfiguration
    {
        public PrintSchedulerDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        /// <summary>A SQLite connection names no factory of its own: this gives it SQLite's.</summary>
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            private static readonly PropertyInfo ConnectionFactory = typeof(DbConnection).GetProperty("DbProviderFactory", BindingFlags.NonPublic | BindingFlags.Instance);

            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : (DbProviderFactory)ConnectionFactory.GetValue(connection, null);
            }
        }
    }

    /// <summary>Opens contexts on the SQLite database of the given connection string.</summary>
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        private readonly string _connectionString;

        public SQLiteConnectionFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(_connectionString);
        }
    }
}
