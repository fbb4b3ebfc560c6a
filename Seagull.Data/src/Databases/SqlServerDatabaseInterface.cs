/*
 * Supplies the SQL Server pieces for the shared SQL database base class. The constructor sets
 * bracket quoting and merges the credentials into the connection string. The factory overrides
 * then build SqlClient adapters and connections from that stored string, and wrap an adapter in a
 * command builder. GetViewMap reads the ViewColumns schema through a connection the caller
 * supplies and maps each view name to a table name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Databases
{
  public class SqlServerDatabaseInterface : SqlDatabaseInterface
  {
    public SqlServerDatabaseInterface(string connectionString, string credentials) : base(connectionString, credentials)
    {
      DatabaseType = ConnectionType.SqlServer;
      _fieldStartQuote = "[";
      _fieldEndQuote = "]";
      // Every factory method below reads ConnectionString, so they all use this credential-merged
      // form.
      ConnectionString = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(DatabaseType, connectionString, credentials);
    }

    #region Overridden Methods

    public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
    {
      // The as-cast yields null when the adapter is of any other type.
      return new SqlCommandBuilder(dbDataAdapter as SqlDataAdapter);
    }

    public override DbDataAdapter CreateDbDataAdapter(string command)
    {
      return new SqlDataAdapter(command, ConnectionString);
    }

    public override DbConnection CreateDbConnection()
    {
      return new SqlConnection(ConnectionString);
    }

    public override JoinMethod GetJoinSupport(out Exception exception)
    {
      // Initialize.
      exception = null;
      // Only these three flags are reported for SQL Server.
      return JoinMethod.CrossInner | JoinMethod.Left | JoinMethod.Right;
    }

    public override Dictionary<string, string> GetViewMap(DbConnection dbConnection)
    {
      var viewMap = new Dictionary<string, string>();

      try
      {
        var viewColumnsTable = dbConnection.GetSchema("ViewColumns", new[] { dbConnection.Database });
        for (var rowNumber = 0; rowNumber < viewColumnsTable.Rows.Count; rowNumber++)
        {
          var viewColumnsRow = viewColumnsTable.Rows[rowNumber];
          var viewName = (string)viewColumnsRow["view_name"];
          // Only the first row seen for each view is kept, so a view over several tables maps to
          // whichever table comes first in the schema rows.
          if (!viewMap.ContainsKey(viewName))
          {
            viewMap.Add(viewName, (string)viewColumnsRow["table_name"]);
          }
        }
      }
      catch (Exception exception)
      {
        _log.Assert(exception.FlattenMessage());
        ErrorMessage = exception.Message;
      }

      // Returns null rather than an empty map, both when there are no views and when the schema
      // read failed; a failure also leaves ErrorMessage set.
      return viewMap.Count > 0 ? viewMap : null;
    }
    #endregion Overridden Methods
    #region Instance Variables

    private static Log _log = new Log();
    #endregion Instance Variables
  }
}
