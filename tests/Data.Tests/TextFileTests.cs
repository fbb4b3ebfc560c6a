using System.Collections.Generic;
using System.Data;
using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;

namespace Data.Tests
{
    public class TextFileTests
    {
        internal static string Setup(string connectionType, string connectionString, string selectCommand, bool custom = false)
        {
            return "<DatabaseSetup><DatabaseConnections>" +
                   "<DatabaseConnection Name=\"@Db\" Type=\"" + connectionType + "\">" + System.Security.SecurityElement.Escape(connectionString) + "</DatabaseConnection>" +
                   "</DatabaseConnections><RecordSets><RecordSet Name=\"Rs\" Connection=\"@Db\" Primary=\"true\">" +
                   "<SelectCommand Custom=\"" + (custom ? "true" : "false") + "\">" + System.Security.SecurityElement.Escape(selectCommand) + "</SelectCommand>" +
                   "</RecordSet></RecordSets></DatabaseSetup>";
        }

        internal static List<string> ReadColumn(RecordSet recordSet, string column)
        {
            Assert.False(recordSet.HasError, recordSet.ErrorMessage);
            FieldKey key;
            Assert.True(recordSet.FindField(recordSet.ResolveFieldName(column), out key), column);
            var values = new List<string>();
            while (recordSet.Read())
            {
                string value;
                recordSet.GetString(key, out value);
                values.Add(value);
            }
            return values;
        }

        [Fact]
        public void DelimitedFileIsReadWithFilterAndSort()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-customers.csv");
            File.WriteAllText(path, "Name,City,Level\r\nAda,Oslo,3\r\n\"Lee, Bo\",Rome,1\r\nCy,Oslo,2\r\nDu,Oslo,5\r\n");
            var recordSet = new RecordSet(Setup("TextFile", "pathname=" + path + ";codepage=65001;delimitation=MixedQuoteComma;first record is header=true",
                "SELECT * FROM [datatests-customers] WHERE [City] = 'Oslo' AND [Level] < '5' ORDER BY [Name] DESC"), new RecordSetOptions());

            Assert.Equal(new[] { "Cy", "Ada" }, ReadColumn(recordSet, "Name"));
        }

        [Theory]
        [InlineData("\"", true)]
        [InlineData("'", false)]
        public void DoubledQuoteBeforeACommaStaysInsideTheQuotedField(string quote, bool quoteTypeDouble)
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-sizes.csv");
            File.WriteAllText(path, ("Size,Code\r\nQBolt 3QQ, steelQ,B1\r\n").Replace("Q", quote));
            var recordSet = new RecordSet(Setup("TextFile", "pathname=" + path + ";codepage=65001;delimitation=MixedQuoteComma;first record is header=true;quotetypedouble=" + quoteTypeDouble,
                "SELECT * FROM [datatests-sizes]"), new RecordSetOptions());

            Assert.Equal(new[] { "Bolt 3" + quote + ", steel" }, ReadColumn(recordSet, "Size"));
        }

        [Fact]
        public void UnquotedAndEmptyFieldsOfAQuoteCommaFileReadAsWritten()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-cities.csv");
            File.WriteAllText(path, "\"Name\",\"City\",\"Level\"\r\n\"Ada\",Oslo,3\r\n\"Bo\",,\"1\"\r\n");
            string connection = "pathname=" + path + ";codepage=65001;delimitation=QuoteComma;first record is header=true";

            Assert.Equal(new[] { "Oslo", "" }, ReadColumn(new RecordSet(Setup("TextFile", connection, "SELECT * FROM [datatests-cities]"), new RecordSetOptions()), "City"));
            Assert.Equal(new[] { "3", "1" }, ReadColumn(new RecordSet(Setup("TextFile", connection, "SELECT * FROM [datatests-cities]"), new RecordSetOptions()), "Level"));
        }

        [Fact]
        public void PromptedFilterIsLeftOutWhenPromptsAreIgnored()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-towns.csv");
            File.WriteAllText(path, "Town\r\nOslo\r\nRome\r\n");
            var recordSet = new RecordSet(Setup("TextFile", "pathname=" + path + ";codepage=65001;delimitation=Comma;first record is header=true",
                "SELECT * FROM [datatests-towns] WHERE [Town] = '?Town' ORDER BY [Town] DESC"), new RecordSetOptions { IgnoreQueryPrompts = true });

            Assert.Equal(new[] { "Rome", "Oslo" }, ReadColumn(recordSet, "Town"));
        }

        [Fact]
        public void FixedWidthFileIsReadWithFilterAndSort()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-parts.txt");
            File.WriteAllText(path, "P100BOLT  A\r\nP200NUT   B\r\nP050WASHERA\r\n");
            var recordSet = new RecordSet(Setup("TextFile", "pathname=" + path + ";codepage=65001;delimitation=FixedWidth;field width=4,6,1;first record is header=false",
                "SELECT * FROM [datatests-parts] WHERE [Field 3] = 'A' ORDER BY [Field 1]"), new RecordSetOptions());

            Assert.Equal(new[] { "WASHER", "BOLT" }, ReadColumn(recordSet, "Field 2"));
        }

        [Fact]
        public void ReopeningTheConnectionKeepsOneSchemaRowPerColumn()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-people.csv");
            File.WriteAllText(path, "Name,City\r\nAda,Oslo\r\n");
            var connection = new Seagull.Data.TextFileClient.TextFileDbConnection("pathname=" + path + ";codepage=65001;delimitation=Comma;first record is header=true", string.Empty, null);
            connection.Open();
            connection.Close();
            connection.Open();
            DataTable schema = connection.GetSchema();
            connection.Close();

            Assert.Equal(2, schema.Rows.Count);
            Assert.Equal("Name", schema.Rows[0]["ColumnName"]);
        }

        [Fact]
        public void BeginningATransactionIsRefusedWithoutOverflowingTheStack()
        {
            Assert.Throws<System.NotSupportedException>(() => new Seagull.Data.TextFileClient.TextFileDbConnection().BeginTransaction());
        }
    }
}
