/*
 * Applies schema update scripts to the database inside one transaction and records each finished
 * schema version as a row in an update table. Callers invoke Execute repeatedly. Each call opens a
 * connection, rejects a database whose schema lags too far, loads the table of installed versions
 * until that load completes, and then runs the needed scripts. The work is committed only when
 * every attempted script succeeded. Counters and the ReloadComplete and UpdatesComplete flags
 * persist between calls. A broken connection clears them through Reset, while other failures count
 * against RetryLimit.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    internal class DbUpdateHelper
    {
        #region Private fields

        private List<int> _installedSchemaUpdates = new List<int>();

        private IDbUpdateScripts _updateScripts;

        private const int DefaultReloadLimit = 10;
        private const int DefaultRetryLimit = 5;
        private const int DatabaseVersionUpgradeLimit = 10;

        private int _numLoadRetries;

        private int _numUpdateRetries;

        private int _currentSchemaVersion;

        #endregion

        #region Public properties

        public int RetryLimit { get; set; }

        public bool RetriesExpired
        {
            // Strictly greater, so with the default limit of 5 the helper stops after the count
            // reaches 6.
            get { return _numUpdateRetries > this.RetryLimit; }
        }

        public int ReloadLimit { get; set; }

        public bool ReloadsExpired
        {
            // Strictly greater, so with the default limit of 10 the helper stops after the count
            // reaches 11.
            get { return _numLoadRetries > this.ReloadLimit; }
        }

        public bool ReloadComplete { get; private set; }

        public bool UpdatesComplete { get; private set; }

        public bool HasBadConnection { get; private set; }

        #endregion

        #region c'tors

        public DbUpdateHelper()
        {
            _updateScripts = EntityFactory.UpdateScripts;
            this.ReloadLimit = DefaultReloadLimit;
            this.RetryLimit = DefaultRetryLimit;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Attempts to install database updates.
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {
            // We've done all we can
            if (this.UpdatesComplete)
            {
                // After a full success, calls open no connection until Reset clears the flag.
                return true;
            }

            if (this.RetriesExpired)
            {
                return false;
            }

            this.HasBadConnection = false;
            EntityConnection connection = null;
            try
            {
                connection = EntityFactory.CreateConnection(true);
                // Don't test schema version for a connection this critical.
                connection.TestSchemaVersion = false;
                connection.Open();

                // A schema gap that is too large forces ReloadsExpired to true. It returns without
                // counting an update retry.
                if ((connection != null) && !TestSchemaVersion(connection.Connection))
                {
                    _numLoadRetries = this.ReloadLimit + 1;
                    return false;
                }

                // Table creation, script execution and sentinel inserts all share this
                // transaction, which the finally block commits only on full success.
                connection.BeginTransaction();
                
                // Load and examine the database update table.
                // The table is created if it does not exist..
                if (!this.ReloadComplete)
                {
                    LoadInstalledUpdateTable(connection);
                }

                // The table is not yet loaded so can't verify what updates are installed
                if (!this.ReloadComplete)
                {
                    // The load is incomplete and reloads are not yet expired, so nothing is
                    // applied and the next Execute tries the load again.
                    return false;
                }

                this.UpdatesComplete = ApplyUpdates(connection);
            }
            catch (Exception ex)
            {
                // SQL Server has forgotten about this connection
                if (EntityException.IsConnectionBroken(ex))
                {
                    // Discards the loaded version list and both counters so the next call starts
                    // over. HasBadConnection stays set until the next Execute clears it.
                    this.Reset();
                    this.HasBadConnection = true;
                }
                else
                {
                    _numUpdateRetries++;
                }
            }
            finally
            {
                if (connection != null)
                {
                    // Partial work is never committed here, so a later attempt reruns every needed
                    // script.
                    if (this.UpdatesComplete)
                    {
                        connection.CommitTransaction();
                    }
                    connection.Dispose();
                }
            }
            return this.UpdatesComplete;
        }

        public void Reset()
        {
            _installedSchemaUpdates.Clear();
            _numLoadRetries = 0;

            this.ReloadComplete = false;
            _numUpdateRetries = 0;
            this.UpdatesComplete = false;
        }


        #endregion

        #region Non-public Methods

        /// <summary>
        /// Applies the database updates;
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>True if all installations succeeded</returns>
        private bool ApplyUpdates(EntityConnection connection)
        {
            DbCommand cmd;
            int iCountApplied = 0;
            int iCountInstalled = 0;

            // Each pass through the scripts counts as one update attempt, in addition to any count
            // taken in Execute's catch.
            _numUpdateRetries++;

            cmd = connection.Command;
            cmd.CommandType = System.Data.CommandType.Text;

            foreach (int iSchemaVersion in _updateScripts.SchemaVersions)
            {
                List<DbUpdateSql> sqlList;
                if (!_updateScripts.TryGetUpdates(iSchemaVersion, out sqlList))
                {
                    continue;
                }

                bool bFailed = false;
                foreach (DbUpdateSql sqlObj in sqlList)
                {
                    // ApplyForward scripts run on every pass, even for versions already recorded
                    // as installed.
                    bool bApply = UpdateNeeded(iSchemaVersion) || sqlObj.ApplyForward;
                    if (bApply)
                    {
                        iCountApplied++;
                        try
                        {
                            cmd.CommandText = sqlObj.Sql;
                            cmd.ExecuteNonQuery();
                            iCountInstalled++;
                        }
                        catch (Exception)
                        {
                            bFailed = true;
                        }
                    }
                }

                // The version is recorded only when none of its scripts failed. The insert script
                // receives the version number as format argument 0.
                if (!bFailed && UpdateNeeded(iSchemaVersion))
                {
                    // All updates were applied - write the sentinel.
                    // Ignore exceptions - this sentinel will just get written again later.
                    try
                    {
                        cmd.CommandText = string.Format(_updateScripts.UpdateTableInsertScript, iSchemaVersion);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception) { }
                }
            }
            // Succeeds when every attempted script ran. For example, 3 attempted and 2 installed
            // gives false. Zero attempted gives true.
            return iCountApplied <= iCountInstalled;
        }

        /// <summary>
        /// Loads the list of database updates that have been installed.
        /// </summary>
        /// <param name="connection"></param>
        private void LoadInstalledUpdateTable(EntityConnection connection)
        {
            try
            {
                DbCommand cmd;
                cmd = connection.Command;

                cmd.CommandText = _updateScripts.UpdateTableCreationScript;
                cmd.CommandType = System.Data.CommandType.Text;
                // A non-null result ends the load without reading rows. The installed list stays
                // empty, so UpdateNeeded treats every version within the gap limit as needed.
                if (cmd.ExecuteScalar() != null)
                {
                    this.ReloadComplete = true;
                    return;
                }

                cmd.CommandText = _updateScripts.UpdateTableReadScript;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    if (!rdr.HasRows)
                    {
                        // An empty table counts as a failed load. With ReloadLimit 10, the 11th
                        // empty read marks the load complete with an empty list.
                        _numLoadRetries++;
                        this.ReloadComplete = this.ReloadsExpired;
                        return;
                    }
                    
                    while (rdr.Read())
                    {
                        int iVal = 0;
                        if (!rdr.IsDBNull(0))
                        {
                            // Rows with a null version are skipped.
                            iVal = rdr.GetInt32(0);
                            _installedSchemaUpdates.Add(iVal);
                        }
                    }
                }
                this.ReloadComplete = true;
            }
            catch
            {
                // This path does not advance the load counter, so it ends the load only if earlier
                // reads or the schema check already exceeded the limit.
                this.ReloadComplete = this.ReloadsExpired;
            }
        }

        /// <summary>
        /// Tests the database table version against the required schema version
        /// allowing up to an allowable amount of difference.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        private bool TestSchemaVersion(System.Data.IDbConnection connection)
        {
            if (connection == null)
            {
                return false;
            }

            string sError = string.Empty;
            if (DbSchemaVersion.GetVersion(connection, out _currentSchemaVersion, out sError))
            {
                // For example, minimum 30 and current 18 give a gap of 12, which is above 10 and
                // rejects the database. A gap of exactly 10 passes.
                int iDiff = _updateScripts.MinSchemaVersion - _currentSchemaVersion;
                if (iDiff > DatabaseVersionUpgradeLimit)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool UpdateNeeded(int schemaVersion)
        {
            // Versions more than 10 above the current schema are never applied. For example,
            // current 18 and version 29 give 11, so that version is skipped.
            if ((schemaVersion - _currentSchemaVersion) > DatabaseVersionUpgradeLimit)
            {
                return false;
            }

            if (_installedSchemaUpdates.Count < 1)
            {
                return true;
            }

            foreach (int i in _installedSchemaUpdates)
            {
                // Any recorded version at or above this one counts as installed. For example, a
                // recorded 25 makes versions 20 and 25 not needed, while 26 is still needed.
                if (i >= schemaVersion)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
