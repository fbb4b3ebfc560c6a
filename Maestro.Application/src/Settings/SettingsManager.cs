using System;
using Maestro.Library;

namespace Maestro.Application.Settings
{
    /// <summary>
    /// Puts the inventory back to what a new installation has: the predefined types, one location,
    /// and no item definitions. Rows are soft-deleted (Deleted set) so the change reaches the services.
    /// </summary>
    public static class SettingsManager
    {
        public const string DefaultLocation = "Storeroom";

        public static void ResetInventoryTypesToDefaults(NetworkDataSet dataSet)
        {
            foreach (NetworkDataSet.ItemTypeRow row in dataSet.ItemType)
                MarkDeleted(row);
            int order = 0;
            foreach (var type in InventoryUtility.PredefinedItemTypes)
            {
                NetworkDataSet.ItemTypeRow row = FindType(dataSet, type.Key) ?? dataSet.ItemType.AddItemTypeRow(Guid.NewGuid().ToString("B"),
                    type.Key, type.Value, null, 0, false, 0);
                row.Category = type.Value;
                row.DisplayOrder = order++;
                row.Deleted = false;
                row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
            }
        }

        public static void ResetInventoryLocationsToDefaults(NetworkDataSet dataSet)
        {
            foreach (NetworkDataSet.ItemLocationRow row in dataSet.ItemLocation)
                MarkDeleted(row);
            NetworkDataSet.ItemLocationRow location = dataSet.ItemLocation.FindByLocation(DefaultLocation)
                ?? dataSet.ItemLocation.AddItemLocationRow(DefaultLocation, 0, false, 0);
            location.DisplayOrder = 0;
            location.Deleted = false;
            location.LastUpdatedTicks = DateTime.UtcNow.Ticks;
        }

        public static void ResetInventoryDefinitionsToDefaults(NetworkDataSet dataSet)
        {
            foreach (NetworkDataSet.ItemDefinitionRow row in dataSet.ItemDefinition)
                MarkDeleted(row);
            foreach (NetworkDataSet.ItemAssociationRow row in dataSet.ItemAssociation)
                MarkDeleted(row);
            foreach (NetworkDataSet.ItemInventoryRow row in dataSet.ItemInventory)
                MarkDeleted(row);
        }

        private static NetworkDataSet.ItemTypeRow FindType(NetworkDataSet dataSet, string type)
        {
            foreach (NetworkDataSet.ItemTypeRow row in dataSet.ItemType)
                if (!row.IsTypeNull() && row.Type == type)
                    return row;
            return null;
        }

        private static void MarkDeleted(System.Data.DataRow row)
        {
            if (row.RowState == System.Data.DataRowState.Deleted)
                return;
            row["Deleted"] = true;
            row["LastUpdatedTicks"] = DateTime.UtcNow.Ticks;
        }
    }
}
