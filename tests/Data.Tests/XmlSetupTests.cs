using Seagull.Data.Core;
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
            var setup = JoinTests.CustomersAndOrders("[Customers].[customers].[name] = [Orders].[d1-orders].[Customer]");

            string xml = XmlBase<DatabaseSetupData>.Serialize(setup, null, false);
            var back = XmlBase<DatabaseSetupData>.Deserialize(xml);

            // Aliased enum members are written under their first (canonical) name.
            Assert.Contains("Type=\"TextFile\"", xml);
            Assert.Equal(ConnectionType.TextFile, back.DatabaseConnections[1].Type);
            var primary = Assert.IsType<MultiRecordSetData>(back.GetPrimaryRecordSetData());
            Assert.Equal(JoinMethod.Inner, primary.Join.Type);
            Assert.Equal("SELECT * FROM [d1-orders]", primary.RecordSets[1].SelectCommand.Command);
        }
    }
}
