using System.Collections.Generic;
using BarTender.Services.Integrations.Integrations;
using System;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
	/// Provides extension methods for working with the WeekOfTheMonth enum type.
	/// </summary>
	public static class WeeksOfTheMonthExtension
	{
		/// <summary>
		/// Converts the WeeksOfTheMonth flags enum to a corresponding number list.
		/// </summary>
		/// <param name="value">The A WeeksOfTheMonth value to extend.</param>
		/// <param name="lastWeek">A number representing the week number of the last week.</param>
		/// <returns>A list of numbers, each between 1 and 6, inclusive, where a value of 6 is synonymous with the <see cref="BarTender.Services.Integrations.Integrations.WeeksOfTheMonth.Last"/> flag, which must be computed at the time of scheduling.</returns>
		public static List<int> ToNumberList(this WeeksOfTheMonth value, int lastWeek)
		{
			// Bits past the sixth are never read, and a lastWeek of 0 or less reads none.
			var numLimit = lastWeek < 6 ? lastWeek : 6;
			var weeks = new List<int>();
			for (int i = 0; i < numLimit; ++i)
			{
				// Bit i stands for week i + 1, so bit 0 gives week 1 and bit 2 gives week 3.
				if ((value & (WeeksOfTheMonth)(1 << i)) != 0)
					weeks.Add(i + 1);
			}

			// Last is resolved to the lastWeek passed in and added only if not already listed;
			// example: First|Last with lastWeek 5 gives [1, 5].
			if (value.HasFlag(WeeksOfTheMonth.Last))
			{
				if (!weeks.Contains(lastWeek))
					weeks.Add(lastWeek);
			}

			return weeks;
		}

		/// <summary>
		/// Converts the WeeksOfTheMonth flags enum to a corresponding number list.
		/// </summary>
		/// <param name="value">The A WeeksOfTheMonth value to extend.</param>
		/// <returns>The week number of the week of the month</returns>
		/// <remarks>If the value is a result of adding multiple week-flags, then only the first week in the sequence is converted.</remarks>
		public static int ToNumber(this WeeksOfTheMonth value)
		{
			// Throws when no week flag in the first six bits is set and Last is not set, because
			// the list is empty.
			return value.ToNumberList(6)[0];
		}
	}
}
