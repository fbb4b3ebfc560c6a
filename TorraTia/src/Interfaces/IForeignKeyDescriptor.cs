/*
 * A named foreign key linking a table column to a column in a foreign table.
 */
namespace TorraTia.Interfaces
{
	public interface IForeignKeyDescriptor
	{
		string Name { get; set; }

		string Table { get; set; }

		string Column { get; set; }

		string ForeignTable { get; set; }

		string ForeignColumn { get; set; }
	}
}
