/*
 * Maps an image path string to true when it ends in ".ico", ignoring case, and to false otherwise;
 * binding back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace PrintStation.Library.Converters {
    /// <summary>
    /// Checks whether an imagepath points to an icon file (ICO extension type)
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool))]
    public class ImagePathIsIconConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null or empty yields false; a non-string value makes this cast throw.
            if (String.IsNullOrEmpty((string)value)) { return false; }

            string result = (string)value;
            // Only the suffix counts: "logo.Ico" gives true, "logo.ico.png" gives false.
            if (result.EndsWith(".ICO", StringComparison.CurrentCultureIgnoreCase)) {
                return true;
            }
            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

    }
}
