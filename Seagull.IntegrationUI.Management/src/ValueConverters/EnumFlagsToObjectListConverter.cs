/*
 * Converts between an enum value and a typed list of the enum members it contains, for binding to
 * multi-select lists. Convert splits a [Flags] value into a List of that enum type and returns a
 * non-flags enum unchanged. ConvertBack folds the list back into one value and remembers the
 * result, so an emptied list gives back the last combined value.
 */
using System;
using System.Windows.Data;
using Seagull.IntegrationUI.Management.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.IntegrationUI.Management.ValueConverters
{
    public class EnumFlagsToObjectListConverter : IValueConverter
    {
        /// <summary>
        /// Last value produced by ConvertBack; it is returned when the list comes back empty.
        /// </summary>
        private object _backupConverted;
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-enum input yields the int 0 rather than an enum value.
            if (value == null) { return 0; }
            Type enumType = value.GetType();
            if (!enumType.IsEnum)
            {
                return 0;
            }

            var BaseValue = (Enum)Enum.ToObject(enumType, value);

            // Only enums marked [Flags] are split; any other enum value is returned as is.
            bool hasFlags = enumType.GetCustomAttributes(true).Any((att) => (att is FlagsAttribute));
            if (!hasFlags)
            {
                return BaseValue;
            }
            var enumTypesChecked = new List<Enum>();

            // Worked example: with A=1, B=2, C=4 and a value of 5, HasFlag picks A and C. A
            // zero-valued member would also be picked, because HasFlag with zero is always true.
            foreach (Enum enumCode in Enum.GetValues(enumType))
            {
                if (BaseValue.HasFlag(enumCode))
                {
                    enumTypesChecked.Add(enumCode);                   
                }
            }

            //Dynamically build a list of the proper
            //Generic parameter to return.
            var listType = typeof(List<>).MakeGenericType(enumType);
            // The list is built through reflection as List<TheEnum>, so the binding target
            // receives a strongly typed list and not a List<Enum>.
            var addableList = Activator.CreateInstance(listType);
            var addMethod = addableList.GetType().GetMethod("Add");

            foreach (var item in enumTypesChecked)
            {
                addMethod.Invoke(addableList, new object[] { Enum.ToObject(enumType, item) });
            }

            return addableList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return 0; }
            var valueType = value.GetType();
            
            //If the value is not a list, there is nothing to convert back.
            if (!valueType.Name.Contains("List"))
            {
                // The check is on the type name, so any type whose name contains "List" takes the
                // list path.
                return value;
            }

            //enumeratable items from the list.
            var setCodes = ((System.Collections.IEnumerable)value).Cast<object>().ToList();

            //if the list has no items
            if (setCodes.Count == 0)
            {
                //if we have a backupConverted, send this back.
                if (_backupConverted != null) { return _backupConverted; }

                //else return 0.
                return 0;
            }

            // The enum type is taken from the first item; if that item is not an enum the result
            // is 0.
            valueType = setCodes[0].GetType();
            if(!valueType.IsEnum)
            {
                return 0;
            }
            Enum BaseValue = (Enum)setCodes[0];

            //Now loop through and combine all of the flags.
            foreach (var item in setCodes)
            {
                // Each item is folded into the running value through EnumFlagHelper.Include,
                // starting from the first item.
                BaseValue = EnumFlagHelper.Include(BaseValue, (Enum)item);
            }
            // Stored before returning so a later empty list can fall back to this value.
            _backupConverted = Enum.ToObject(valueType, BaseValue);

            return _backupConverted;
        }
        
    }
}
