/*
 * Turns a Months flag value into the month numbers it holds, reading only the lowest twelve bits,
 * with bit 0 giving 1.
 */
using System.Collections.Generic;
using Seagull.Services.Deployment;

namespace Seagull.IntegrationUI.Management.Utilities
{
    public static class MonthsExtension
    {
        public static List<int> ToNumberList(this Months value)
        {
            int size = 12;
            var result = new List<int>();

            for (int i = 0; i < size; i++)
            {
                // Value 5 sets bits 0 and 2, giving [1, 3]; zero gives an empty list.
                if (((int)value & (1 << i)) != 0)
                    result.Add(i + 1);
            }
            return result;
        }
    }
}
