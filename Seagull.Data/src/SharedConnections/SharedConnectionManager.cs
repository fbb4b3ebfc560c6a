using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Data.SharedConnections
{
    /// <summary>
    /// Named (shared) database connections: one "&lt;name&gt;.xml" file per connection in the
    /// "Database Connections" folder, the files XmlSerializationUtility.GetDatabaseConnectionData
    /// reads. User ID and password are moved out of the connection string into the encrypted
    /// credentials when a file is written.
    /// </summary>
    public static class SharedConnectionManager
    {
        private static Log _log = new Log();

        public static string DefaultDatabaseConnectionsPath
        {
            get { return new DotNetLocationManager().GetLocation("BarTender", "Database Connections"); }
        }

        /// <summary>
        /// Adds every connection file of the default folder to the list, creating the list when
        /// it is null. A file that can't be read is logged and skipped.
        /// </summary>
        public static void ReadSharedConnections(ref List<DatabaseConnectionData> connections)
        {
            if (connections == null)
                connections = new List<DatabaseConnectionData>();

            string path = DefaultDatabaseConnectionsPath;
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return;

            foreach (string xmlFile in Directory.GetFiles(path, "*.xml"))
            {
                string errorMessage = null;
                var connectionData = XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionDataFromXMLFile(xmlFile, ref errorMessage);
                if (connectionData != null)
                    connections.Add(connectionData);
                else
                    _log.Error("Shared connection {0} not read: {1}", xmlFile, errorMessage);
            }
        }

        /// <summary>
        /// Writes the connection file "&lt;path&gt;\&lt;name&gt;.xml" (the default folder when path
        /// is empty). An existing file is replaced only when overwrite is set. Returns false when
        /// nothing was written.
        /// </summary>
        public static bool CreateOrUpdateSharedConnectionFile(string databaseConnectionsPath, string connectionName, string connectionType, string connectionString, bool overwrite)
        {
            if (string.IsNullOrWhiteSpace(connectionName))
                return false;
            if (string.IsNullOrWhiteSpace(databaseConnectionsPath))
                databaseConnectionsPath = DefaultDatabaseConnectionsPath;

            try
            {
                string xmlFile = Path.Combine(databaseConnectionsPath, connectionName + ".xml");
                if (File.Exists(xmlFile) && !overwrite)
                    return false;

                var type = (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionType, true);
                string credentials = null;
                DatabaseUtility.GetConnectionStringWithEncryptedCredentials(type, ref connectionString, ref credentials);

                var connectionData = new DatabaseConnectionData
                {
                    Name = connectionName,
                    Type = type,
                    Credentials = credentials,
                    ConnectionString = connectionString,
                };

                Directory.CreateDirectory(databaseConnectionsPath);
                using (var writer = new StreamWriter(xmlFile))
                {
                    new XmlSerializer(typeof(DatabaseConnectionData)).Serialize(writer, connectionData);
                }
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e.FlattenMessage());
                return false;
            }
        }
    }
}
