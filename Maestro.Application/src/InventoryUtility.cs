using System;
using System.Collections.Generic;
using Maestro.Library;

namespace Maestro.Application
{
    /// <summary>
    /// Unit conversions and names of the inventory. Usage is kept in base units: pages, millimetres
    /// for lengths and seconds for time; the item's tracking names the unit it is shown in.
    /// </summary>
    public static class InventoryUtility
    {
        private const double SecondsPerHour = 3600;
        private const double SecondsPerDay = 86400;

        /// <summary>
        /// The types the program knows, with their categories; these cannot be edited or deleted.
        /// </summary>
        public static readonly Dictionary<string, string> PredefinedItemTypes = new Dictionary<string, string>
        {
            { "Labels", "Media" }, { "Paper", "Media" }, { "Tags", "Media" }, { "Cards", "Media" },
            { "Ribbon", "Pigment" }, { "Ink", "Pigment" }, { "Dye", "Pigment" }, { "Toner", "Pigment" },
            { "Cutter", "Hardware" }, { "Font Card", "Hardware" }, { "Keyboard", "Hardware" }, { "Memory Card", "Hardware" },
            { "Print Head", "Hardware" }, { "Rewinder", "Hardware" }, { "Stacker", "Hardware" },
        };

        // Base units per tracking unit.
        private static double UnitSize(string tracking)
        {
            switch (tracking)
            {
                case "Meters": return 1000;
                case "Centimeters": return 10;
                case "Feet": return 304.8;
                case "Inches": return 25.4;
                case "Days": return SecondsPerDay;
                case "Weeks": return 7 * SecondsPerDay;
                default: return 1;
            }
        }

        public static double ConvertToTrackingUnits(string tracking, double baseValue)
        {
            return baseValue / UnitSize(tracking);
        }

        public static double ConvertToBaseUnits(string tracking, double value)
        {
            return value * UnitSize(tracking);
        }

        /// <summary>
        /// A new item's estimated maximum in base units: 1000 pages, 300 m of media, 30 days.
        /// </summary>
        public static double GetEstimatedMaximumDefault(string tracking)
        {
            switch (tracking)
            {
                case "Meters":
                case "Centimeters":
                case "Feet":
                case "Inches":
                    return 300000;
                case "Days":
                case "Weeks":
                    return 30 * SecondsPerDay;
                default:
                    return 1000;
            }
        }

        public static int GetDecimalPlacesForTotal(string tracking)
        {
            switch (tracking)
            {
                case "Meters":
                case "Feet":
                case "Weeks":
                    return 1;
                default:
                    return 0;
            }
        }

        public static int GetDecimalPlacesForLevel(string tracking, string displayAs)
        {
            return displayAs == "PercentageRemaining" ? 0 : GetDecimalPlacesForTotal(tracking);
        }

        public static double HoursToSeconds(double hours) { return hours * SecondsPerHour; }
        public static double SecondsToHours(double seconds) { return seconds / SecondsPerHour; }
        public static double DaysToSeconds(double days) { return days * SecondsPerDay; }
        public static double SecondsToDays(double seconds) { return seconds / SecondsPerDay; }

        /// <summary>
        /// How much of the installed item its printer has used, in the item's tracking units.
        /// </summary>
        public static double GetAssociatedItemUsed(NetworkDataSet data, NetworkDataSet.ItemAssociationRow associationRow)
        {
            return ConvertToTrackingUnits(associationRow.Tracking, data.GetAssociatedItemUsed(associationRow));
        }

        /// <summary>
        /// The gauge text, in the way the item is displayed: "75 % remaining", "150 pages printed", ...
        /// </summary>
        public static string GenerateUsageTrackingText(NetworkDataSet data, NetworkDataSet.ItemAssociationRow association,
            NetworkDataSet.ItemDefinitionRow item)
        {
            double maximum = ConvertToTrackingUnits(association.Tracking, association.IsUsageLevelMaximumNull() ? 0 : association.UsageLevelMaximum);
            double used = GetAssociatedItemUsed(data, association);
            string unit = association.Tracking.ToLowerInvariant();
            switch (item.IsDisplayAsNull() ? "PercentageRemaining" : item.DisplayAs)
            {
                case "LengthUsed":
                case "LifetimeUsed":
                    return string.Format("{0:0.#} {1} used", used, unit);
                case "LengthRemaining":
                case "LifetimeRemaining":
                    return string.Format("{0:0.#} {1} remaining", maximum - used, unit);
                default:
                    return string.Format("{0:0} % remaining", maximum > 0 ? (maximum - used) / maximum * 100 : 0);
            }
        }

        public static bool IsPredefinedItemType(string type)
        {
            return type != null && PredefinedItemTypes.ContainsKey(type);
        }

        // The program ships in one language, so the shown names are the stored ones.
        public static string GetLocalizedItemType(string type) { return type; }
        public static string GetUnlocalizedItemType(string type) { return type; }
        public static string GetLocalizedItemCategory(string category) { return category; }
        public static string GetUnlocalizedItemCategory(string category) { return category; }
    }
}
