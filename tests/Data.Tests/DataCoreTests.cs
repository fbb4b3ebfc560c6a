using Seagull.Data.Core;
using Xunit;

namespace Data.Tests
{
    public class DataCoreTests
    {
        [Fact]
        public void JoinConditionWithoutBracketsIsSplitAtTheOperator()
        {
            FieldName left, right;
            var op = DbOperator.Error;

            Assert.True(DatabaseParser.ParseJoinCondition("Customers.customers.name = Orders.orders.customer", '[', ']', out left, out right, ref op));
            Assert.Equal("name", left.ColumnName);
            Assert.Equal(DbOperator.Equal, op);
            Assert.Equal("Orders", right.RecordSetName);
            Assert.Equal("customer", right.ColumnName);
        }

        [Theory]
        [InlineData("[Customers].[customers].[name] <")]
        [InlineData("[Customers].[customers].[name]")]
        public void UnfinishedJoinConditionIsRefused(string condition)
        {
            FieldName left, right;
            var op = DbOperator.Error;

            Assert.False(DatabaseParser.ParseJoinCondition(condition, '[', ']', out left, out right, ref op));
        }

        [Fact]
        public void PromptValueAddedAfterAQueryIsEscapedToo()
        {
            var variables = new FilterVariables();
            variables.Add("?City", "Rome");
            string first = "city = '?City'";
            variables.DoReplacements(ref first);

            variables.Add("?Name", "O'Brien");
            string second = "name = '?Name'";
            variables.DoReplacements(ref second);

            Assert.Equal("name = 'O''Brien'", second);
        }
    }
}
