/*
 * Turns a Months bit mask into the ascending 1-based numbers of its set bits among the low twelve;
 * higher bits are ignored.
 */
namespace Seagull.Integrations.Integrations
{
    using System.Collections.Generic;

    public static class MonthsExtension
    {
        public static List<int> ToNumberList(this Months value)
        {
            int MONTH_COUNT = 12;

            List<int> result = new List<int>();

            for (int i = 0; i < MONTH_COUNT; ++i)
            {
                // Bit i means month i + 1, so value 5 gives [1, 3].
                if ((((int)value) & (1 << i)) != 0)
                {
                    result.Add(i + 1);
                }
            }
            return result;
        }
    }
}
