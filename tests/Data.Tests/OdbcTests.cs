using System;
using System.Data.Odbc;
using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;

namespace Data.Tests
{
    public class OdbcTests
    {
        public const string Sqlite = "SQLite";
        public const string PostgreSql = "PostgreSQL";

        /// <summary>
        /// SQLite in a temp file; PostgreSQL from the DATATESTS_POSTGRES_ODBC setting, else the server
        /// that tests/Data.Tests/postgres.sh starts.
        /// </summary>
        internal static string Database(string kind)
        {
            string connectionString = kind == Sqlite
                ? "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), "datatests-shop.db")
                : Environment.GetEnvironmentVariable("DATATESTS_POSTGRES_ODBC") ?? "Driver=PostgreSQL Unicode;Server=localhost;Port=54329;Database=datatests;Uid=postgres";
            using (var connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                foreach (string sql in new[]
                {
                    "DROP TABLE IF EXISTS customers",
                    "CREATE TABLE customers (id INTEGER, name VARCHAR(20), city VARCHAR(20))",
                    "INSERT INTO customers VALUES (1, 'Ada', 'L''Aquila'), (2, 'Bo', 'Rome'), (3, 'Cy', 'L''Aquila')",
                    "DROP TABLE IF EXISTS orders",
                    "CREATE TABLE orders (customer INTEGER, item VARCHAR(20))",
                    "INSERT INTO orders VALUES (3, 'bolt'), (1, 'nut'), (3, 'washer')",
                })
                {
                    new OdbcCommand(sql, connection).ExecuteNonQuery();
                }
            }
            return connectionString;
        }

        [Theory]
        [InlineData(Sqlite)]
        [InlineData(PostgreSql)]
        public void TableIsReadWithQueryPrompt(string kind)
        {
            var options = new RecordSetOptions { FilterVariables = new FilterVariables() };
            // The prompted value is escaped as it goes into the SQL literal.
            options.FilterVariables.Add("?City", "L'Aquila");
            var recordSet = new RecordSet(TextFileTests.Setup("ODBC", Database(kind),
                "SELECT name, city FROM customers WHERE city = '?City' ORDER BY name DESC"), options);

            Assert.Equal(new[] { "Cy", "Ada" }, TextFileTests.ReadColumn(recordSet, "name"));
        }

        [Fact]
        public void ForwardReadThatCannotConnectIsReported()
        {
            var recordSet = new RecordSet(TextFileTests.Setup("ODBC", "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), "datatests-missing", "shop.db"),
                "SELECT name FROM customers"), new RecordSetOptions { ReadMethod = RecordSet.DatabaseReadMethod.ForwardReadOnly });

            Assert.Equal(DatabaseErrorCode.DataReaderCreationFailed, recordSet.ErrorCode);
        }

        [Fact]
        public void Db2WithoutTheIbmDriverIsReportedNotThrown()
        {
            var recordSet = new RecordSet(TextFileTests.Setup("DB2", "Database=shop;Server=db2host", "SELECT name FROM customers"), new RecordSetOptions());

            Assert.Equal(DatabaseErrorCode.DatabaseInterfaceCreationFailed, recordSet.ErrorCode);
        }
    }
}
