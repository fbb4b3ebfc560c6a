/*
 * Kinds of record set message: custom SQL, create, filter update, replace.
 */
namespace TorraTia.ConnectionDialog.Model
{
	internal enum RecordSetMessageType
	{
		CustomSql,
		CreateNew,
		UpdateFilter,
		ReplaceExisting
	}
}
