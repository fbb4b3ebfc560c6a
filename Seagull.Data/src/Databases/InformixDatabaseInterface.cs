#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

using System.Xml.Serialization;

using Seagull.Data.ClientBase;
using Seagull.Data.XmlSerialization;

using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using IBM.Data.DB2;
#endregion, Using Directives

namespace Seagull.Data.Databases
{
    /// <summary>
    /// An Informix connection through the IBM Data Server driver. It quotes identifiers with double
    /// quotes and limits rows with LIMIT.
    /// </summary>
    public class InformixDatabaseInterface : IBMDatabaseInterface
    {
        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="connectionString">see ConnectionString property</param>
        /// <param name="credentials">see Credentials property</param>
        public InformixDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            // The type must be set before the connection string is built, because the helper uses
            // it to format the credentials.
            DatabaseType = ConnectionType.Informix;

            // Identifiers, 'quoted identifiers', and "QUOTED IDENTIFIERS" in Informix
            this.ConnectionString = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);

            _fieldStartQuote = "\"";
            _fieldEndQuote = "\"";
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Runs a one-row query over the requested columns, then matches each result column's
        /// ProviderType against the provider's data type table. The matching row is stored as that
        /// query's ColumnInfo. Returns false on any failure. The exception out parameter only
        /// carries what the data type lookup reports.
        /// </summary>
        protected override bool SetQueryDataColumnInfo(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            if (sqlComponents == null)
            {
                _log.Assert("invalid argument");
                return false;
            }
            // With no queries there would be no column list, and the SELECT would be invalid.
            if (sqlComponents.Queries == null || sqlComponents.Queries.Count <= 0)
            {
                _log.Assert("no queries");
                return false;
            }

            using (DbConnection connection = CreateDbConnection())
            {
                DataTable dataTypes = null;
                try
                {
                    dataTypes = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(DatabaseType, connection, out exception);
                    // Without the data type table, no column can be matched, so the method gives
                    // up.
                    if (dataTypes.IsNullOrEmpty())
                    {
                        _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _log.Assert(ex.FlattenMessage());
                    return false;
                }

                // Create a temporary select stataement that will be used to display all of the rows.

                using (DbCommand dbCommand = connection.CreateCommand())
                {
                    // Create the query
                    StringBuilder stringBuilder = new StringBuilder(200);

                    stringBuilder.Append("SELECT ");

                    // Is TOP N supported?
                    if (UseTopNToLimitRowsFetched)
                    {
                        // For the IBM types UseTopNToLimitRowsFetched is false, so this is never
                        // appended here. Rows are limited by the clause at the end instead.
                        stringBuilder.Append("TOP 1 ");
                    }

                    // Computed queries do not have a table - need to remember distinct tables for the from clause
                    List<string> tables = new List<string>();
                    // Add the Fields
                    bool addComma = false;

                    bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);
                    foreach (QueryData queryData in sqlComponents.Queries)
                    {
                        // The table list is collected in order and without duplicates, so each
                        // table appears only once in FROM.
                        string tableName = queryData.FieldName.TableQuotedAndEscaped;
                        if (isSingleTable)
                        {
                            // For a single table every column comes from the left table of the
                            // first join, so that one name is used for all of them.
                            tableName = sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped;
                        }
                        else if (string.IsNullOrWhiteSpace(tableName))
                        {
                            // Computed queries missing table names - use the joined table.
                            List<FieldName> bf = sqlComponents.Fields;
                            // FirstOrDefault returns null if no field has this name, and the table
                            // name is then left as it is.
                            FieldName field = bf.FirstOrDefault(_ => _.Name == queryData.FieldName.Name);
                            if (field != null)
                            {
                                tableName = field.TableQuotedAndEscaped;
                            }
                        }
                        if (!tables.Contains(tableName))
                        {
                            tables.Add(tableName);
                        }
                        if (addComma)
                        {
                            stringBuilder.Append(",");
                        }
                        string validString;
                        // For a single table use the column name only, otherwise the table qualified name
                        if (isSingleTable)
                        {
                            // With one table the bare column name is unambiguous. With several
                            // tables each column is qualified by its table, as in "t"."c".
                            validString = queryData.FieldName.ColumnNameQuotedAndEscaped;
                        }
                        else
                        {
                            validString = queryData.FieldName.TableAndColumnQualifiedWithQuotesEscaped;
                        }
                        stringBuilder.Append(validString);
                        // The comma is added before every column except the first, so there is no
                        // trailing separator.
                        addComma = true;
                    }

                    // Add the Table(s)
                    stringBuilder.Append(" FROM ");
                    addComma = false;
                    foreach (string table in tables)
                    {
                        if (addComma)
                        {
                            stringBuilder.Append(",");
                        }
                        stringBuilder.Append(table);
                        addComma = true;
                    }

                    // ORDER BY?:  NOT IN QUERY

                    // Limit the result to one row
                    stringBuilder.Append(" Limit 1");


                    // The finished command has the form: SELECT c1,c2 FROM t1,t2 Limit 1. With
                    // several tables this is a cross join. One row is enough, because only the
                    // schema is read.
                    dbCommand.CommandText = stringBuilder.ToString();
                    dbCommand.Connection = connection;

                    //Open connection to the database
                    try
                    {
                        connection.Open();

                        // If Open returns without throwing but the connection is still closed,
                        // this is treated as a failure.
                        if (connection.State == ConnectionState.Closed)
                        {
                            _log.Assert("Could not open connection.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Warning(ex.FlattenMessage());
                        return false;
                    }

                    // Get the Schema information from the Data Reader
                    DbDataReader dataReader;
                    try
                    {
                        // CloseConnection ties the connection's lifetime to the reader, so
                        // disposing the reader closes it as well.
                        dataReader = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    }
                    catch (Exception ex)
                    {
                        _log.Assert(ex.FlattenMessage());
                        return false;
                    }
                    using (dataReader)
                    {
                        try
                        {
                            // Get the Schema Table
                            DataTable schemaTable = dataReader.GetSchemaTable();


                            // Make sure that data came back
                            if (schemaTable.IsNullOrEmpty())
                            {
                                return false;
                            }

                            // Find the columns in the ProviderDataTypes that correspont to 
                            // DataType and ProviderDbType
                            int providerDbTypeColumn = dataTypes.Columns.IndexOf("PROVIDER_TYPE");
                            // PROVIDER_TYPE comes from the provider's data type schema.
                            // ProviderType comes from the reader's schema table. Matching the two
                            // as strings links each result column to its type row.
                            int providerTypeColumn = schemaTable.Columns.IndexOf("ProviderType");
                            if (providerDbTypeColumn != -1 && providerTypeColumn != -1)
                            {
                                // Select the Provider Db Type and the Provider Type from the Provider Data Types
                                // and set them in the appropriate QueryData Objects

                                // Walk through the schemaTable rows to determine what the provider db type and
                                // the provider type are.
                                int i = 0;
                                // This relies on schema rows coming back in the same order as the
                                // queries, so the i-th row belongs to the i-th QueryData. A column
                                // with no matching type keeps its previous ColumnInfo.
                                foreach (DataRow schemaRow in schemaTable.Rows)
                                {
                                    foreach (DataRow row in dataTypes.Rows)
                                    {
                                        if (schemaRow[providerTypeColumn].ToString() == row[providerDbTypeColumn].ToString())
                                        {
                                            sqlComponents.Queries[i].ColumnInfo = row;
                                            break;
                                        }
                                    }
                                    i++; // Increment column counter
                                }
                            }
                            else
                            {
                                // Only a message is logged, and the method still returns true with
                                // no ColumnInfo set.
                                _log.Assert("ProviderDbType and ProviderType not found.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Assert(ex.FlattenMessage());
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the SELECT list. With one table it uses bare column names, otherwise
        /// table-qualified names. A name is added only once even if several fields produce it.
        /// </summary>
        protected override List<string> GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
        {
            List<string> fields = new List<string>();
            bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);
            foreach (FieldName field in sqlComponents.Fields)
            {
                string value;
                if (isSingleTable)
                {
                    value = field.ColumnNameQuotedAndEscaped;
                }
                else
                {
                    value = field.TableAndColumnQualifiedWithQuotesEscaped;
                }
                if (!fields.Contains(value))
                {
                    fields.Add(value);
                }
            }

            return fields;
        } // GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
        #endregion Override Methods

        #region Ovderrides
        /// <summary>
        /// Should LIMIT n be used to limit the number of rows fetched from the database?
        /// Informix
        /// </summary>
        protected override bool UseLimitNToLimitRowsFetched
        {
            // Informix takes a trailing LIMIT n for row limiting.
            get { return true; }
        } // UseLimitNToLimitRowsFetched

        #endregion Ovderrides

        #region Public Properties

        /// <summary>
        /// Is Informix Installed?
        /// </summary>
        public static bool IsInformixInstalled
        {
            get { return IBMDatabaseInterface.IsIBMDataServerDriverInstalled; }
        }

        /// <summary>
        /// Is the IBM Data Server driver used for Informix installed?
        /// </summary>
        public override bool IsInstalled
        {
            // Informix needs no check of its own, since it uses the shared IBM driver probe.
            get { return IBMDatabaseInterface.IsIBMDataServerDriverInstalled; }
        }

        #endregion Properties

        #region Private members

        /// <summary>
        /// Log object
        /// </summary>
        static Log _log = new Log();
        #endregion Private members
    }
}
