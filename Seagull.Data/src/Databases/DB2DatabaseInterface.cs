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
    /// A DB2 connection through the IBM Data Server driver. It limits rows with FETCH FIRST n ROWS
    /// ONLY and does not quote identifiers.
    /// </summary>
    public class DB2DatabaseInterface : IBMDatabaseInterface
    {
        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="connectionString">see ConnectionString property</param>
        /// <param name="credentials">see Credentials property</param>
        public DB2DatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            // The type is set before the connection string is built, because the helper formats
            // credentials per type.
            DatabaseType = ConnectionType.DB2;

            // No Quotes in DB2
            this.ConnectionString = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);

            // The quote fields hold a NUL character. DB2Helper in the factory uses empty strings
            // instead.
            _fieldStartQuote = "\0";
            _fieldEndQuote = "\0";
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// This follows the Informix version. It differs in how the table name is built for joins,
        /// in using the fully qualified column name, and in ending with FETCH FIRST 1 ROWS ONLY.
        /// </summary>
        protected override bool SetQueryDataColumnInfo(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            if (sqlComponents == null)
            {
                _log.Assert("invalid argument");
                return false;
            }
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
                        stringBuilder.Append("TOP 1 ");
                    }

                    // Computed queries do not have a table - need to remember distinct tables for the from clause
                    List<string> tables = new List<string>();
                    // Add the Fields
                    bool addComma = false;

                    bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);
                    foreach (QueryData queryData in sqlComponents.Queries)
                    {
                        string tableName = queryData.FieldName.TableQuotedAndEscaped;
                        if (isSingleTable)
                        {
                            tableName = sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped;
                        }
                        else
                        {
                            // Use the schema and table of the matching field.
                            List<FieldName> bf = sqlComponents.Fields;
                            // FirstOrDefault returns null if no field has this name, and the
                            // table name of the query field is then kept.
                            FieldName field = bf.FirstOrDefault(_ => _.Name == queryData.FieldName.Name);
                            if (field != null)
                            {
                                // For joins the FROM entry is an unquoted "schema.table" built
                                // from the matching field. For example, schema S and table T give
                                // S.T.
                                tableName = field.SchemaName + "." + field.TableName;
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
                        // For a single table use the column name only, otherwise the fully qualified name
                        if (isSingleTable)
                        {
                            validString = queryData.FieldName.ColumnNameQuotedAndEscaped;
                        }
                        else
                        {
                            // With several tables each column carries its full path so that names
                            // stay distinct across tables.
                            validString = queryData.FieldName.FullyQualifiedWithQuotesEscaped;
                        }
                        stringBuilder.Append(validString);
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
                    stringBuilder.Append(" FETCH FIRST 1 ROWS ONLY");


                    // The finished command has the form: SELECT c1,c2 FROM S.T1,S.T2 FETCH FIRST 1
                    // ROWS ONLY.
                    dbCommand.CommandText = stringBuilder.ToString();
                    dbCommand.Connection = connection;

                    //Open connection to the database
                    try
                    {
                        connection.Open();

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
                        // Disposing the reader closes the connection, because CloseConnection is
                        // passed here.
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
                            int providerTypeColumn = schemaTable.Columns.IndexOf("ProviderType");
                            if (providerDbTypeColumn != -1 && providerTypeColumn != -1)
                            {
                                // Select the Provider Db Type and the Provider Type from the Provider Data Types
                                // and set them in the appropriate QueryData Objects

                                // Walk through the schemaTable rows to determine what the provider db type and
                                // the provider type are.
                                int i = 0;
                                // The i-th schema row is assumed to belong to the i-th query. A
                                // column with no matching type leaves its ColumnInfo unchanged.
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
                                // The method still returns true even though no ColumnInfo was set.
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
        #endregion Override Methods

        #region overrides
        /// <summary>
        /// Should FETCH FIRST n ROWS ONLY be used to limit the number of rows fetched from the database?
        /// DB2
        /// </summary>
        protected override bool UseFetchFirstToLimitRowsFetched
        {
            // DB2 limits rows with FETCH FIRST n ROWS ONLY.
            get { return true; }
        } // UseFetchFirstToLimitRowsFetched

        #endregion

        #region Public Properties

        /// <summary>
        /// Is DB2 Installed?
        /// </summary>
        public static bool IsDB2Installed
        {
            get { return IBMDatabaseInterface.IsIBMDataServerDriverInstalled; }
        }

        /// <summary>
        /// Is the IBM Data Server driver used for DB2 installed?
        /// </summary>
        public override bool IsInstalled
        {
            get { return IBMDatabaseInterface.IsIBMDataServerDriverInstalled; }
        }

        #endregion Properties

        #region Private members

        /// <summary>
        /// Log Object
        /// </summary>
        static Log _log = new Log();
        #endregion Private members
    }
}
