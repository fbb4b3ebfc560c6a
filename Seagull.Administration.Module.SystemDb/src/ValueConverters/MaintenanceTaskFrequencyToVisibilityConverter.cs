/*
 * Maps a maintenance task frequency to a WPF Visibility by checking it against three configurable
 * arrays, and maps a Visibility back to a frequency. Visible is checked first, then Hidden, then
 * Collapsed, so a value listed in several arrays takes the first match. Any array may be left null
 * and is then skipped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Seagull.BtSystem;
using Seagull.Wpf.ValueConverters;

namespace Seagull.Administration.Module.SystemDb.ValueConverters
{
    public class MaintenanceTaskFrequencyToVisibilityConverter : ValueConverterBase
    {
        public DataServiceMaintenanceTasksTaskFrequencyType[] VisibleValues { get; set; }

        public DataServiceMaintenanceTasksTaskFrequencyType[] HiddenValues { get; set; }

        public DataServiceMaintenanceTasksTaskFrequencyType[] CollapsedValues { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing fails with an exception if the bound value is null or not this enum type.
            var maintenanceTaskFrequencyType = (DataServiceMaintenanceTasksTaskFrequencyType)value;

            if (VisibleValues != null && VisibleValues.Contains(maintenanceTaskFrequencyType))
            {
                return Visibility.Visible;
            }

            if (HiddenValues != null && HiddenValues.Contains(maintenanceTaskFrequencyType))
            {
                return Visibility.Hidden;
            }

            if (CollapsedValues != null && CollapsedValues.Contains(maintenanceTaskFrequencyType))
            {
                return Visibility.Collapsed;
            }

            // When the frequency is in none of the arrays, UnsetValue makes the binding use its
            // fallback value.
            return DependencyProperty.UnsetValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = (Visibility)value;

            DataServiceMaintenanceTasksTaskFrequencyType[] maintenanceTaskFrequency = null;
            switch (visibility)
            {
                case Visibility.Visible:
                    maintenanceTaskFrequency = VisibleValues;
                    break;
                case Visibility.Hidden:
                    maintenanceTaskFrequency = HiddenValues;
                    break;
                case Visibility.Collapsed:
                    maintenanceTaskFrequency = CollapsedValues;
                    break;
            }

            // Only a one-element array names a single frequency; for example, VisibleValues of {A,
            // B} gives UnsetValue for Visible. A null array, or a Visibility not matched by the
            // switch, also ends here.
            if (maintenanceTaskFrequency != null && maintenanceTaskFrequency.Length == 1)
            {
                return maintenanceTaskFrequency[0];
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
