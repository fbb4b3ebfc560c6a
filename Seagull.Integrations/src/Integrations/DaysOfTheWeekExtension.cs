namespace Seagull.Integrations.Integrations
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     A set of extension methods for converting <see cref="DaysOfTheWeek" /> values into day numbers.
    /// </summary>
    public static class DaysOfTheWeekExtension
    {
        /// <summary>
        ///     Converts the complex days of the week value into a simple list of integers.
        /// </summary>
        /// <param name="value">The enum value to convert.</param>
        /// <returns>A list of integers, each representing a day of the week (0 through 6).</returns>
        public static List<int> ToNumberList(this DaysOfTheWeek value)
        {
            // Only the low seven bits are examined. Bit i stands for day number i, from 0 to 6.
            var numberOfDays = 7;
            var intList = new List<int>();
            for (var i = 0; i < numberOfDays; i++)
            {
                // This gives the mask for day i: for example, i = 3 gives 8.
                var wantedValueOfDay = (int)Math.Pow(2, i);

                // Is the value wanted?
                if (((int)value & wantedValueOfDay) != 0)
                {
                    // The days come out in ascending order. For example, a value of 5 (bits 0 and
                    // 2) gives [0, 2].
                    intList.Add(i);
                }
            }

            return intList;
        }

        /// <summary>
        ///     Converts the days of the week value into the number of the first day it contains.
        /// </summary>
        /// <param name="value">The enum value to convert.</param>
        /// <returns>The number of the first day.</returns>
        public static int ToNumber(this DaysOfTheWeek value)
        {
            // This returns the lowest day number set. If none of the seven day bits is set, the
            // list is empty and the indexer throws ArgumentOutOfRangeException.
            return value.ToNumberList()[0];
        }
    }
}
