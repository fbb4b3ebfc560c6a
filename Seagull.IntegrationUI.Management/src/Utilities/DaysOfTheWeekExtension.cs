using System.Collections.Generic;
using System.Linq;
using Seagull.Services.Deployment;

namespace Seagull.IntegrationUI.Management.Utilities
{
    /// <summary>
    /// Bit i of the DaysOfTheWeek value stands for day number i, for i from 0 to 6.
    /// </summary>
    public static class DaysOfTheWeekExtension
    {
        /// <summary>
        /// Convert the DaysOfTheWeek flag enum to a generic list of the days represented.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<int> ToNumberList(this DaysOfTheWeek value)
        {
            // Number of days in a week
            int dayCount = 7;

            // Create a list to hold the days
            List<int> days = new List<int>();

            // Iterate over the days
            for (int i = 0; i < dayCount; i++)
            {
                // Use the bit mask to see if this day is filled
                if (((int)value & (1 << i)) != 0)
                {
                    // Add this day to the list
                    days.Add(i);
                }
            }

            // Return the list
            return days;
        }

        /// <summary>
        /// Convert the date to return the day of the specified flag from the
        /// DaysOfTheWeek indicating that we should run on this day.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToNumber(this DaysOfTheWeek value)
        {
            // Returns the lowest set day; a value with no days set gives an empty list and this
            // indexer throws.
            return value.ToNumberList()[0];
        }
    }
}
