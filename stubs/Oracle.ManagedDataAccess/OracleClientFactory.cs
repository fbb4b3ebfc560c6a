// Stand-in for Oracle.ManagedDataAccess (the Oracle .NET provider): its provider factory and connection string builder,
// as the connection wizard (014) uses them. Like the rest of this stand-in, the work is handed to System.Data.Odbc.
using System.Data.Common;
using System.Data.Odbc;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public override DbConnection CreateConnection() { return new OracleConnection(string.Empty); }

        public override DbDataAdapter CreateDataAdapter() { return new OdbcDataAdapter(); }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new OracleConnectionStringBuilder(string.Empty); }
    }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }
    }
}
