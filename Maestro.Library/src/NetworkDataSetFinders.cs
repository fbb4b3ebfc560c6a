using System;
using System.Collections.Generic;

namespace Maestro.Library
{
    public partial class NetworkDataSet
    {
        /// <summary>
        /// How much of an installed item its printer has used, in base units (pages, millimetres, or
        /// seconds since it was installed when it is tracked by time).
        /// </summary>
        public double GetAssociatedItemUsed(ItemAssociationRow associationRow)
        {
            if (!associationRow.IsTrackingNull() && (associationRow.Tracking == "Days" || associationRow.Tracking == "Weeks"))
                return associationRow.IsInstalledUTCNull() ? 0 : (DateTime.UtcNow - associationRow.InstalledUTC).TotalSeconds;
            return associationRow.IsUsedNull() ? 0 : associationRow.Used;
        }

        public ComputersRow FindComputer(string computerGuid) { return Computers.FindByComputerGuid(computerGuid); }
        public ComputerStatusRow FindComputerStatus(string computerGuid) { return ComputerStatus.FindByComputerGuid(computerGuid); }
        public PrintersRow FindPrinter(string printerGuid) { return Printers.FindByPrinterGuid(printerGuid); }
        public PrinterStatusRow FindPrinterStatus(string printerGuid) { return PrinterStatus.FindByPrinterGuid(printerGuid); }
        public PrinterCapabilitiesRow FindPrinterCapabilities(string printerGuid) { return PrinterCapabilities.FindByPrinterGuid(printerGuid); }
        public JobsRow FindJob(string jobGuid) { return Jobs.FindByJobGuid(jobGuid); }
        public JobStatusRow FindJobStatus(string jobGuid) { return JobStatus.FindByJobGuid(jobGuid); }
        public EventsRow FindEvent(string eventGuid) { return Events.FindByEventGuid(eventGuid); }

        /// <summary>
        /// The printers of a computer.
        /// </summary>
        public PrintersRow[] FindPrinters(string computerGuid)
        {
            return Printers.Select("ComputerGuid = '" + computerGuid.Replace("'", "''") + "'") as PrintersRow[];
        }

        /// <summary>
        /// The jobs of a printer.
        /// </summary>
        public JobsRow[] FindJobs(string printerGuid)
        {
            return Jobs.Select("PrinterGuid = '" + printerGuid.Replace("'", "''") + "'") as JobsRow[];
        }

        /// <summary>
        /// Takes the rows and extended properties of another data set (one received from a peer, or
        /// read from a file), keeping this one's schema.
        /// </summary>
        public void MergeExternal(System.Data.DataSet source)
        {
            bool enforceConstraints = EnforceConstraints;
            EnforceConstraints = false;
            Merge(source, false, System.Data.MissingSchemaAction.Ignore);
            EnforceConstraints = enforceConstraints;
            foreach (System.Collections.DictionaryEntry entry in source.ExtendedProperties)
                ExtendedProperties[entry.Key] = entry.Value;
        }

        public partial class ItemInventoryDataTable
        {
            /// <summary>
            /// Sums the item's stock over its locations (deleted rows left out); false when it has none.
            /// </summary>
            public bool GetTotalInventory(string itemGuid, out int totalQuantity)
            {
                bool found = false;
                totalQuantity = 0;
                foreach (ItemInventoryRow row in this)
                {
                    if (row.RowState == System.Data.DataRowState.Deleted || row.ItemGuid != itemGuid || (!row.IsDeletedNull() && row.Deleted))
                        continue;
                    found = true;
                    totalQuantity += row.IsQuantityNull() ? 0 : row.Quantity;
                }
                return found;
            }
        }

        public partial class ItemAssociationDataTable
        {
            /// <summary>
            /// An item may be installed in several owners (printers), so these finders return every match.
            /// Soft-deleted rows are left out unless asked for.
            /// </summary>
            public ItemAssociationRow[] FindByItemGuid(string itemGuid)
            {
                return FindByItemGuid(itemGuid, false);
            }

            public ItemAssociationRow[] FindByItemGuid(string itemGuid, bool includeDeletedRows)
            {
                return Find(null, itemGuid, includeDeletedRows);
            }

            public ItemAssociationRow[] FindByOwnerGuid(string ownerGuid)
            {
                return Find(ownerGuid, null, false);
            }

            public ItemAssociationRow[] FindByOwnerGuidItemGuid(string ownerGuid, string itemGuid)
            {
                return Find(ownerGuid, itemGuid, false);
            }

            private ItemAssociationRow[] Find(string ownerGuid, string itemGuid, bool includeDeletedRows)
            {
                List<ItemAssociationRow> rows = new List<ItemAssociationRow>();
                foreach (ItemAssociationRow row in this)
                {
                    if (row.RowState == System.Data.DataRowState.Deleted || (!includeDeletedRows && !row.IsDeletedNull() && row.Deleted))
                        continue;
                    if ((ownerGuid == null || row.OwnerGuid == ownerGuid) && (itemGuid == null || row.ItemGuid == itemGuid))
                        rows.Add(row);
                }
                return rows.ToArray();
            }
        }
    }

    /// <summary>
    /// The data set the program keeps per peer and merges peers' answers into; instances are pooled.
    /// </summary>
    public class NetworkDataSetForMaestroApp : NetworkDataSet
    {
        private static readonly Stack<NetworkDataSetForMaestroApp> _pool = new Stack<NetworkDataSetForMaestroApp>();

        public static NetworkDataSetForMaestroApp Obtain()
        {
            lock (_pool)
            {
                if (_pool.Count > 0)
                    return _pool.Pop();
            }
            return new NetworkDataSetForMaestroApp();
        }

        public static void Release(NetworkDataSetForMaestroApp dataSet)
        {
            dataSet.Clear();
            dataSet.ExtendedProperties.Clear();
            lock (_pool)
                _pool.Push(dataSet);
        }
    }

    /// <summary>
    /// A peer's service could not be reached.
    /// </summary>
    public class ConnectException : System.Exception
    {
        public ConnectException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
