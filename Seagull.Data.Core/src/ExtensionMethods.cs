/*
 * Adds helpers on ADO.NET types: a numeric test for DbType, an open-state test for connections,
 * and DataRow column reads that return null instead of throwing when a column is absent.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Counts the signed and unsigned 16-, 32- and 64-bit integers, Decimal, VarNumeric and
        /// Double as numeric. Every other DbType, including Single, Byte and Currency, yields
        /// false.
        /// </summary>
        public static bool IsNumeric(this DbType dataType)
        {
            switch (dataType)
            {
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                case DbType.Decimal:
                case DbType.VarNumeric:
                case DbType.Double:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsOpen(this DbConnection dbConnection)
        {
            // A null connection counts as not open. HasFlag keeps the result true when Open is
            // combined with other state bits.
            return (dbConnection != null && dbConnection.State.HasFlag(ConnectionState.Open));
        }

        public static object GetColumnValue(this DataRow row, string columnName)
        {
            // A null result means the row, table or column is absent or reading failed. A column
            // that holds a database null returns DBNull.Value instead.
            if (row == null || row.Table == null || string.IsNullOrWhiteSpace(columnName))
                return null;

            try
            {
                if (row.Table.Columns.Contains(columnName))
                    return row[columnName];
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Tries the names in list order and returns the value of the first column that exists, so
        /// earlier names win. An empty list gives null.
        /// </summary>
        public static object GetColumnValue(this DataRow row, List<string> possibleNames)
        {
            if (row == null || row.Table == null || possibleNames == null)
                return null;

            try
            {
                foreach (string possibleName in possibleNames)
                {
                    if (row.Table.Columns.Contains(possibleName))
                        return row[possibleName];
                }
            }
            catch
            { }

            return null;
        }
    }
}
