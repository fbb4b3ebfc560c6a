using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace PrintStation.Library.Converters {
    /// <summary>
    /// Shows an element only while a list holds items: an item count above zero gives Visible, anything else Collapsed.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class BooleanHasItemsToVisibilityConvertor : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is int && (int)value > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
