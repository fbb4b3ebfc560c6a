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
            string orders = Path.Combine(Path.GetTempPath(), "datatests-orders.csv");
            File.WriteAllText(orders, "Customer,Item\r\nCy,bolt\r\nAda,nut\r\nCy,washer\r\n");
            var setup = new DatabaseSetupData();
            setup.DatabaseConnections.Add(new DatabaseConnectionData { Name = "@Shop", Type = ConnectionType.ODBC, ConnectionString = OdbcTests.Database(OdbcTests.Sqlite) });
            setup.DatabaseConnections.Add(new DatabaseConnectionData { Name = "@Orders", Type = ConnectionType.TextFile,
                ConnectionString = "pathname=" + orders + ";codepage=65001;delimitation=Comma;first record is header=true" });
            var both = new MultiRecordSetData { Name = "Both", Primary = true, Join = new JoinData { Type = JoinMethod.Inner, Condition = join } };
            both.RecordSets.Add(new RecordSetData { Name = "Customers", Connection = "@Shop", SelectCommand = new SelectCommandData { Command = "SELECT name, city FROM customers ORDER BY name" } });
            both.RecordSets.Add(new RecordSetData { Name = "Orders", Connection = "@Orders", SelectCommand = new SelectCommandData { Command = "SELECT * FROM [datatests-orders]" } });
            setup.RecordSets.Add(both);
            return setup;
        }

        [Fact]
        public void RecordSetsOfTwoDatabasesAreJoined()
        {
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Orders].[datatests-orders].[Customer]");
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());

            Assert.Equal(new[] { "nut", "bolt", "washer" }, TextFileTests.ReadColumn(recordSet, "Item"));
        }

        [Fact]
        public void GoingBackInAJoinRereadsTheRecord()
        {
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Orders].[datatests-orders].[Customer]");
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());
            FieldKey item;
            Assert.True(recordSet.FindField(recordSet.ResolveFieldName("Item"), out item));
            string value;

            Assert.True(recordSet.GoToRecord(2));
            Assert.True(recordSet.GoToRecord(1));
            recordSet.GetString(item, out value);
            Assert.Equal("bolt", value);
            Assert.True(recordSet.GoToRecord(0));
            recordSet.GetString(item, out value);
            Assert.Equal("nut", value);
        }

        [Fact]
        public void ThirdRecordSetIsJoinedOnTheSecond()
        {
            // Each order is on every shelf whose first item it reaches. The condition is written
            // from the shelves' side, so its join row is turned round before it is read.
            string shelves = Path.Combine(Path.GetTempPath(), "datatests-shelves.csv");
            File.WriteAllText(shelves, "First,Shelf\r\nb,B\r\nm,M\r\n");
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Orders].[datatests-orders].[Customer]");
            setup.DatabaseConnections.Add(new DatabaseConnectionData { Name = "@Shelves", Type = ConnectionType.TextFile,
                ConnectionString = "pathname=" + shelves + ";codepage=65001;delimitation=Comma;first record is header=true" });
            var all = (MultiRecordSetData)setup.RecordSets[0];
            all.RecordSets.Add(new RecordSetData { Name = "Shelves", Connection = "@Shelves", SelectCommand = new SelectCommandData { Command = "SELECT * FROM [datatests-shelves]" } });
            all.Joins = new List<JoinData> { all.Join, new JoinData { Type = JoinMethod.Inner, Condition = "[Shelves].[datatests-shelves].[First] <= [Orders].[datatests-orders].[Item]" } };
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());

            Assert.Equal(new[] { "B", "M", "B", "B", "M" }, TextFileTests.ReadColumn(recordSet, "Shelf"));
        }

        [Fact]
        public void JoinOnAMissingRecordSetIsReported()
        {
            var setup = CustomersAndOrders("[Customers].[customers].[name] = [Invoices].[datatests-orders].[Customer]");
            var recordSet = new RecordSet(XmlBase<DatabaseSetupData>.Serialize(setup, null, false), new RecordSetOptions());

            Assert.Equal(DatabaseErrorCode.NoRecordSetForFieldName, recordSet.ErrorCode);
            Assert.Equal("Invoices", recordSet.GetAdditionalErrorText(0));
        }
    }
}
