/*
 * Binds an enum property to a boolean target: each control's converter parameter is the enum value
 * it stands for, and it reads true when the bound value equals that parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Seagull.IntegrationUI.Management.ValueConverters
{
    [ValueConversion(typeof(System.Enum), typeof(bool))]
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only true writes the parameter back; false returns Binding.DoNothing, so the source
            // keeps the value another control set.
            if (value.Equals(true))
                return parameter;
            else
                return System.Windows.Data.Binding.DoNothing;
        }
    }
}
