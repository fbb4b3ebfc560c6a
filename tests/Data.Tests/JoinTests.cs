using System.Collections.Generic;
using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Serialization;
using Xunit;

namespace Data.Tests
{
    public class JoinTests
    {
        internal static DatabaseSetupData CustomersAndOrders(string join)
        {
            string orders = Path.Combine(Path.GetTempPath(), "d1-orders.csv");
            File.WriteAllText(orders, "Customer,Item\r\nCy,bolt\r\nAda,nut\r\nCy,washer\r\n");
            var setup = new DatabaseSetupData();
            setup.DatabaseConnections.Add(new DatabaseConnectionData { Name = "@Shop", Type = ConnectionType.ODBC, ConnectionString = OdbcTests.Database(OdbcTests.Sqlite) });
            setup.DatabaseConnections.Add(new DatabaseConnectionData { Name = "@Orders", Type = ConnectionType.TextFile,
                ConnectionString = "pathname=" + orders + ";codepage=65001;delimitation=Comma;first record is header=true" });
            var both = new MultiRecordSetData { Name = "Both", Primary = true, Join = new JoinData { Type = JoinMethod.Inner, Condition = join } };
            both.RecordSets.Add(new RecordSetData { Name = "Customers", Connection = "@Shop", SelectCommand = new SelectCommandData { Command = "SELECT name, city FROM customers ORDER BY name" } });
            both.RecordSets.Add(new RecordSetData { Name = "Orders", Connection = "@Orders", SelectCommand = new SelectCommandData { Command = "SELECT * FROM [d1-orders]" } });
            setup.RecordSets.Add(both);
            return setup;
        }

        [Fact]
        public void RecordSetsOfTwoDatabasesAreJoined()
        {
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Orders].[d1-orders].[Customer]");
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());

            Assert.Equal(new[] { "nut", "bolt", "washer" }, TextFileTests.ReadColumn(recordSet, "Item"));
        }

        [Fact]
        public void JoinOnAMissingRecordSetIsReported()
        {
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Invoices].[d1-orders].[Customer]");
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());

            Assert.Equal(DatabaseErrorCode.NoRecordSetForFieldName, recordSet.ErrorCode);
            Assert.Equal("Invoices", recordSet.GetAdditionalErrorText(0));
        }
    }
}
