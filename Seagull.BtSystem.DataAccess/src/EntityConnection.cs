using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Seagull.BtSystem.DataAccess
{
    public enum ETableLockType
    {
        None,
        HoldLocks,
        Blocking
    }

    public delegate bool EntityOperation(object clientData);

    /// <summary>
    /// A connection to the System Database (SQL Server, through SqlClient) with at most one open
    /// transaction. When TestSchemaVersion is set, Open also checks that the database holds the
    /// schema version this build expects. A connection that cannot be opened fails with an
    /// EntityException that reports the connection as broken.
    /// </summary>
    public class EntityConnection : IDisposable
    {
        private readonly SqlConnection m_connection;
        private SqlTransaction m_transaction;

        internal EntityConnection(string connectionString, bool testSchemaVersion)
        {
            m_connection = new SqlConnection(connectionString);
            TestSchemaVersion = testSchemaVersion;
        }

        public bool TestSchemaVersion { get; set; }

        public DbConnection Connection { get { return m_connection; } }

        public bool IsOpen { get { return m_connection.State == ConnectionState.Open; } }

        /// <summary>A command on this connection, inside its transaction if one is open.</summary>
        public DbCommand Command
        {
            get
            {
                SqlCommand command = m_connection.CreateCommand();
                command.Transaction = m_transaction;
                return command;
            }
        }

        public void Open()
        {
            if (IsOpen)
                return;
            try
            {
                m_connection.Open();
            }
            catch (Exception ex)
            {
                throw new EntityException(ex.Message, ex, true);
            }
            if (TestSchemaVersion)
            {
                int version;
                string build;
                if (!DbSchemaVersion.GetVersion(m_connection, out version, out build) || version != DbSchemaVersion.ExpectedSchemaVersion)
                    throw new DbSchemaVersionException(version, DbSchemaVersion.ExpectedSchemaVersion);
            }
        }

        public void ChangeDatabase(string database)
        {
            m_connection.ChangeDatabase(database);
        }

        public void BeginTransaction()
        {
            Open();
            if (m_transaction == null)
                m_transaction = m_connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (m_transaction != null)
            {
                m_transaction.Commit();
                m_transaction = null;
            }
        }

        public void Close()
        {
            if (m_transaction != null)
            {
                m_transaction.Rollback();
                m_transaction = null;
            }
            m_connection.Close();
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            finally
            {
                m_connection.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates the System Database's connections and entities.
    /// </summary>
    public static class EntityFactory
    {
        private static readonly IDbUpdateScripts s_updateScripts = new SqlClient.SqlUpdateScripts();
        private static readonly SqlClient.SqlAssistant s_sqlAssistant = new SqlClient.SqlAssistant();

        public static string ConnectionString
        {
            get { return DbProviderProperties.Instance.ConnectionString; }
        }

        public static DbProviderFactory DbFactory { get { return SqlClientFactory.Instance; } }

        public static IDbUpdateScripts UpdateScripts { get { return s_updateScripts; } }

        public static SqlClient.SqlAssistant SqlAssistant { get { return s_sqlAssistant; } }

        public static EntityConnection CreateConnection(bool testSchemaVersion)
        {
            return new EntityConnection(ConnectionString, testSchemaVersion);
        }

        public static EntityConnection CreateConnection(bool testSchemaVersion, int timeout)
        {
            return CreateConnection(ConnectionString, timeout, testSchemaVersion, false);
        }

        public static EntityConnection CreateConnection(string connectionString, bool testSchemaVersion)
        {
            return new EntityConnection(connectionString, testSchemaVersion);
        }

        /// <summary>A connection with a connect timeout in seconds (0 keeps the string's own).</summary>
        public static EntityConnection CreateConnection(string connectionString, int timeout, bool testSchemaVersion, bool pooling)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            if (timeout > 0)
                builder.ConnectTimeout = timeout;
            builder.Pooling = pooling;
            return new EntityConnection(builder.ConnectionString, testSchemaVersion);
        }

        public static T CreateEntity<T>(EntityConnection connection) where T : DataEntity, new()
        {
            T entity = new T();
            entity.Connection = connection;
            return entity;
        }

        public static void ClearConnectionPool()
        {
            SqlConnection.ClearAllPools();
        }
    }

    /// <summary>
    /// The connection string of the System Database, set from the service's Config.xml.
    /// </summary>
    public class DbProviderProperties
    {
        public const string DefaultConnectionString = "Data Source=(local);Initial Catalog=BarTender;Integrated Security=True";

        private static readonly DbProviderProperties s_instance = new DbProviderProperties();

        public static DbProviderProperties Instance { get { return s_instance; } }

        private DbProviderProperties()
        {
            ConnectionString = DefaultConnectionString;
        }

        public string ConnectionString { get; set; }

        public string DatabaseName
        {
            get { return new SqlConnectionStringBuilder(ConnectionString).InitialCatalog; }
        }

        public string ConnectionStringForDatabase(string database)
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            builder.InitialCatalog = database;
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// An error of the data layer. Static tests tell a broken connection (the database cannot be
    /// reached, so work is kept for later) from other errors, and whether the error may be logged
    /// to the database itself.
    /// </summary>
    [Serializable]
    public class EntityException : Exception
    {
        // SQL Server errors of a lost or refused connection.
        private static readonly int[] s_connectionErrors = { -2, -1, 2, 53, 233, 4060, 10053, 10054, 10060, 10061, 11001, 40613 };

        private readonly bool m_connectionBroken;

        public EntityException(string message)
            : base(message)
        {
        }

        public EntityException(string message, Exception inner, bool connectionBroken)
            : base(message, inner)
        {
            m_connectionBroken = connectionBroken;
        }

        protected EntityException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public static bool IsConnectionBroken(Exception ex)
        {
            if (ex == null)
                return false;
            EntityException entityException = ex as EntityException;
            if (entityException != null)
                return entityException.m_connectionBroken || IsConnectionBroken(ex.InnerException);
            SqlException sqlException = ex as SqlException;
            return sqlException != null && (sqlException.Class >= 20 || Array.IndexOf(s_connectionErrors, sqlException.Number) >= 0);
        }

        /// <summary>A schema version error is not logged to the database, nor is a broken connection.</summary>
        public static bool IsLogToDb(Exception ex)
        {
            return ex != null && !(ex is DbSchemaVersionException) && !IsConnectionBroken(ex);
        }

        /// <summary>SQL Server chose this statement as the deadlock victim (error 1205).</summary>
        public static bool IsDeadlockPrevention(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
            {
                SqlException sqlException = ex as SqlException;
                if (sqlException != null && sqlException.Number == 1205)
                    return true;
            }
            return false;
        }

        public static bool IsSameSqlException(Exception a, Exception b)
        {
            if (a == null || b == null)
                return false;
            SqlException sa = (a as SqlException) ?? (a.InnerException as SqlException);
            SqlException sb = (b as SqlException) ?? (b.InnerException as SqlException);
            if (sa != null && sb != null)
                return sa.Number == sb.Number;
            return a.GetType() == b.GetType() && a.Message == b.Message;
        }
    }

    /// <summary>The result of testing the rights on a database.</summary>
    [Serializable]
    public class DbAccess
    {
        public bool CanInsert { get; set; }
        public bool CanUpdate { get; set; }
        public bool CanSelect { get; set; }
        public bool CanDelete { get; set; }
        public string ErrorMessage { get; set; }
    }
}
