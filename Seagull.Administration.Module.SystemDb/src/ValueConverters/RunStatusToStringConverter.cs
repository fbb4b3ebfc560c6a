/*
 * Converts a RunStatus to its localized label for display, and converts a label back to a
 * RunStatus. The three labels are read from resources once, when the converter is created. Convert
 * returns an empty string for null or for a status it does not match. Any other non-null value
 * must be a boxed RunStatus, or the cast throws.
 */
using Seagull.Wpf.ValueConverters;
using System;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.Properties;

namespace Seagull.Administration.Module.SystemDb.ValueConverters
{
	public class RunStatusToStringConverter : ValueConverterBase
	{
		private readonly string _statusSuccess = Resources.RunStatus_Success;
		private readonly string _statusFailure = Resources.RunStatus_Failure;
		private readonly string _statusInProgress = Resources.RunStatus_InProgress;

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string converted = string.Empty;
			if (null == value)
			{
				return converted;
			}
			var typedValue = (RunStatus)value;
			switch (typedValue)
			{
				case RunStatus.Success:
					converted = _statusSuccess;
					break;
				case RunStatus.Failure:
					converted = _statusFailure;
					break;
				case RunStatus.InProgress:
					converted = _statusInProgress;
					break;
			}
			return converted;
		}
		public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Failure is the fallback, so null, non-string or unmatched text converts back to
			// Failure. For example, an empty string gives Failure, because the match must be
			// exact.
			var returnType = RunStatus.Failure;
			var typedValue = value as string;
			if (null != typedValue)
			{
				if (typedValue == _statusSuccess)
				{
					returnType = RunStatus.Success;
				}
				else if (typedValue == _statusFailure)
				{
					returnType = RunStatus.Failure;
				}
				else if (typedValue == _statusInProgress)
				{
					returnType = RunStatus.InProgress;
				}
			}
			return returnType;
		}
	}
}
