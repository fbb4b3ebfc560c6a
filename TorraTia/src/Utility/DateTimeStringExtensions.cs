using System;
using System.Globalization;

namespace TorraTia.Utility
{
    public static class DateTimeStringExtensions
    {
        /// <summary>
        /// A value the user entered as a date (in the current culture) in the sortable form databases compare
        /// ("yyyy-MM-dd HH:mm:ss"); any other value as it is.
        /// </summary>
        public static string TryToSortableDatabaseDateTime(this string value)
        {
            DateTime date;
            if (string.IsNullOrWhiteSpace(value) || !DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return value;
            }
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
