using System;
using System.Data.SqlClient;

namespace Maestro.Library.Sql
{
    /// <summary>
    /// Outcome of checking the database connection and schema (same members as the program's status).
    /// </summary>
    public enum SqlDatabaseSetupStatus
    {
        NoError,
        LoginFailed,
        DatabaseNotPresent,
        MissingSchemaInformation,
        SchemaVersionMismatch,
        InvalidServerConnection,
    }

    /// <summary>
    /// Tests, creates and upgrades the SQL Server database the services log to. The schema version is
    /// kept in the table SchemaInformation.
    /// </summary>
    public class SqlDatabaseSetup
    {
        public const string SchemaVersion = "0.2.1";
        private const int LoginFailedError = 18456;
        private readonly string _connectionString;
        private readonly string _database;

        public SqlDatabaseSetup(string connectionString, string database)
        {
            _connectionString = connectionString;
            _database = database;
        }

        public SqlDatabaseSetupStatus TestDatabaseConnection(out string version)
        {
            version = null;
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();
                    if (Scalar(connection, "SELECT DB_ID(@database)") == null)
                        return SqlDatabaseSetupStatus.DatabaseNotPresent;
                    connection.ChangeDatabase(_database);
                    if (Scalar(connection, "SELECT OBJECT_ID('SchemaInformation')") == null)
                        return SqlDatabaseSetupStatus.MissingSchemaInformation;
                    version = Scalar(connection, "SELECT TOP 1 Version FROM SchemaInformation") as string;
                    if (version == null)
                        return SqlDatabaseSetupStatus.MissingSchemaInformation;
                    return version == SchemaVersion ? SqlDatabaseSetupStatus.NoError : SqlDatabaseSetupStatus.SchemaVersionMismatch;
                }
            }
            catch (SqlException exception)
            {
                return exception.Number == LoginFailedError ? SqlDatabaseSetupStatus.LoginFailed : SqlDatabaseSetupStatus.InvalidServerConnection;
            }
            catch (InvalidOperationException)
            {
                return SqlDatabaseSetupStatus.InvalidServerConnection;
            }
        }

        public void CreateDatabase()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                Execute(connection, "CREATE DATABASE [" + _database.Replace("]", "]]") + "]");
                connection.ChangeDatabase(_database);
                Execute(connection, "CREATE TABLE SchemaInformation (Version nvarchar(32) NOT NULL)");
                Execute(connection, "INSERT INTO SchemaInformation (Version) VALUES (@version)");
            }
        }

        public void UpgradeDatabase()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                connection.ChangeDatabase(_database);
                Execute(connection, "IF OBJECT_ID('SchemaInformation') IS NULL CREATE TABLE SchemaInformation (Version nvarchar(32) NOT NULL)");
                Execute(connection, "DELETE FROM SchemaInformation; INSERT INTO SchemaInformation (Version) VALUES (@version)");
            }
        }

        private object Scalar(SqlConnection connection, string sql)
        {
            object value = Command(connection, sql).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        private void Execute(SqlConnection connection, string sql)
        {
            Command(connection, sql).ExecuteNonQuery();
        }

        private SqlCommand Command(SqlConnection connection, string sql)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@database", _database);
            command.Parameters.AddWithValue("@version", SchemaVersion);
            return command;
        }
    }
}
