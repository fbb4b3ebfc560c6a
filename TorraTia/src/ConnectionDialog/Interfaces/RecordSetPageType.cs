/*
 * Kinds of record set page, as held in a page's PageType.
 */
namespace TorraTia.ConnectionDialog.Interfaces
{
	internal enum RecordSetPageType
	{
		Blank,
		MultiRecordSet,
		Connection,
		Fields,
		Filter,
		Joins,
		OrderBy,
		Results,
		Sql,
		Tables
	}
}
