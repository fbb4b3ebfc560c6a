/*
 * Static helpers for configured database record sets. They run a setup's non-query commands, with
 * optional cancellation, and list a connection's field names and first-row values as variables.
 * They also inspect table schemas. Field names carry a table prefix only when the fields come from
 * more than one table, as IsSingleTable decides. Messages go through an optional WriteMessage
 * callback, and both list helpers swallow every exception, returning whatever they had built
 * before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Seagull.Data;

namespace Seagull.Integrations.Integrations
{
    public class SeagullDataHelper
    {
        /// <summary>
        /// Callback for trace, info and error messages; callers may pass null to run without
        /// output.
        /// </summary>
        public delegate void WriteMessage(ActionMessageLevel messageLevel, string message, params object[] args);

        /// <summary>
        /// ExecuteCommandNoQuery
        /// 
        /// Executes the SQL command, respecting the cancellation token
        /// </summary>
        /// <param name="databaseSetupData"></param>
        /// <param name="cancelToken"></param>
        public static void ExecuteCommandNoQuery(Seagull.Data.XmlSerialization.DatabaseSetupData databaseSetupData, CancellationToken? cancelToken = null, WriteMessage WriteMessage = null)
        {
            // Each record set is handled on its own: one with no matching connection, or with an
            // unknown connection type, is reported and skipped, and the loop moves on to the next.
            foreach (var recordSet in databaseSetupData.RecordSets)
            {
                Data.Core.DatabaseErrorCode errorCode;
                string errorMsg;
                // Finds the record set's named connection among the setup's connections; only a
                // null result is acted on, and the error code and message outputs are not read.
                var databaseConnectionData = Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSet.Connection,
                                                                                                            databaseSetupData.DatabaseConnections, "",
                                                                                                            out errorCode, out errorMsg);
                if (databaseConnectionData == null)
                {
                    if (WriteMessage != null)
                        WriteMessage(ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_Database_NoAssociatedConnection, recordSet.Name);
                    continue;
                }

                var databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSet.SelectCommand);
                if (databaseInterface == null)
                {
                    if (WriteMessage != null)
                        WriteMessage(ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_Database_UnknownDBConnectionType, recordSet.Name, databaseConnectionData.Type);
                    continue;
                }

                using (var conn = databaseInterface.CreateDbConnection())
                {
                    Func<object> AsyncFunction = null;

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = recordSet.SelectCommand.Command;
                        if (WriteMessage != null)
                            WriteMessage(ActionMessageLevel.Trace, "Executing SQL command:'{0}'", cmd.CommandText);

                        int recordsAffected = -1;
                        // With a token, the open and the execute run together on a thread-pool
                        // thread through the delegate's BeginInvoke, and the caller waits for
                        // whichever finishes first, the command or cancellation.
                        if (cancelToken != null)
                        {
                            if (AsyncFunction == null)
                            {
                                AsyncFunction = new Func<object>(() =>
                                                                    {
                                                                        conn.Open();
                                                                        return cmd.ExecuteNonQuery();
                                                                    });
                            }

                            var AsyncTask = AsyncFunction.BeginInvoke(null, null);
                            WaitHandle.WaitAny(new WaitHandle[] {AsyncTask.AsyncWaitHandle, 
                                                                                              cancelToken.Value.WaitHandle});

                            // If cancellation came first, this throws OperationCanceledException
                            // before EndInvoke; otherwise EndInvoke returns the row count or
                            // rethrows the command's own exception.
                            cancelToken.Value.ThrowIfCancellationRequested();
                            recordsAffected = (int) AsyncFunction.EndInvoke(AsyncTask);
                        }
                        else
                        {
                            conn.Open();
                            recordsAffected = cmd.ExecuteNonQuery();
                        }
                        // ExecuteNonQuery returns -1 for statements other than UPDATE, INSERT and
                        // DELETE, so the result message is written only when there is a real row
                        // count.
                        if (WriteMessage != null && recordsAffected >= 0)
                            WriteMessage(
                                ActionMessageLevel.Info,
                                Seagull.Integrations.Properties.Resources.Msg_Database_ExecutedSQLResult,
                                recordsAffected);
                    }
                }
            }
        }

        /// <summary>
        /// GetTableFieldList
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <returns></returns>
        public static List<string> GetTableFieldList(string connectionInfo)
        {
            // Null or empty connection info gives an empty list; a failure partway through returns
            // the names added so far.
            var tableFieldList = new List<string>();

            try
            {
                if (!string.IsNullOrEmpty(connectionInfo))
                {
                    using (var dataRecordSet = new SeagullDataRecordSet(connectionInfo))
                    {
                        // name only by default
                        var fieldNames = dataRecordSet.PrimaryRecordSet.GetFieldNames();
                        bool isSingleTable = IsSingleTable(fieldNames);
                        // For a single table only the field name is shown; for several tables the
                        // table name is shown too, so that same-named columns can be told apart.
                        Data.Core.RelevantFieldNamePart relevantPart = isSingleTable
                            ? Seagull.Data.Core.RelevantFieldNamePart.FieldNameOnly
                            : Seagull.Data.Core.RelevantFieldNamePart.BothTableNameAndFieldName;

                        foreach (var fieldName in fieldNames)
                        {
                            fieldName.RelevantPart = relevantPart;
                            tableFieldList.Add(fieldName.DisplayNameWithoutBrackets);
                        }
                    }
                }
            }
            catch
            {
            }

            return tableFieldList;
        }

        /// <summary>
        /// GetTableFieldVariableList
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <returns></returns>
        public static List<VariableInfo> GetTableFieldVariableList(string connectionInfo)
        {
            var tableFieldVariableList = new List<VariableInfo>();

            try
            {
                if (!string.IsNullOrEmpty(connectionInfo))
                {
                    using (var dataRecordSet = new SeagullDataRecordSet(connectionInfo))
                    {
                        // A missing or erroring primary record set is checked up front here and
                        // gives an empty list.
                        if (dataRecordSet.PrimaryRecordSet != null &&
                            !dataRecordSet.PrimaryRecordSet.HasError)
                        {
                            // name only by default
                            List<Data.Core.FieldName> fieldNames;
                            var schemaTable = dataRecordSet.PrimaryRecordSet.GetSchema(out fieldNames);
                            bool isSingleTable = IsSingleTable(fieldNames);
                            Data.Core.RelevantFieldNamePart relevantPart = isSingleTable
                                ? Seagull.Data.Core.RelevantFieldNamePart.FieldNameOnly
                                : Data.Core.RelevantFieldNamePart.BothTableNameAndFieldName;

                            // Reads one row to serve as sample values; when there is no row, every
                            // variable gets an empty string.
                            DataRow dataRow = dataRecordSet.PrimaryRecordSet.ReadNextRow(schemaTable, fieldNames);
                            int i = 0;
                            foreach (var fieldName in fieldNames)
                            {
                                fieldName.RelevantPart = relevantPart;
                                // The index i walks the row's columns in the same order as
                                // fieldNames; a DBNull value becomes an empty string through
                                // ToString.
                                var value = dataRow != null ? dataRow[i++].ToString() : "";
                                // Every variable is typed as string, whatever the column type.
                                tableFieldVariableList.Add(new VariableInfo(
                                                               fieldName.DisplayNameWithoutBrackets, typeof (string), value));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return tableFieldVariableList;
        }

        /// <summary>
        /// IsSingleTable
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public static bool IsSingleTable(List<Data.Core.FieldName> fields)
        {
            if (fields == null)
                return false;

            // Counts changes of table name and returns false as soon as a second table appears.
            // For example, tables A, A give 1 and true; A, B give false; an empty list gives 0 and
            // false.
            int tables = 0;
            string tableName = string.Empty;
            foreach (var field in fields)
            {
                if (field.TableName != tableName)
                {
                    if (++tables > 1)
                        return false;
                    tableName = field.TableName;
                }
            }

            return (tables == 1);
        }
        /// <summary>
        /// Fills only the source schema, with no rows, into a throwaway DataSet. It returns the
        /// first table's primary key through the out parameter and reports whether any of that
        /// table's columns is auto-increment. A null adapter, or a schema with no tables, gives
        /// false and an empty key array.
        /// </summary>
        public static bool HasIdentityColumn(System.Data.Common.DbDataAdapter dbDataAdapter, out DataColumn[] primaryKey)
        {
            primaryKey = new DataColumn[] { };
            if (dbDataAdapter != null)
            {
                var dataSet = new DataSet();
                var dataTables = dbDataAdapter.FillSchema(dataSet, SchemaType.Source);
                if (dataTables != null && dataTables.Length > 0)
                {
                    primaryKey = dataTables[0].PrimaryKey;
                    foreach (DataColumn dataColumn in dataTables[0].Columns)
                    {
                        if (dataColumn.AutoIncrement)
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
