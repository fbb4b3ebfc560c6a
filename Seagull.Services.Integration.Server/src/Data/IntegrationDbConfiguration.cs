using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace Seagull.Services.Integration.Server.Data
{
    /// <summary>
    /// Entity Framework's registration of the SQLite provider that keeps the integration and
    /// logging tables; EF finds it beside IntegrationDbContext, so no configuration file entries are
    /// needed (a host that also runs other contexts names it as its codeConfigurationType).
    /// </summary>
    public class IntegrationDbConfiguration : DbConfiguration
    {
        public IntegrationDbConfiguration()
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
}
