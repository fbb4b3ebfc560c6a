using System;
using System.IO;
using Seagull.Data;
using Seagull.Data.Core;
using Xunit;

namespace Data.Tests
{
    public class SqlParserTests
    {
        private static SqlParserComponents Parse(string select, out bool parsed)
        {
            var components = new SqlParserComponents(select, null, ConnectionType.ODBC, "[", "]", "'", "'", false, true);
            Exception exception;
            parsed = new SqlParser().ParseSelectStatement(components, out exception);
            return components;
        }

        [Fact]
        public void SelectIsSplitIntoItsComponents()
        {
            bool parsed;
            var c = Parse("SELECT DISTINCT TOP 5 [Customers].[Name], [City] FROM [dbo].[Customers] LEFT OUTER JOIN [Orders] ON [Customers].[Id] = [Orders].[Customer] " +
                          "WHERE ([City] = 'O''Hara' OR [City] LIKE 'R%') AND [Level] BETWEEN 1 AND 3 AND [Note] IS NOT NULL ORDER BY [Name] DESC, [City]", out parsed);

            Assert.True(parsed, c.ParserErrorMessage);
            Assert.False(c.AllowDuplicates);
            Assert.Equal(5, c.TopNRows);
            Assert.Equal(new[] { "Customers.Name", "City" }, c.Fields.ConvertAll(f => f.ToString()));
            var join = Assert.Single(c.Joins);
            Assert.Equal(JoinMethod.LeftOuter, join.JoinMethod);
            Assert.Equal("[dbo].[Customers]", join.LeftTable.FullyQualifiedWithQuotesEscaped);
            Assert.Equal("Customer", join.RightField.ColumnName);
            Assert.Equal(4, c.Queries.Count);
            Assert.Equal("(", c.Queries[0].OpenBrace);
            Assert.Equal("O'Hara", c.Queries[0].Criteria);
            Assert.Equal(LogicalOperator.Or, c.Queries[0].LogicalOperator);
            Assert.Equal(DbOperator.Like, c.Queries[1].Operator);
            Assert.Equal(")", c.Queries[1].CloseBrace);
            Assert.Equal(new[] { "1", "3" }, new[] { c.Queries[2].Criteria, c.Queries[2].SecondCriteria });
            Assert.Equal(DbOperator.NotEqual, c.Queries[3].Operator);
            Assert.Equal("NULL", c.Queries[3].Criteria);
            Assert.Equal(SortDirection.Descending, c.OrderBy[0].SortDirection);
            Assert.Equal(SortDirection.Ascending, c.OrderBy[1].SortDirection);
        }

        [Theory]
        [InlineData("SELEC [Name] FROM [T]", SqlParserFailurePoint.SelectKeyword, 0)]
        [InlineData("SELECT FROM [T]", SqlParserFailurePoint.FieldNames, 7)]
        [InlineData("SELECT [Name] [T]", SqlParserFailurePoint.FromClause, 14)]
        [InlineData("SELECT [Name] FROM [T] WHERE [City] =", SqlParserFailurePoint.WhereClause, 37)]
        [InlineData("SELECT [Name] FROM [T] ORDER [Name]", SqlParserFailurePoint.OrderByClause, 29)]
        [InlineData("SELECT [Name] FROM [T] GROUP BY [Name]", SqlParserFailurePoint.EndStatement, 23)]
        public void ParserRejectsStatementAtItsFailurePoint(string select, SqlParserFailurePoint failurePoint, int index)
        {
            bool parsed;
            var c = Parse(select, out parsed);

            Assert.False(parsed);
            Assert.Equal(failurePoint, c.FailurePoint);
            Assert.Equal(index, c.ParserIndex);
        }

        [Fact]
        public void FileQueryThatDoesNotParseIsReported()
        {
            string path = Path.Combine(Path.GetTempPath(), "datatests-customers.csv");
            File.WriteAllText(path, "Name,City\r\nAda,Oslo\r\n");
            var recordSet = new RecordSet(TextFileTests.Setup("TextFile", "pathname=" + path + ";codepage=65001;delimitation=Comma;first record is header=true",
                "SELECT * FROM [datatests-customers] WHERE [City] ="), new RecordSetOptions());

            Assert.Equal(DatabaseErrorCode.DataSetCreationFailed, recordSet.ErrorCode);
            Assert.Contains("WHERE clause is not valid", recordSet.ErrorMessage);
        }
    }
}
