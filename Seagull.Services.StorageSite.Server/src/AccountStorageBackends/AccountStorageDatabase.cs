/*
 * Keeps storage accounts in the CloudAccounts table, one row per account holding its name and its
 * XML form. The constructor loads and applies the shared database settings. Load reads every row
 * into a dictionary keyed by account name, and Save replaces the table's whole contents with the
 * given dictionary. Neither method throws on a SqlException: each stores a wrapped exception in
 * Errors and logs it, so callers have to check Errors, and Load's null result, after each call.
 */
namespace Seagull.Services.StorageSite.Server.AccountStorageBackends
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Linq;

    using Framework.Extensions;
    using Framework.Logging;
    using Accounts;
    using BtSystem.DataAccess;
    using BtSystem.Server;
    using Properties;

    /// <summary>
    ///     Implementation of <see cref="IAccountStorageBackend" /> that reads / writes data using the BtSystem integration database. 
    ///     Installation of the BtSystem is required for this to work. Additionally, the CloudAccounts table must be created.
    /// </summary>
    public class AccountStorageDatabase : IAccountStorageBackend
    {
        private readonly ServiceProperties _serviceProperties;

        #region Constructors / Initialization
        public AccountStorageDatabase()
        {

            _serviceProperties = ServiceProperties.Instance;
            // A failure to read the settings is only traced, so the object is still built and the
            // database calls later run with whatever settings are then in effect.
            try
            {
                _serviceProperties.Load();
                _serviceProperties.Apply(false);
            }
            catch (Exception ex)
            {
                _logger.Trace(@"Couldn't load Database Settings from configuration file. Details: {0}", ex.FlattenMessage());
            }
        }
        #endregion

        #region Implementation of IAccountStorageBackend
        /// <summary>
        ///     Loads data from the BtSystem database.
        /// </summary>
        /// <returns>Dictionary containing storage accounts.</returns>
        public ConcurrentDictionary<string, StorageAccount> Load()
        {
            try
            {
                var storageAccounts = new ConcurrentDictionary<string, StorageAccount>();
                var dataTable = new DataTable();

                using (var connection = EntityFactory.CreateConnection(EntityFactory.ConnectionString, true))
                {
                    // The Password and Pwd keys are removed from a copy of the connection string,
                    // so the trace line shows the connection details without the credential.
                    var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connection.Connection.ConnectionString };
                    connectionStringBuilder.Remove("Password");
                    connectionStringBuilder.Remove("Pwd");
                    _logger.Trace(@"Database connection string '{0}'", connectionStringBuilder.ConnectionString);

                    connection.Open();

                    connection.Command.CommandText = "SELECT * FROM CloudAccounts";
                    var adapter = EntityFactory.DbFactory.CreateDataAdapter();
                    adapter.SelectCommand = connection.Command;
                    // Fill copies every row into dataTable while the connection is open, so the
                    // rows can still be read after the using block disposes the connection.
                    adapter.Fill(dataTable);
                }

                // Each row becomes one dictionary entry. If two rows share an AccountName, the
                // later row overwrites the earlier one, and an empty table gives an empty
                // dictionary rather than null.
                foreach (DataRow row in dataTable.Rows)
                {
                    var name = row["AccountName"] as string;
                    var storageAccount = StorageAccount.FromXML(row["AccountXML"] as string);

                    storageAccounts[name] = storageAccount;
                }

                return storageAccounts;
            }
            catch (SqlException sqlEx)
            {
                // SqlException.Class is the server's severity level. Severity 16, the level of
                // errors such as an unknown object name, is reported as a problem with the
                // CloudAccounts table; any other severity is reported as the database not being
                // set up.
                if (sqlEx.Class == 16)
                {
                    Errors = new Exception(string.Format(Resources.Error_BtSystemAccountTableError, @"CloudAccounts", sqlEx.Message));
                }
                else
                {
                    Errors = new Exception(string.Format(Resources.Error_DatabaseNotSetup, sqlEx.Message));
                }
                _logger.Error(Resources.Error_BtSystemDatabaseErrorWithDetails, @"CloudAccounts", sqlEx.Message);
            }
            // Reached only after a SqlException, so null means the read failed while an empty
            // dictionary means the table had no rows. Other exception types are not caught and
            // reach the caller.
            return null;
        }

        /// <summary>
        ///     Save storage accounts list to BtSystem database.
        /// </summary>
        /// <param name="accounts">Dictionary containing the storage accounts that are to be stored.</param>
        public void Save(ConcurrentDictionary<string, StorageAccount> accounts)
        {
            try
            {
                // The delete and the inserts run in one transaction, so a failure partway leaves
                // the table as it was before the save.
                using (var connection = EntityFactory.CreateConnection(false))
                {
                    connection.Open();
                    var transaction = connection.Connection.BeginTransaction();

                    var adapter = EntityFactory.DbFactory.CreateDataAdapter();

                    // delete any existing entries
                    adapter.DeleteCommand = connection.Connection.CreateCommand();
                    adapter.DeleteCommand.Transaction = transaction;
                    adapter.DeleteCommand.CommandText = @"DELETE FROM CloudAccounts";
                    adapter.DeleteCommand.ExecuteNonQuery();

                    // A null dictionary skips the inserts, so the table is left empty once the
                    // transaction commits.
                    if (accounts != null)
                    {
                        // Each row's AccountName comes from the account object itself, not from
                        // the dictionary key it was stored under.
                        var storageAccounts = accounts.Values.ToList();
                        // insert all entries
                        foreach (var account in storageAccounts)
                        {
                            adapter.InsertCommand = connection.Connection.CreateCommand();
                            adapter.InsertCommand.Transaction = transaction;
                            adapter.InsertCommand.CommandText = @"INSERT INTO CloudAccounts (AccountName, AccountXML) VALUES (@AccountName, @AccountXML);";

                            var nameParameter = adapter.InsertCommand.CreateParameter();
                            nameParameter.ParameterName = "@AccountName";
                            // Null values are sent as DBNull.Value because ADO.NET treats a
                            // parameter whose Value is null as having no value, not as SQL NULL.
                            nameParameter.Value = (object)account.AccountName ?? DBNull.Value;
                            adapter.InsertCommand.Parameters.Add(nameParameter);

                            var xmlParameter = adapter.InsertCommand.CreateParameter();
                            xmlParameter.ParameterName = "@AccountXML";
                            xmlParameter.Value = (object)account.ToXML() ?? DBNull.Value;
                            adapter.InsertCommand.Parameters.Add(xmlParameter);

                            adapter.InsertCommand.ExecuteNonQuery();
                        }
                    }

                    // Nothing in the table changes until this commit. A SqlException before it
                    // skips the commit and goes to the catch below.
                    transaction.Commit();
                }
            }
            catch (SqlException sqlEx)
            {
                // Unlike Load, every Save failure uses the same table-error message with the
                // server's text, and the method then returns normally.
                Errors = new Exception(string.Format(Resources.Error_BtSystemDatabaseErrorWithDetails, @"CloudAccounts", sqlEx.Message));
                _logger.Error(Resources.Error_BtSystemDatabaseErrorWithDetails, @"CloudAccounts", sqlEx.Message);
            }
        }

        /// <summary>
        /// Set by Load and Save when they catch a SqlException, and never reset by this class, so a
        /// value from an earlier failed call stays until a caller clears it.
        /// </summary>
        public Exception Errors { get; set; }
        #endregion

        /// <summary>
        /// Shared by all instances. The constructor can use it because static fields are
        /// initialized before any instance constructor runs.
        /// </summary>
        private readonly static Log _logger = new Log();
    }
}
