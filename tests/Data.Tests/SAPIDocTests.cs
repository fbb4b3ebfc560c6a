using System.Data;
using System.Data.Common;
using System.IO;
using System.Security;
using System.Text;
using Seagull.Data;
using Seagull.Data.SAPIDocFileClient;
using Xunit;

namespace Data.Tests
{
    public class SAPIDocTests
    {
        private static string Field(string name, int position, int length)
        {
            return string.Format("NAME                {0}\nTEXT                {0}\nTYPE                CHARACTER\nLENGTH              {2:000000}\n" +
                                 "FIELD_POS           0001\nCHARACTER_FIRST     {1:000000}\nCHARACTER_LAST      {3:000000}\n", name, position, length, position + length - 1);
        }

        private static string Segment(string name, int level, params string[] fields)
        {
            return "BEGIN_SEGMENT       " + name + "\nSEGMENTTYPE         " + name + "\nLEVEL               0" + level +
                   "\nSTATUS              OPTIONAL\nLOOP_MIN            0000000001\nLOOP_MAX            0000009999\nBEGIN_FIELDS\n" +
                   string.Concat(fields) + "END_FIELDS\nEND_SEGMENT\n";
        }

        /// <summary>Writes the parser and IDoc files of three orders; returns their connection string.</summary>
        private static string WriteOrders()
        {
            string parser = Path.Combine(Path.GetTempPath(), "datatests-zorders.par");
            string idoc = Path.Combine(Path.GetTempPath(), "datatests-zorders.idoc");
            File.WriteAllText(parser,
                "BEGIN_RECORD_SECTION\nBEGIN_CONTROL_RECORD\nBEGIN_FIELDS\n" + Field("TABNAM", 1, 10) + Field("DOCREL", 11, 4) + Field("IDOCTYP", 15, 10) +
                "END_FIELDS\nEND_CONTROL_RECORD\nBEGIN_DATA_RECORD\nBEGIN_FIELDS\n" + Field("SEGNAM", 1, 10) + Field("SEGNUM", 11, 6) + Field("PSGNUM", 17, 6) +
                "END_FIELDS\nEND_DATA_RECORD\nEND_RECORD_SECTION\nBEGIN_SEGMENT_SECTION\nBEGIN_IDOC          ZORDERS\n" +
                Segment("E1HEAD", 2, Field("ORDERNO", 23, 8), Field("CUSTOMER", 31, 10)) +
                Segment("E1ITEM", 3, Field("MATERIAL", 23, 10), Field("QTY", 33, 5)) +
                "END_IDOC\nEND_SEGMENT_SECTION\n");
            File.WriteAllText(idoc, new StringBuilder()
                .AppendLine("EDI_DC40  700 ZORDERS")
                .AppendLine("E1HEAD    000001000000A1001   ACME")
                .AppendLine("E1ITEM    000002000001BOLT-M6   00012")
                .AppendLine("E1HEAD    000003000000A1002   GLOBEX")
                .AppendLine("E1ITEM    000004000003NUT-M6    00040")
                .AppendLine("E1HEAD    000005000000A1003   ACME")
                .AppendLine("E1ITEM    000006000005WASHER    00007")
                .AppendLine("E1ITEM    000007000005SCREW     00003")
                .AppendLine("E1ITEM    000008000005PIN       00009").ToString());

            return "idocfilepathname=" + idoc + ";parserfilepathname=" + parser + ";idoctype=ZORDERS;useemptydata=true;tablename=Orders";
        }

        private static RecordSet OpenOrders(string providerParameters)
        {
            string setup = TextFileTests.Setup("SAPIDocFile", WriteOrders(),
                "SELECT * FROM [Orders] WHERE [E1HEAD^CUSTOMER] = 'ACME' ORDER BY [E1HEAD^ORDERNO] DESC")
                .Replace("<SelectCommand ", "<SelectCommand ProviderParameters=\"" + SecurityElement.Escape(providerParameters) + "\" ");
            return new RecordSet(setup, new RecordSetOptions());
        }

        [Fact]
        public void IDocSegmentsAreReadAsRecords()
        {
            var recordSet = OpenOrders("masterSegmentName=E1HEAD");

            Assert.Equal(new[] { "WASHER", "BOLT-M6" }, TextFileTests.ReadColumn(recordSet, "E1ITEM^MATERIAL"));
        }

        [Fact]
        public void AReaderHoldsOneResultSetAndItsDisposeClosesTheFile()
        {
            var connection = new SAPIDocFileDbConnection(WriteOrders(), "masterSegmentName=E1HEAD");
            var command = new SAPIDocFileDbCommand("SELECT * FROM [Orders]") { Connection = connection };

            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                }
                Assert.False(reader.NextResult());
            }
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void ReopeningTheConnectionKeepsOneSchemaRowPerField()
        {
            var connection = new SAPIDocFileDbConnection(WriteOrders(), "masterSegmentName=E1HEAD");
            connection.Open();
            connection.Close();
            connection.Open();
            DataTable schema = connection.GetSchema();
            connection.Close();

            Assert.Equal(4, schema.Rows.Count);
            Assert.Equal("E1HEAD^ORDERNO", schema.Rows[0]["ColumnName"]);
        }

        [Fact]
        public void BeginningATransactionIsRefusedWithoutOverflowingTheStack()
        {
            Assert.Throws<System.NotSupportedException>(() => new SAPIDocFileDbConnection().BeginTransaction());
        }

        [Fact]
        public void RepeatedSegmentsAreJoinedWhereTheirRuleHolds()
        {
            var rule = new MultilineRule { CombineWith = MultilineRule.CombiningOperator.And };
            rule.Children.Add(new SimpleRule { SegmentName = "E1ITEM", FieldName = "QTY", Comparison = SimpleRule.Operator.GreaterThan, CriteriaType = SimpleRule.DataType.Integer, Criteria = "5" });
            var fields = new SAPIDocFields();
            fields.Fields.Add(new Field("E1ITEM", "MATERIAL", "System.String", SegmentConcatenation.ConcatenateWithSpaces, rule));
            var parameters = new SAPIDocProviderParametersStringBuilder { MasterSegmentName = "E1HEAD", SAPIDocFields = fields };

            var recordSet = OpenOrders(parameters.ConnectionString);

            Assert.Equal(new[] { "WASHER PIN", "BOLT-M6" }, TextFileTests.ReadColumn(recordSet, "E1ITEM^MATERIAL"));
        }
    }
}
