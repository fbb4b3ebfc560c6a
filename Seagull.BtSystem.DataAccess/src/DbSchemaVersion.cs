using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Seagull.BtSystem.DataAccess
{
    /// <summary>
    /// The schema version of the System Database, kept in its table DbSchemaVersion (one row a
    /// version applied, with the build that applied it).
    /// </summary>
    public static class DbSchemaVersion
    {
        public const int ExpectedSchemaVersion = 3;

        private static int s_logCount;

        /// <summary>A schema error is logged once.</summary>
        public static bool ErrorsLogged { get { return s_logCount > 0; } }

        public static void IncrLogCount()
        {
            System.Threading.Interlocked.Increment(ref s_logCount);
        }

        public static bool IsUpgradeRequired(int dbVersion)
        {
            return dbVersion < ExpectedSchemaVersion;
        }

        public static bool GetVersion(EntityConnection connection, out int version, out string build)
        {
            return GetVersion(connection.Connection, out version, out build);
        }

        /// <summary>Reads the highest version applied; false when the table can't be read.</summary>
        public static bool GetVersion(IDbConnection connection, out int version, out string build)
        {
            version = 0;
            build = string.Empty;
            try
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = EntityFactory.UpdateScripts.UpdateTableReadScript;
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read() || reader.IsDBNull(0))
                            return false;
                        version = Convert.ToInt32(reader.GetValue(0));
                        build = reader.FieldCount > 1 && !reader.IsDBNull(1) ? Convert.ToString(reader.GetValue(1)) : string.Empty;
                        return true;
                    }
                }
            }
            catch (DbException)
            {
                return false;
            }
        }
    }

    [Serializable]
    public class DbSchemaVersionException : EntityException
    {
        public DbSchemaVersionException(int found, int expected)
            : base(string.Format("The System Database has schema version {0}; this service needs version {1}.", found, expected))
        {
        }

        protected DbSchemaVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Version and schema reads used by the service properties.</summary>
    public static class VersionHelper
    {
        /// <summary>The database's schema version, 0 when it can't be read.</summary>
        public static int TryCheckVersion(DbConnection connection)
        {
            int version;
            string build;
            return DbSchemaVersion.GetVersion(connection, out version, out build) ? version : 0;
        }

        public static DataTable GetDatabaseSchema(DbConnection connection)
        {
            return connection.GetSchema("Tables");
        }
    }

    /// <summary>One statement of a schema update; ApplyForward statements run even where their version is applied.</summary>
    public class DbUpdateSql
    {
        public DbUpdateSql(string sql, bool applyForward)
        {
            Sql = sql;
            ApplyForward = applyForward;
        }

        public string Sql { get; private set; }
        public bool ApplyForward { get; private set; }
    }

    /// <summary>The schema update scripts of a database provider.</summary>
    public interface IDbUpdateScripts
    {
        int MinSchemaVersion { get; }
        IEnumerable<int> SchemaVersions { get; }
        bool TryGetUpdates(int schemaVersion, out List<DbUpdateSql> updates);
        string UpdateTableCreationScript { get; }
        string UpdateTableInsertScript { get; }
        string UpdateTableReadScript { get; }
    }
}
