using Seagull.Data.Core;
using TorraTia.Interfaces;

namespace TorraTia.Model
{
    /// <summary>
    /// Makes the tables, columns, foreign keys and joins a schema provider reads, quoted by one syntax helper.
    /// </summary>
    public class DescriptorFactory : ISchemaElementFactory
    {
        public DescriptorFactory(ISyntaxHelper syntaxHelper)
        {
            SyntaxHelper = syntaxHelper;
        }

        public ISyntaxHelper SyntaxHelper { get; private set; }

        public TableDescriptor CreateTableDescriptor(string tableName, string ownerName = null)
        {
            return new TableDescriptor(tableName, SyntaxHelper) { TableSchema = ownerName };
        }

        public ColumnDescriptor CreateColumnDescriptor()
        {
            return new ColumnDescriptor(null, SyntaxHelper, null);
        }

        public IForeignKeyDescriptor CreateForeignKeyDescriptor()
        {
            return new ForeignKeyDescriptor();
        }

        public JoinDescriptor CreateJoinDescriptor(TableDescriptor leftTable, ColumnDescriptor leftColumn, TableDescriptor rightTable, ColumnDescriptor rightColumn, DbOperator joinOp, JoinMethod method)
        {
            if (leftColumn != null && leftColumn.Parent == null)
            {
                leftColumn.Parent = leftTable;
            }
            if (rightColumn != null && rightColumn.Parent == null)
            {
                rightColumn.Parent = rightTable;
            }
            return new JoinDescriptor { LeftColumn = leftColumn, RightColumn = rightColumn, Operator = joinOp, JoinType = method };
        }
    }

    /// <summary>
    /// A column of a table that refers to a column of another table.
    /// </summary>
    public class ForeignKeyDescriptor : IForeignKeyDescriptor
    {
        public string Name { get; set; }

        public string Table { get; set; }

        public string Column { get; set; }

        public string ForeignTable { get; set; }

        public string ForeignColumn { get; set; }
    }
}
