using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.SharedConnections;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Serialization;
using Xunit;

namespace Data.Tests
{
    public class XmlSetupTests
    {
        [Fact]
        public void DatabaseSetupIsWrittenAndReadBack()
        {
            var setup = JoinTests.CustomersAndOrders("[Customers].[customers].[name] = [Orders].[datatests-orders].[Customer]");

            string xml = XmlBase<DatabaseSetupData>.Serialize(setup, null, false);
            var back = XmlBase<DatabaseSetupData>.Deserialize(xml);

            // Aliased enum members are written under their first (canonical) name.
            Assert.Contains("Type=\"TextFile\"", xml);
            Assert.Equal(ConnectionType.TextFile, back.DatabaseConnections[1].Type);
            var primary = Assert.IsType<MultiRecordSetData>(back.GetPrimaryRecordSetData());
            Assert.Equal(JoinMethod.Inner, primary.Join.Type);
            Assert.Equal("SELECT * FROM [datatests-orders]", primary.RecordSets[1].SelectCommand.Command);
        }

        [Fact]
        public void NamedConnectionIsWrittenWithHiddenCredentialsAndUsed()
        {
            string folder = Path.Combine(Path.GetTempPath(), "datatests-connections");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            string connectionString = OdbcTests.Database(OdbcTests.Sqlite) + ";UID=ada;PWD=secret";

            Assert.True(SharedConnectionManager.CreateOrUpdateSharedConnectionFile(folder, "Shop", "ODBC", connectionString, false));
            Assert.False(SharedConnectionManager.CreateOrUpdateSharedConnectionFile(folder, "Shop", "ODBC", connectionString, false));
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(folder, "Shop.xml")));

            var setup = new DatabaseSetupData();
            setup.RecordSets.Add(new RecordSetData { Name = "Rs", Connection = "Shop", Primary = true, SelectCommand = new SelectCommandData { Command = "SELECT name FROM customers ORDER BY name" } });
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions { DatabaseConnectionsPath = folder });
            Assert.Equal(new[] { "Ada", "Bo", "Cy" }, TextFileTests.ReadColumn(recordSet, "name"));
        }
    }
}
