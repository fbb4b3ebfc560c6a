using System;
using System.ComponentModel;
using System.IO;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;

namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    /// Represents contectione to Seagull Datbase
    /// </summary>
    public class ConnectionInformation
    {
        public const string LocalHost = "localhost";                    // computer name
        private const string LocalSqlServer = "(local)";

        /// <summary>
        /// Returns the datbase server
        /// </summary>
        public string LogServer
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the database name
        /// </summary>
        public string Database
        {
            get;
            private set;
        }

        public string DbIsSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the database version
        /// </summary>
        public string Version
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the Status string: Connected or Not Connected
        /// </summary>
        public string Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates whether we are connected to a database
        /// </summary>
        public bool IsConnected
        {
            get;
            private set;
        }

        public bool IsInitialized
        {
            get;
            private set;
        }

        public bool IsRemote
        {
            get;
            private set;
        }

        public ConnectionInformation()
        {
        }

        /// <summary>
        /// Constructor that takes the general database information
        /// </summary>
        public ConnectionInformation(string logServer, string database, bool? dbIsSet, float? version,
                                     ConnectionStatus status)
        {
            UpdateValues(logServer, database, dbIsSet, version, status);
        }

        /// <summary>
        /// Constructor that makes a copy of the ConnectionInformation class
        /// </summary>
        public ConnectionInformation(ConnectionInformation rhs)
        {
            CopyVitals(rhs);
        }

        /// <summary>
        /// Resets all the values
        /// </summary>
        public void Clear()
        {
            LogServer = string.Empty;
            Database = string.Empty;
            // Clear sets the strings to empty, not null, keeping the same empty form that
            // UpdateValues uses for missing values.
            DbIsSet = string.Empty;
            Version = string.Empty;
            Status = string.Empty;
            IsConnected = false;
            IsRemote = false;
            IsInitialized = false;
        }

        /// <summary>
        /// Copies the settings
        /// </summary>
        public void CopyVitals(ConnectionInformation rhs)
        {
            LogServer = rhs.LogServer;
            Database = rhs.Database;
            DbIsSet = rhs.DbIsSet;
            Version = rhs.Version;
            Status = rhs.Status;
            IsConnected = rhs.IsConnected;
            IsRemote = rhs.IsRemote;
            // The copy is always marked initialized, even when the source was not, so a copy of a
            // cleared object reports IsInitialized true.
            IsInitialized = true;
        }

        [Localizable(false)]
        public void UpdateValues(string logServer, string database, bool? dbIsSet, float? version, ConnectionStatus status)
        {
            // The server text is split on the directory separator so only the machine part of a
            // "machine\instance" name is tested and replaced; for example "(local)\SQLEXPRESS"
            // becomes "<this machine>\SQLEXPRESS".
            string[] parts = logServer.Split(Path.DirectorySeparatorChar);
            // Both "localhost" and "(local)" are matched case-insensitively and rewritten to the
            // real machine name, so the stored server name and the remote test below never see the
            // aliases.
            if(StringUtility.EqualInvariantCultureIgnoreCase(parts[0], LocalHost) ||
               StringUtility.EqualInvariantCultureIgnoreCase(parts[0], LocalSqlServer))
            {
                parts[0] = Utils.LocalMachineName;
            }

            // check to see if the server is on a network or not
            IsRemote = !SqlDSNameHelper.IsLocalSQLServer(parts[0]);
            // Rejoining with the same separator restores any instance part; a name with no
            // separator is kept as the single (possibly replaced) part.
            LogServer = parts.Length > 1 ? string.Join(Path.DirectorySeparatorChar.ToString(), parts) : parts[0];

            Database = database;
            // A null flag or version is stored as an empty string rather than null, so Equals
            // compares them as equal to a cleared object.
            DbIsSet = dbIsSet.HasValue ? dbIsSet.Value.ToString() : "";
            // The version is formatted with two decimals, for example 7.5 gives "7.50" and 10.125
            // gives about "10.13", so equal versions compare as equal strings.
            Version = version.HasValue
                              ? version.Value.ToString(
                                  "#0.00")
                              : "";

            // Any status other than Connected counts as not connected.
            if(status == ConnectionStatus.Connected)
            {
                Status = BtStrings.IDS_CONNECTED;
                IsConnected = true;
            }
            else
            {
                Status = BtStrings.IDS_NOTCONNECTED;
                IsConnected = false;
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Indicates whether the logServer, database, dbIsSet, version, and status
        /// are equal for two ConnectionInformation objects.
        /// </summary>
        /// <param name="obj">An object derived from ConnectionInformation or null</param>
        /// <returns>Returns true of the ConnectionInformation objects are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            var lhs = this;
            var rhs = obj as ConnectionInformation;

            if(rhs == null)
            {
                return false;
            }

            // IsInitialized is not compared, so an initialized object and a cleared object with
            // the same field values are equal.
            if(ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            // NOTE: These are the vital fields to compare for determining whether
            // the ConnectionInformation objects are equivalent.

            return
               lhs.LogServer == rhs.LogServer &&
               lhs.Database == rhs.Database &&
               lhs.DbIsSet == rhs.DbIsSet &&
               lhs.Version == rhs.Version &&
               lhs.Status == rhs.Status &&
               lhs.IsConnected == rhs.IsConnected &&
               lhs.IsRemote == rhs.IsRemote;
        }

        public override int GetHashCode()
        {
            // Equals compares fields but the hash is per reference, so two equal objects can have
            // different hashes when used as dictionary or set keys.
            return base.GetHashCode();
        }

    }
}
