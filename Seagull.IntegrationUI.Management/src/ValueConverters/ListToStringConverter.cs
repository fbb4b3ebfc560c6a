/*
 * Turns a List<string> into one display string by shortening each entry with
 * StringToSubstringConverter, dropping entries that come back blank, and joining the rest with ",
 * ".
 */
namespace Seagull.IntegrationUI.Management.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(List<string>), typeof(string))]
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a List<string>, null included, ends up as an empty string.
            var list = value as List<string>;
            var result = new List<string>();

            if (list != null)
            {
                var converter = new StringToSubstringConverter();
                string temp;

                foreach (var item in list)
                {
                    temp = converter.Convert(item, typeof(string), parameter, culture) as string;

                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        result.Add(temp);
                    }
                }
            }

            return string.Join(", ", result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; binding back is not supported.
            throw new NotImplementedException();
        }
    }
}
