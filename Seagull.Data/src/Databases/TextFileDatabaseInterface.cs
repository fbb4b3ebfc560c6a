/*
 * Adapts text files to the DatabaseInterface contract. Connections and adapters are text-file
 * client objects built from the connection string, the provider parameter string and a field list
 * from CreateFieldData. Column names and types come from the schema that a text connection reads
 * from the file header. Joins, command builders, the DISTINCT keyword, forward read-only record
 * sets and last-field use are all reported as unsupported. CreateWhereClause records query column
 * info before deferring to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
  public class TextFileDatabaseInterface : DatabaseInterface
  {
    public string ProviderParametersString { get; set; }
    public override bool SupportsForwardReadOnlyRecordSet { get { return false; } }
    public override bool SupportsUseLastField { get { return false; } }
    public override bool SupportsDistinctKeyword { get { return false; } }
    public TextFileDatabaseInterface(string connectionString, string credentials, string providerParameters) : base(connectionString, credentials)
    {
      DatabaseType = ConnectionType.Text;
      _fieldStartQuote = "[";
      _fieldEndQuote = "]";
      // Unlike the SQL Server interface, credentials are not merged in; the connection string is
      // stored as given.
      ConnectionString = connectionString;
      ProviderParametersString = providerParameters;
    }

    #region Overridden Methods

    public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
    {
      _log.Assert("Text provider does not support CommandBuilder.");
      // Callers must handle a null builder, because this provider never creates one.
      return null;
    }

    public override DbDataAdapter CreateDbDataAdapter(String command)
    {
      var fieldDataList = CreateFieldData();
      var dataAdapter = new TextFileDbDataAdapter(ConnectionString, command, ProviderParametersString, fieldDataList);
      // A non-empty adapter error means construction failed, so the message is copied to
      // ErrorMessage and null is returned instead of the adapter.
      if (!String.IsNullOrEmpty(dataAdapter.ErrorMessage))
      {
        ErrorMessage = dataAdapter.ErrorMessage;
        return null;
      }
      return dataAdapter;
    }

    public override DbConnection CreateDbConnection()
    {
      var fieldDataList = CreateFieldData();
      return new TextFileDbConnection(ConnectionString, ProviderParametersString, fieldDataList);
    }

    public override void GetColumnNames(string tableName, out List<string> columns, out List<string> dataTypes, out string adoDotNetErrorMessage)
    {
      columns = new List<string>();
      dataTypes = new List<string>();
      adoDotNetErrorMessage = String.Empty;
      // The as-cast relies on CreateDbConnection returning a TextFileDbConnection, and the using
      // block disposes it on both branches.
      using (var textfileDbconnection = CreateDbConnection() as TextFileDbConnection)
      {
        // Create schema out of text file header information.
        textfileDbconnection.Open();
        // Success is tested with IsOpen rather than by catching an exception; on failure both
        // lists stay empty and the file-open message is passed back.
        if (textfileDbconnection.IsOpen())
        {
          var schemaTable = textfileDbconnection.GetSchema();
          foreach (System.Data.DataRow schemaRow in schemaTable.Rows)
          {
            columns.Add(schemaRow["ColumnName"].ToString());
            // The two lists stay parallel, so index i of each describes the same schema row.
            dataTypes.Add(schemaRow["DataType"].ToString());
          }
          textfileDbconnection.Close();
        }
        else
        {
          adoDotNetErrorMessage = textfileDbconnection.FileOpenErrorMessage;
        }
      }
    }

    public override JoinMethod GetJoinSupport(out Exception exception)
    {
      // Initialize.
      exception = null;
      return JoinMethod.None;
    }

    public override string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
    {
      // Initialize.
      exception = null;

      // Save query data column info for later use with creating commands.
      var sqlParserComponents = sqlComponents as SqlParserComponents;
      // If the column info cannot be set, an empty string is returned and exception holds whatever
      // SetQueryDataColumnInfo reported.
      if (SetQueryDataColumnInfo(sqlParserComponents, out exception))
      {
        return base.CreateWhereClause(sqlComponents, out exception);
      }
      return String.Empty;
    }
    #endregion Overridden Methods
    #region Instance Variables

    static Log _log = new Log();
    #endregion Instance Variables
  }
}
