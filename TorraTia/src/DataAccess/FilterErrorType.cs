/*
 * Kinds of filter error, with None meaning no error.
 */
namespace TorraTia.DataAccess
{
	public enum FilterErrorType
	{
		None,
		NoMapping,
		NullValue,
		BadType,
		QueryPromptType,
		WillNotParse
	}
}
