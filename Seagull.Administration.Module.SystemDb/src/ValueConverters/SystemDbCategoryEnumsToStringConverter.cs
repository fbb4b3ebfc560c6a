/*
 * Maps the system database size enums, SystemDbSizeItems and SystemDbSizeCategories, to localized
 * display text for WPF bindings and back again. Two static dictionaries, filled once in the static
 * constructor, serve both directions. Convert picks a dictionary by the value's exact runtime
 * type. ConvertBack searches the item dictionary first, then the category dictionary, by display
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.Administration.Module.SystemDb.ViewModels;
using Seagull.Wpf.ValueConverters;


namespace Seagull.Administration.Module.SystemDb.ValueConverters
{
    /// <summary>
    /// This converts to and from enum string values assigned to value converters to or from strings
    /// in the current resource file culture.
    /// </summary>
    public class SystemDbCategoryEnumsToStringConverter : ValueConverterBase
    {
        /// <summary>
        /// Assembly resource file.
        /// </summary>
        private const string _resourceAssembly = "Seagull.Administration.Module.SystemDb";
        /// <summary>
        /// Assembly resource dictionary.
        /// </summary>
        private const string _resourceDict = "Resources";

        /// <summary>
        /// Size items dictionary.
        /// </summary>
        private static Dictionary<object, string> _sizeItems;
        /// <summary>
        /// Size categories dictionary.
        /// </summary>
        private static Dictionary<object, string> _sizeCategories;

        /// <summary>
        /// Each localized string is read once, when the type is first used, so both conversion
        /// directions compare against the same stored text.
        /// </summary>
        [Localizable(false)]
        static SystemDbCategoryEnumsToStringConverter()
        {
            // A SystemDbSizeItems member left out of this table converts to null text, not to
            // UnsetValue.
            _sizeItems = new Dictionary<object, string>
            {
                { SystemDbSizeItems.ApplicationMessages, Resources.SystemDbSizeItems_ApplicationMessages },
                { SystemDbSizeItems.DatabaseFile, Resources.SystemDbSizeItems_DatabaseFile },
                { SystemDbSizeItems.GlobalFieldData, Resources.SystemDbSizeItems_GlobalFieldData },
                { SystemDbSizeItems.LibrarianData, Resources.SystemDbSizeItems_LibrarianData },
                { SystemDbSizeItems.PrintJobBarTenderDocs, Resources.SystemDbSizeItems_PrintJobBarTenderDocs },
                { SystemDbSizeItems.PrintJobPrintedItemImages, Resources.SystemDbSizeItems_PrintJobPrintedItemImages },
                { SystemDbSizeItems.PrintJobTemplateData, Resources.SystemDbSizeItems_PrintJobTemplateData },
                { SystemDbSizeItems.PrintJobTotal, Resources.SystemDbSizeItems_PrintJobTotal },
                { SystemDbSizeItems.PrinterMaestroData, Resources.SystemDbSizeItems_PrinterMaestroData },
                { SystemDbSizeItems.TransactionLog, Resources.SystemDbSizeItems_TransactionLog },
                { SystemDbSizeItems.Integrations, Resources.SystemDbSizeItems_Integrations }
            };
            // ConvertBack consults this table only after no item text matched, so a string present
            // in both tables resolves to the item.
            _sizeCategories = new Dictionary<object, string>
            {
                { SystemDbSizeCategories.SystemDbFiles, Resources.SystemDbSizeCategories_SystemDbFiles },
				{ SystemDbSizeCategories.SystemDbTables, Resources.SystemDbSizeCategories_SystemDbTables }
            };
        }

		/// <summary>
		/// Converts a system database size enum item to a string.
		/// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must not be null, since its runtime type is read. A boxed enum reports its
            // enum type, so SystemDbSizeCategories.SystemDbTables takes the second branch.
            if (value.GetType() == typeof(SystemDbSizeItems))
                return ConvertSystemDbSizeItems((SystemDbSizeItems)value);
            else if (value.GetType() == typeof(SystemDbSizeCategories))
                return ConvertSystemDbSizeCategories((SystemDbSizeCategories)value);
            // UnsetValue tells the WPF binding that no conversion was made, so it uses its
            // FallbackValue or the target's default.
            return DependencyProperty.UnsetValue;
        }

		/// <summary>
		/// Converts a system database size string to the corresponding enum item.
		/// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input becomes null here, which equals only a null display string.
            var val = value as string;

            object result;
            // With no match, FirstOrDefault yields a default KeyValuePair whose Key is null, so
            // null means "not an item" and the search moves on. If a display text appears twice,
            // the first entry in enumeration order wins.
            result = _sizeItems.FirstOrDefault(x => x.Value == val).Key;
            if (result != null)
                return result;
            result = _sizeCategories.FirstOrDefault(x => x.Value == val).Key;
            // This is the category key, or null when neither table holds the text.
            return result;
        }

        private string ConvertSystemDbSizeItems(SystemDbSizeItems item)
        {
            // Boxed enums compare by both type and value, so this object key finds the entry added
            // in the static constructor.
            object key = item;
            if (_sizeItems.ContainsKey(key))
            {
                return _sizeItems[key];
            }
            return null;
        }

        private string ConvertSystemDbSizeCategories(SystemDbSizeCategories category)
        {
            object key = category;
            if (_sizeCategories.ContainsKey(key))
            {
                return _sizeCategories[key];
            }
            return null;
        }
    }
}
