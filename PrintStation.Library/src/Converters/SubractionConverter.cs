using System;
using System.Windows.Data;
using System.Globalization;

namespace PrintStation.Library.Converters {
    public class SubractionConverter : IValueConverter {

        /// <summary>
        /// Returns value unchanged when not a double, when parameter does not parse, when parameter
        /// is zero or less, or when the result would be negative.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // Return current value, given that we cannot do anything,
            // or be anything if the value isn't defined, or we should not
            // be calculating a value without a point of reference
            if (value == null || parameter == null) { return value; }

            // Attempt to get the new value, or return the old if it fails
            object newValue = value;

            // Only double values are offset
            if (value is double) {
                double doubleValue = (double)value;
                double toOffset = 0;

                // Check whether we can parse our calculated value, and be OK with it
                if (Double.TryParse(parameter.ToString(), out toOffset)) {
                    // Clamped rather than floored: 10 minus 15 returns 10, not 0.
                    if (toOffset > 0 && doubleValue - toOffset >= 0) {
                        newValue = doubleValue - toOffset;
                    }
                }

            }

            return newValue;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

    }
}
