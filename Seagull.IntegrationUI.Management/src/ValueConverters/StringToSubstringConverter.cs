/*
 * Shortens a dotted host-style string to the text before its first dot, but returns strings that
 * parse as IP addresses whole.
 */
namespace Seagull.IntegrationUI.Management.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(string))]
    public class StringToSubstringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives an empty string, while a blank string reaches the final return and gives
            // null.
            if (value == null)
            {
                return string.Empty;
            }

            var stringValue = value.ToString();

            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                try
                {
                    IPAddress.Parse(stringValue);

                    return stringValue;
                }
                catch (FormatException)
                {
                    // For a name that does not parse, "server.example.com" gives "server"; a
                    // string with no dot comes back whole.
                    var addressGroup = stringValue.Split('.');

                    if (addressGroup.Count() > 0)
                    {
                        return addressGroup[0];
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; binding back is not supported.
            throw new NotImplementedException();
        }
    }
}
