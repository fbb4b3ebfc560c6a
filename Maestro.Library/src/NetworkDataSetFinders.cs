using System.Collections.Generic;

namespace Maestro.Library
{
    public partial class NetworkDataSet
    {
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

        /// <summary>
        /// Takes the rows and extended properties of a data set received from a peer.
        /// </summary>
        public void MergeExternal(System.Data.DataSet source)
        {
            EnforceConstraints = false;
            Merge(source, false, System.Data.MissingSchemaAction.Ignore);
            EnforceConstraints = true;
            foreach (System.Collections.DictionaryEntry entry in source.ExtendedProperties)
                ExtendedProperties[entry.Key] = entry.Value;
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
