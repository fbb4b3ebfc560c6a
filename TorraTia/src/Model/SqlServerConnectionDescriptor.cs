/*
 * Describes a SQL Server connection whose settings all live in one SqlConnectionStringBuilder. The
 * constructor parses the given string into that builder and creates the SQL Server schema
 * provider. Every property then reads or writes the matching builder keyword, so ConnectionString
 * reflects the latest edits. CreateConnection turns the assembled string into a SqlConnection.
 */
using System.Data.Common;
using System.Data.SqlClient;
using TorraTia.DataAccess;
using Core = Seagull.Data.Core;

namespace TorraTia.Model
{
    /// <summary>
    /// Connection descriptor for SQL Server connections.
    /// </summary>
    public class SqlServerConnectionDescriptor : ConnectionDescriptorBase
    {
        public override string ConnectionString
        {
            get
            {
                return SqlBuilder.ConnectionString;
            }
            set
            {
                // Assigning ConnectionString clears and re-parses every builder key, so an
                // unchanged string is skipped.
                if (SqlBuilder.ConnectionString == value)
                    return;
                SqlBuilder.ConnectionString = value;
            }
        }

        public override int ConnectionTimeout
        {
            // ConnectTimeout counts seconds, and SqlConnectionStringBuilder defaults it to 15.
            get { return SqlBuilder.ConnectTimeout; }
            set { SqlBuilder.ConnectTimeout = value; }
        }

        public override string DataSource
        {
            get { return SqlBuilder.DataSource; }

            set { SqlBuilder.DataSource = value; }
        }

        public override string DatabaseName
        {
            get { return SqlBuilder.InitialCatalog; }

            set { SqlBuilder.InitialCatalog = value; }
        }

        public override string UserName
        {
            get { return SqlBuilder.UserID; }

            set { SqlBuilder.UserID = value; }
        }

        public override string Password
        {
            get { return SqlBuilder.Password; }

            set { SqlBuilder.Password = value; }
        }

        public override bool WindowsLogon
        {
            get { return SqlBuilder.IntegratedSecurity; }
            set { SqlBuilder.IntegratedSecurity = value; }
        }

        public override bool StandardLogon
        {
            get { return !WindowsLogon; }
            // StandardLogon has no field of its own: it is the inverse of IntegratedSecurity, so
            // setting it true turns Windows logon off.
            set { WindowsLogon = !value; }
        }

        private static readonly string ProviderFactoryName = "System.Data.SqlClient";

        private SqlConnectionStringBuilder SqlBuilder { get { return Builder as SqlConnectionStringBuilder; } }

        /// <summary>
        /// Constructor to initialize Connection String
        /// </summary>
        /// <param name="connectionString"></param>
        public SqlServerConnectionDescriptor(string connectionString )
            : base(Core.ConnectionType.SqlServer)
        {
            // A malformed string makes this constructor throw before Builder or SchemaProvider is
            // assigned.
            var builder = new SqlConnectionStringBuilder(connectionString);
            Builder = builder;
            SchemaProvider = new DbSchemaProviderSqlServer(DbProviderFactories.GetFactory(ProviderFactoryName), new DescriptorFactory(new DefaultSyntaxHelper(Core.ConnectionType.SqlServer)));
            WindowsLogon = builder.IntegratedSecurity;
        }

        /// <summary>
        /// Create DbConnection
        /// </summary>
        /// <returns></returns>        
        public override DbConnection CreateConnection()
        {
            // Each call returns a new, unopened SqlConnection built from the current builder
            // string; the caller opens and disposes it.
            return new SqlConnection(ConnectionString);
        }
    }
}
