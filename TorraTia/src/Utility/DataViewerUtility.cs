/*
 * Loads rows from one of three sources through the schema engine and shows them in a resizable
 * dialog built around the given viewer model. The sources are a custom select statement, a table
 * preview, or a record set. Each public Show method resets the source fields, stores its source,
 * then calls LoadAndViewData. That method loads a DataTable, configures the view model and the
 * dialog, and shows it. Load errors land in _error and become the viewer's message when no rows
 * come back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using Seagull.Data.Core;
using Seagull.WizardFramework;

namespace TorraTia.Utility
{
    internal class DataViewerUtility
    {

        private DataViewerViewModel _viewer;
        private Screen _parentScreen;
        /// <summary>
        /// Null when the second constructor is used; passed as-is to the engine for select and
        /// table loads.
        /// </summary>
        private IDatabaseConnectionDescriptor _connection;
        private ISchemaEngine _schemaEngine;

        /// <summary>
        /// _selectStatement, _table and _recordSet hold the current source. LoadData takes the
        /// first one set, in that order.
        /// </summary>
        private string _selectStatement;
        private string _keyField;

        private RecordSetDescriptor _recordSet;
        private TableDescriptor _table;
        /// <summary>
        /// Row limit for the table and record set paths; the select path does not use it.
        /// </summary>
        private int _maxRows;

       /// <summary>
       /// Receives the out error of whichever engine call ran, and is cleared by Reset.
       /// </summary>
       private Exception _error;

        public DataViewerUtility(Screen parent, IDatabaseConnectionDescriptor connection, ISchemaEngine engine, DataViewerViewModel viewer)
        {            
            _viewer = viewer;
            _parentScreen = parent;
            _connection = connection;
            _schemaEngine = engine;
        }

        /// <summary>
        /// Leaves _connection null; only the record set path of LoadData passes no connection to
        /// the engine.
        /// </summary>
        public DataViewerUtility(Screen parent, ISchemaEngine engine, DataViewerViewModel viewer)
        {
            _viewer = viewer;
            _parentScreen = parent;
            _schemaEngine = engine;
        }

        public void ShowTablePreview(TableDescriptor table, int maxRows = 100)
        {
            // A null table does nothing, and the default limit is 100 rows.
            if (table == null)
                return;

            Reset();

            _table = table;
            _maxRows = maxRows;

            LoadAndViewData();
        }
        public void ShowData(string selectStatement)
        {
            // A blank statement is ignored, and no row limit applies to this path.
            if (string.IsNullOrWhiteSpace(selectStatement))
                return;

            Reset();

            _selectStatement = selectStatement;

            LoadAndViewData();
        }
        public void ShowData(RecordSetDescriptor recordSet, int recordCountLimit)
        {
            // Ignored when the record set or its connection is null.
            if (recordSet == null || recordSet.Connection == null)
                return;

            Reset();

            _recordSet = recordSet;
            _maxRows = recordCountLimit;

            LoadAndViewData();
        }

        private void LoadAndViewData()
        {
            var theData = LoadData();

            // A null DataTable ends here without showing a dialog, and _error is not shown either.
            if (theData == null)
                return;
            
            ConfigureViewerViewModel(theData);
            
            ShowDialog viewer = new ShowDialog(_viewer);
            ConfigureViewerDialog(viewer);
            
            viewer.Show();
        }

        private DataTable LoadData()
        {
            DataTable theData = null;

            if (!string.IsNullOrWhiteSpace(_selectStatement))
            {
                theData = _schemaEngine.GetData(_connection, _selectStatement, out _error);
            }
            else if (_table != null)
            {
                // A table with no columns or no key column gets its schema refreshed through a
                // one-item list before the key lookup below.
                if (_table.Columns == null || _table.Columns.Count == 0 || _table.KeyColumn == null)
                {
                    List<TableDescriptor> tables = new List<TableDescriptor>() { _table };

                    _schemaEngine.UpdateColumns(_connection, tables, out _error);                               
                }
                                
                // The first column marked IsKey supplies the key field passed to the viewer.
                var column = _table.Columns.FirstOrDefault(column1 => column1.IsKey);

                if (column != null)
                    _keyField = column.Name;
                
                theData = _schemaEngine.GetPreviewData(_connection, _table, _maxRows, out _error);
            }
            else if (_recordSet != null)
            {
                theData = _schemaEngine.GetDataExtended(_recordSet, true, false, _maxRows, out _error);
            }
            return theData;
        }

        private void ConfigureViewerDialog(ShowDialog dialog)
        {
            if (_table != null)
            {
                // Table and User types get the table title format, and every other type gets the
                // view format.
                if (_table.TableType == TableTypes.Table ||
                    _table.TableType == TableTypes.User)
                {
                    dialog.Settings.Title = string.Format(Resources.ViewTableDataTitleFormat, _table.Name);
                }
                else
                {
                    dialog.Settings.Title = string.Format(Resources.ViewViewDataTitleFormat, _table.Name);
                }
                
            }
            else if (_recordSet != null)
            {
                dialog.Settings.Title = Resources.RecordSetDataTitle;
            }
            else
            {
                dialog.Settings.Title = Resources.CustomSelectTitle;
            }

            // Opens at 450 by 300 and can shrink to no less than 320 by 220.
            dialog.Settings.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            dialog.Settings.SizeToContent = System.Windows.SizeToContent.Manual;
            dialog.Settings.Width = 450;
            dialog.Settings.Height = 300;
            dialog.Settings.MinHeight = 220;
            dialog.Settings.MinWidth = 320;
        }        

        private void ConfigureViewerViewModel(DataTable theData)
        {
            _viewer.Parent = _parentScreen;

            // Binary values are converted before the data view is taken, so the grid shows the
            // replacement text.
            DataViewerViewModel.MakeBinaryDataViewable(theData, Resources.BinaryDataString);

            _viewer.TableData = theData.AsDataView();

            if (!string.IsNullOrWhiteSpace(_keyField))
                _viewer.KeyField = _keyField;

            // Zero rows with no error shows NoDataMessage, and zero rows after a failed load shows
            // that error's message instead.
            if ((theData == null) || (theData.Rows == null) || (theData.Rows.Count == 0))
            {
                _viewer.ErrorMessage = (_error == null) ? Resources.NoDataMessage : _error.Message;
                _viewer.IsDataAvailable = false;
                return;
            }
    
            if (_recordSet != null)
            {
                var map = new Dictionary<string, string>();
                _recordSet.GetColumnAliasMap(map, false, false);
                // Aliases apply only to record sets, and an empty map is stored as null.
                _viewer.ColumnAliases = (map.Count > 0) ? map : null;
            }
            
            _viewer.IsDataAvailable = true;
        }

        private void Reset()
        {
            // Clearing every source field makes LoadData see only the source the caller sets next.
            _error = null;
            _recordSet = null;
            _selectStatement = null;
            _table = null;
        }
    }
}
