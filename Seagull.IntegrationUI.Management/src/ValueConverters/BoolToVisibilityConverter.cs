/*
 * Turns a bool binding value into a Visibility: true shows the element, false hides it while
 * keeping its layout space, and null passes straight through as null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Seagull.IntegrationUI.Management.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return null; }
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            else return Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; any attempt to convert back throws.
            throw new NotSupportedException();
        }
    }
}
