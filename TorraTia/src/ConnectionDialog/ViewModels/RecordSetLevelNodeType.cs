/*
 * Kinds of record set level node: normal, broken, or join results.
 */
namespace TorraTia.ConnectionDialog.ViewModels
{
	internal enum RecordSetLevelNodeType
	{
		RecordSet,
		BrokenRecordSet,
		MultiRecordSetJoinResults
	}
}
