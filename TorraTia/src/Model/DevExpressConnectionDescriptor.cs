/*
 * Describes a connection whose schema is read by the SQL Server schema provider. The provider is
 * built from the ADO.NET factory registered under the invariant name System.Data.SqlClient.
 */
using System.Data.Common;
using Seagull.Data.Core;
using TorraTia.DataAccess;

namespace TorraTia.Model
{
    class DevExpressConnectionDescriptor : ConnectionDescriptorBase
    {
        static readonly string ProviderFactoryName = "System.Data.SqlClient";

        public DevExpressConnectionDescriptor(string connectionString)
            : base(ConnectionType.DevExpress)
        {
            // The schema provider is created eagerly. DbProviderFactories.GetFactory throws if
            // that invariant name is not registered.
            SchemaProvider = new DbSchemaProviderSqlServer(
                                          DbProviderFactories.GetFactory(ProviderFactoryName),
                                          new DescriptorFactory(
                                              new DefaultSyntaxHelper(DbConnectionType)));
        }
    }
}
