/*
 * Supplies a WPF binding converter that maps a SystemDbSizeItems value to a fixed Color, giving
 * each system database size category its own color in the view. Convert accepts only a value whose
 * runtime type is exactly SystemDbSizeItems and passes it to ConvertSystemDbSizeItems, which picks
 * one of eight static colors. Any other input yields DependencyProperty.UnsetValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Seagull.Administration.Module.SystemDb.ViewModels;
using Seagull.Wpf.ValueConverters;

namespace Seagull.Administration.Module.SystemDb.ValueConverters
{
    [Localizable(false)]
    public class SystemDbCategoryEnumsToColorConverter : ValueConverterBase
    {
        #region properties

        /// <summary>
        /// Each color is parsed from its ARGB hex string once, when the type is initialized, and is
        /// shared by every converter instance; a string that fails to parse would make the type
        /// initializer throw.
        /// </summary>
        private static readonly Color _applicationMessagesColor = (Color) ColorConverter.ConvertFromString("#FF1F497D");
        private static readonly Color _templateDataColor = (Color) ColorConverter.ConvertFromString("#FF4F81BD");
        private static readonly Color _barTenderDocumentsColor = (Color) ColorConverter.ConvertFromString("#FFC0504D");
        private static readonly Color _printedItemImagesColor = (Color) ColorConverter.ConvertFromString("#FF9BBB59");
        private static readonly Color _librarianDataColor = (Color) ColorConverter.ConvertFromString("#FF8064A2");
        private static readonly Color _printerMaestroDataColor = (Color) ColorConverter.ConvertFromString("#FF4BACC6");
        private static readonly Color _globalDataColor = (Color) ColorConverter.ConvertFromString("#FFF79646");
        private static readonly Color _integrationsColor = (Color)ColorConverter.ConvertFromString("#FFFF0022");

        #endregion properties


        #region methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color;
            // An exact type comparison is used: null and values of any other type fall through to
            // UnsetValue without a cast. A boxed enum reports the enum type from GetType, so bound
            // enum values pass.
            if (value != null && value.GetType() == typeof (SystemDbSizeItems) &&
                ConvertSystemDbSizeItems((SystemDbSizeItems) value, out color))
            {
                return color;
            }

            // UnsetValue tells the binding engine that no value was produced, so the binding's
            // fallback or the property default applies instead of a color.
            return DependencyProperty.UnsetValue;
        }

        #endregion methods


        #region support methods

        /// <summary>
        /// Returns true for the eight listed members. Any other value, such as an integer cast to
        /// the enum that matches no case, leaves color as Transparent and returns false, which
        /// Convert turns into UnsetValue.
        /// </summary>
        private bool ConvertSystemDbSizeItems(SystemDbSizeItems item, out Color color)
        {
            color = Colors.Transparent;
            bool returnBool = true;
            SystemDbSizeItems i = item;

            switch (i)
            {
                case SystemDbSizeItems.ApplicationMessages:
                    color = _applicationMessagesColor;
                    break;
                case SystemDbSizeItems.GlobalFieldData:
                    color = _globalDataColor;
                    break;
                case SystemDbSizeItems.LibrarianData:
                    color = _librarianDataColor;
                    break;
                case SystemDbSizeItems.PrintJobBarTenderDocs:
                    color = _barTenderDocumentsColor;
                    break;
                case SystemDbSizeItems.PrintJobPrintedItemImages:
                    color = _printedItemImagesColor;
                    break;
                case SystemDbSizeItems.PrintJobTemplateData:
                    color = _templateDataColor;
                    break;
                case SystemDbSizeItems.PrinterMaestroData:
                    color = _printerMaestroDataColor;
                    break;
                case SystemDbSizeItems.Integrations:
                    color = _integrationsColor;
                    break;
                default:
                    returnBool = false;
                    break;
            }

            return returnBool;
        }

        #endregion support methods
    }
}
