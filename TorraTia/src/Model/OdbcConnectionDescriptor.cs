using System.Data.Common;
using System.Data.Odbc;
using Seagull.Data.Core;
using TorraTia.DataAccess;

namespace TorraTia.Model
{
    /// <summary>
    /// A connection through an ODBC data source (DSN) or driver: the connection string's keys as the connection's
    /// server, database and logon, read through the ODBC provider's schema.
    /// </summary>
    public class OdbcConnectionDescriptor : ConnectionDescriptorBase
    {
        public OdbcConnectionDescriptor(string connectionString)
            : base(ConnectionType.ODBC)
        {
            Builder = new OdbcConnectionStringBuilder(connectionString);
            SchemaProvider = new DbSchemaProviderOdbc(OdbcFactory.Instance, new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.ODBC)));
        }

        public override string ConnectionString
        {
            get { return Builder.ConnectionString; }
            set { Builder.ConnectionString = value; }
        }

        public override string DataSource
        {
            get { return GetStringValue("Dsn"); }
            set { Builder["Dsn"] = value; }
        }

        public override string DatabaseName
        {
            get { return GetStringValue("Database"); }
            set { Builder["Database"] = value; }
        }

        public override string UserName
        {
            get { return GetStringValue("Uid"); }
            set { Builder["Uid"] = value; }
        }

        public override string Password
        {
            get { return GetStringValue("Pwd"); }
            set { Builder["Pwd"] = value; }
        }

        public override DbConnection CreateConnection()
        {
            return new OdbcConnection(ConnectionString);
        }
    }
}
