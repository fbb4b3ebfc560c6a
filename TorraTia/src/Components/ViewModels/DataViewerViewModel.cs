using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caliburn.Micro;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// A grid of rows read from a data source, or the message saying why there are none; column headers show the
    /// fields' aliases where ColumnAliases names them.
    /// </summary>
    public class DataViewerViewModel : Screen
    {
        private DataView _tableData;
        private string _errorMessage;
        private bool _isDataAvailable;

        public DataViewerViewModel()
        {
            IsDisconnectable = true;
        }

        public DataView TableData
        {
            get { return _tableData; }
            set { _tableData = value; NotifyOfPropertyChange("TableData"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; NotifyOfPropertyChange("ErrorMessage"); }
        }

        public bool IsDataAvailable
        {
            get { return _isDataAvailable; }
            set { _isDataAvailable = value; NotifyOfPropertyChange("IsDataAvailable"); }
        }

        public string KeyField { get; set; }

        public Dictionary<string, string> ColumnAliases { get; set; }

        /// <summary>
        /// Whether the viewer may drop its data when it is closed.
        /// </summary>
        public bool IsDisconnectable { get; set; }

        /// <summary>
        /// Replaces each binary column by a text column showing placeholder for every value that is not null.
        /// </summary>
        public static void MakeBinaryDataViewable(DataTable table, string placeholder)
        {
            if (table == null)
            {
                return;
            }
            foreach (DataColumn binary in table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(byte[])).ToList())
            {
                var text = table.Columns.Add(binary.ColumnName + Guid.NewGuid().ToString("N"), typeof(string));
                foreach (DataRow row in table.Rows)
                {
                    row[text] = row.IsNull(binary) ? (object)DBNull.Value : placeholder;
                }
                int ordinal = binary.Ordinal;
                string name = binary.ColumnName;
                table.Columns.Remove(binary);
                text.ColumnName = name;
                text.SetOrdinal(ordinal);
            }
        }
    }
}
