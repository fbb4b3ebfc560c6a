using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using Seagull.Data.Core;
using TorraTia;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using TorraTia.Model;
using Xunit;

namespace TorraTia.Tests
{
    // The connections the wizard's pages build (its record set of each type, made by the wizard's factory) and
    // their test through the data layer, as the page does before it moves on; the wizard's windows need
    // PresentationFramework, which Mono lacks.
    public class ConnectionWizardTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "torratia-" + Guid.NewGuid().ToString("N"));
        private readonly DbSchemaEngine _engine = new DbSchemaEngine();
        private readonly ConfigurationFactoryBase _factory = new ConfigurationFactoryBase();

        public ConnectionWizardTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TextFileConnectionIsBuiltTestedAndWrittenToTheSetup()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\nA-1,4\r\nB-2,7\r\n");
            RecordSetDescriptor recordSet = _factory.CreateRecordSetDescriptor(ConnectionType.TextFile);
            var connection = (ITextFileConnectionDescriptor)recordSet.Connection;
            connection.PathName = file;
            connection.CodePage = 65001;
            connection.Delimitation = Seagull.Data.TextFileClient.DelimitationType.Comma;
            connection.FirstRecordIsHeader = true;

            Exception error;
            Assert.True(_engine.TestConnection(connection, out error, false), error == null ? null : error.Message);
            List<TableDescriptor> tables;
            Assert.True(_engine.ListTables(connection, out tables, out error));
            Assert.Single(tables);
            Assert.True(_engine.ListColumns(connection, tables, out error));
            Assert.Equal(new[] { "Part", "Qty" }, tables[0].Columns.Select(c => c.Name));

            recordSet.SelectedTables.Add(tables[0]);
            string setup = _engine.GenerateDatabaseSetupDataXml(recordSet, out error);
            Assert.Contains("parts.csv", setup);
        }

        [Fact]
        public void OdbcConnectionIsBuiltAndTested()
        {
            string database = Path.Combine(_dir, "shop.db");
            string connectionString = "Driver=SQLite3;Database=" + database;
            using (var db = new OdbcConnection(connectionString))
            {
                db.Open();
                using (var create = db.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE Orders (Id INTEGER, Customer TEXT)";
                    create.ExecuteNonQuery();
                }
            }
            IDatabaseConnectionDescriptor connection = _factory.CreateConnectionDescriptor(ConnectionType.ODBC, connectionString);

            Exception error;
            Assert.True(_engine.TestConnection(connection, out error, false), error == null ? null : error.Message);
            Assert.Equal(database, connection.DatabaseName);

            IDatabaseConnectionDescriptor broken = _factory.CreateConnectionDescriptor(ConnectionType.ODBC, "Driver=No Such Driver");
            Assert.False(_engine.TestConnection(broken, out error, false));
            Assert.NotNull(error);
        }

        [Fact]
        public void SapSupportIsNotOfferedUnlicensed()
        {
            // the host offers SAP IDoc editing; the licence (none on this machine) decides
            var options = new DatabaseConfigurationOptions { SAPTypeEditHandler = (parent, e) => { } };
            MethodInfo determine = typeof(DatabaseConfigurationManager).GetMethod("DetermineSAPSupport", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False((bool)determine.Invoke(new DatabaseConfigurationManager(), new object[] { options }));
        }
    }
}
