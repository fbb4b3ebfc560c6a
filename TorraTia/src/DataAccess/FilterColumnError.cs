using TorraTia.Properties;

namespace TorraTia.DataAccess
{
	/// <summary>
	/// Why one column of a filter can't be used, for the message shown to the user.
	/// </summary>
	public class FilterColumnError
	{
		public FilterColumnError(FilterErrorType errorType, string columnName)
		{
			ErrorType = errorType;
			ColumnName = columnName;
		}

		public FilterErrorType ErrorType { get; private set; }

		public string ColumnName { get; private set; }

		public string GetMessage()
		{
			switch (ErrorType)
			{
				case FilterErrorType.NoMapping:
					return string.Format(Resources.FilterErrorNoMapping, ColumnName);
				case FilterErrorType.NullValue:
				case FilterErrorType.BadType:
					return string.Format(Resources.FilterErrorInvalidValue, ColumnName);
				case FilterErrorType.QueryPromptType:
					return string.Format(Resources.FilterErrorQueryPrompts, ColumnName);
				case FilterErrorType.WillNotParse:
					return Resources.FilterErrorWillNotParse;
				default:
					return Resources.FilterErrorUnconfigured;
			}
		}
	}
}
