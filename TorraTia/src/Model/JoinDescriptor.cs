/*
 * Describes one join condition between two columns, with its comparison operator and join kind.
 */
using Seagull.Data.Core;

namespace TorraTia.Model
{
    public class JoinDescriptor
    {
        /// <summary>
        /// Each table comes from the column's Parent, so it is null when the column is null or its
        /// parent is not a TableDescriptor.
        /// </summary>
        public TableDescriptor LeftTable => LeftColumn?.Parent as TableDescriptor;
        public ColumnDescriptor LeftColumn { get; set; }

        public TableDescriptor RightTable => RightColumn?.Parent as TableDescriptor;
        public ColumnDescriptor RightColumn { get; set; }

        public DbOperator Operator { get; set; }

        public JoinMethod JoinType { get; set; }
    }
}
