/*
 * Creates table, column, foreign key and join descriptors alongside a SyntaxHelper. A join takes a
 * left table and column, a right table and column, an operator and a method.
 */
using TorraTia.Model;
using Seagull.Data.Core;

namespace TorraTia.Interfaces
{
	public interface ISchemaElementFactory
	{
		ISyntaxHelper SyntaxHelper { get; }

		TableDescriptor CreateTableDescriptor(string tableName, string ownerName = null);

		ColumnDescriptor CreateColumnDescriptor();

		IForeignKeyDescriptor CreateForeignKeyDescriptor();

		JoinDescriptor CreateJoinDescriptor(TableDescriptor leftTable, ColumnDescriptor leftColumn, TableDescriptor rightTable, ColumnDescriptor rightColumn, DbOperator joinOp, JoinMethod method);
	}
}
