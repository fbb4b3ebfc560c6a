/*
 * Holds one join condition: the table and field on each side, the comparison operator between
 * them, and the kind of join.
 */
namespace Seagull.Data.Core
{
	public class JoinTablesData
	{
		public TableName        LeftTable    { get; set; }
		public FieldName        LeftField    { get; set; }

		public TableName        RightTable   { get; set; }
		public FieldName        RightField   { get; set; }

		public DbOperator       JoinOperator { get; set; }
		public JoinMethod       JoinMethod   { get; set; }
	}
}
