/*
 * A one-way WPF value converter that turns a bound Boolean into a collapse or expand icon, loaded
 * by pack URI from images built into this assembly.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Seagull.IntegrationUI.Management.ValueConverters
{
    [ValueConversion(typeof (Boolean), typeof (BitmapImage))]
    public class BoolToImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields no image; any other value must be a boxed bool, or the cast
            // throws.
            if (value != null)
            {
                var newValue = (bool) value;
                // True picks the collapse icon and false picks the expand icon.
                if (newValue)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Seagull.IntegrationUI.Management;component/Views/Images/Collapse.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Seagull.IntegrationUI.Management;component/Views/Images/Expand.png"));
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An image cannot be mapped back to a bool, so a two-way binding throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
