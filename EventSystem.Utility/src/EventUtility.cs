using System.Collections.Generic;
using Maestro.Library;
using Maestro.Library.Networking;

namespace EventSystem.Utility
{
    /// <summary>
    ///   Sends the program's events to the event router of this computer's service, and builds the
    ///   inventory values the inventory messages name ({Inventory.Description}, {Inventory.Quantity}, ...).
    /// </summary>
    public static class EventUtility
    {
        public static void RouteEvent(int messageID, string contextXml)
        {
            new PrintManagerProxy("localhost").RouteEvent(messageID, contextXml);
        }

        public static void RouteEvent(List<EventMessage> events)
        {
            PrintManagerProxy proxy = new PrintManagerProxy("localhost");
            foreach (EventMessage message in events)
                proxy.RouteEvent(message.MessageID, message.ContextXml);
        }

        /// <summary>
        ///   Copies the stock rows of an item, as this computer's service holds them, into the table.
        /// </summary>
        public static void FillInventorySet(string itemGuid, NetworkDataSet.ItemInventoryDataTable table)
        {
            NetworkDataSet dataSet = new NetworkDataSet();
            dataSet.Merge(new PrintManagerProxy("localhost").GetNetworkDataSet(), false, System.Data.MissingSchemaAction.Ignore);
            foreach (NetworkDataSet.ItemInventoryRow row in dataSet.ItemInventory)
            {
                if (row.ItemGuid == itemGuid && (row.IsDeletedNull() || !row.Deleted))
                    table.ImportRow(row);
            }
        }

        public static EventParameters GetInventoryDefinitionEventParameters(NetworkDataSet.ItemDefinitionRow row, int totalQuantity)
        {
            EventParameters parameters = new EventParameters();
            parameters.Set("Inventory.Description", row.IsDescriptionNull() ? "" : row.Description);
            parameters.Set("Inventory.PartNumber", row.IsPartNumberNull() ? "" : row.PartNumber);
            parameters.Set("Inventory.Type", row.IsTypeNull() ? "" : row.Type);
            parameters.Set("Inventory.TotalQuantity", totalQuantity.ToString());
            return parameters;
        }

        public static EventParameters GetEventParametersForItemReceived(NetworkDataSet.ItemDefinitionRow row, int totalQuantity,
            string location, int quantityReceived, int quantity)
        {
            EventParameters parameters = GetInventoryDefinitionEventParameters(row, totalQuantity);
            parameters.Set("Inventory.Location", location);
            parameters.Set("Inventory.QuantityReceived", quantityReceived.ToString());
            parameters.Set("Inventory.Quantity", quantity.ToString());
            return parameters;
        }
    }
}
