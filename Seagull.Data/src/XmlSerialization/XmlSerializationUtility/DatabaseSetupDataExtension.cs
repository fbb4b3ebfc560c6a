/*
 * Extension helpers over DatabaseSetupData: one finds the primary record set, the other prunes
 * entries that cannot be used here. TrimInvalidData first drops SAP and Informix user-defined
 * connections whose client is not installed. It then walks the record sets, recursing into
 * MultiRecordSetData, and removes anonymous-connection entries that clash with a remaining
 * connection.
 */
using System;
using System.Collections.Generic;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;

namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
    public static class DatabaseSetupDataExtension
    {
        /// <summary>
        /// Gets the primary record set data.
        /// </summary>
        /// <param name="databaseSetupData">The database setup data.</param>
        /// <returns></returns>
        public static RecordSetData GetPrimaryRecordSetData(this DatabaseSetupData databaseSetupData)
        {
            if (databaseSetupData == null)
            {
                Log log = new Log();
                log.Assert("null parameter");
                return null;
            }

            // Find returns the first record set flagged Primary, or null when none is flagged.
            return databaseSetupData.RecordSets.Find(recordSetData => recordSetData.Primary);
        }

        public static void TrimInvalidData(this DatabaseSetupData databaseSetupData)
        {
            databaseSetupData.DatabaseConnections.RemoveAll(
                item =>
                item.Type == ConnectionType.SAPUserDefinedDB && !DB2DatabaseInterface.IsDB2Installed ||
                item.Type == ConnectionType.InformixUserDefinedDB && !InformixDatabaseInterface.IsInformixInstalled);

            // Runs after connection removal, so the name check only sees connections that
            // survived.
            RemoveInvalidRecordSets(databaseSetupData, databaseSetupData.RecordSets);
        }

        private static void RemoveInvalidRecordSets(DatabaseSetupData databaseSetupData, List<RecordSetData> recordSets)
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = recordSets.Count - 1; i >= 0; i--)
            {
                RecordSetData recordData = recordSets[i];

                if (recordSets[i] is MultiRecordSetData)
                {
                    RemoveInvalidRecordSets(databaseSetupData, ((MultiRecordSetData)recordData).RecordSets);
                    continue;
                }
                
                // anonymous connection
                if (!string.IsNullOrEmpty(recordData.Connection) && recordData.Connection[0] == '@' && databaseSetupData.DatabaseConnections.Find(item => recordData.Name == item.Name) != null)
                {
                    // anonymous connection name should not match a predefined connection name
                    recordSets.RemoveAt(i);
                }
            }
        }



    }

}
