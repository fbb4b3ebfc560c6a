// Stand-in for IBM.Data.DB2 (the IBM Data Server .NET provider): its provider factory and connection string builder,
// as the connection wizard (014) uses them. Like the rest of this stand-in, the work is handed to System.Data.Odbc.
using System.Data.Common;
using System.Data.Odbc;

namespace IBM.Data.DB2
{
    public sealed class DB2Factory : DbProviderFactory
    {
        public static readonly DB2Factory Instance = new DB2Factory();

        public override DbConnection CreateConnection() { return new DB2Connection(string.Empty); }

        public override DbDataAdapter CreateDataAdapter() { return new OdbcDataAdapter(); }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DB2ConnectionStringBuilder(string.Empty); }
    }

    /// <summary>The connection string's user, password, server and database (ODBC's UID, PWD, Server and Database keys).</summary>
    public sealed class DB2ConnectionStringBuilder : DbConnectionStringBuilder
    {
        public DB2ConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public string UserID { get { return Get("UID"); } set { this["UID"] = value; } }

        public string Password { get { return Get("PWD"); } set { this["PWD"] = value; } }

        public string Server { get { return Get("Server"); } set { this["Server"] = value; } }

        public string Database { get { return Get("Database"); } set { this["Database"] = value; } }

        private string Get(string key) { object value; return TryGetValue(key, out value) ? (string)value : string.Empty; }
    }
}
