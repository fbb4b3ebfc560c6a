using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using TorraTia.Interfaces;
using Seagull.Data.Core;
using Seagull.Framework.Helpers;
using Seagull.Framework.Logging;
using Timer = System.Timers.Timer;

namespace TorraTia.Model
{
    /// <summary>
    /// Defines the RecordSetRefresher.
    /// </summary>
    /// <description>Refreshes the tables, columns and foreign keys of a record set 
    /// from its connection and fills the missing attributes.</description>
    internal class RecordSetRefresher
    {
        #region Fields

        /// <summary>
        /// One logger is shared by all refreshers.
        /// </summary>
        private static readonly Log _logger = new Log();

        public event EventHandler RefreshNotifier;

        private Task _refreshTask;
        private CancellationTokenSource _cancelTokenSource;
        private Exception _error;

        private readonly object _taskLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to get the SchemaEngine and RecordSetDescriptor.
        /// <param name="engine"></param>
        /// <param name="recordSet"></param>
        /// </summary>
        public RecordSetRefresher(ISchemaEngine engine, RecordSetDescriptor recordSet)
        {
            SchemaEngine = engine;
            RecordSet = recordSet;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the complex property IsRefreshing.
        /// </summary>
        public bool IsRefreshing { get; protected set; }

        /// <summary>
        /// Gets Or Sets the complex property SchemaEngine.
        /// </summary>
        public ISchemaEngine SchemaEngine { get; private set; }

        /// <summary>
        /// Gets Or Sets the complex property RecordSet.
        /// </summary>
        public RecordSetDescriptor RecordSet { get; set; }

        #endregion

        /// <summary>
        /// Returns true when a reload was started or the selection grew; false for a null list, an
        /// empty selection or no added tables. For example, old {A,B} and selected {A,B,C} loads
        /// columns for all three; old {A,B} and selected {A} returns false.
        /// </summary>
        public bool RefreshNewSelections(List<string> oldTableNames)
        {
            if (oldTableNames == null)
            {
                _logger.Error("RecordSetRefresher.RefreshNewSelections, null oldTables list");
                return false;
            }

            // SelectedTables is assumed non-null here; a null list throws instead of being logged.
            if (RecordSet.SelectedTables.Count == 0)
            {
                _logger.Error("RecordSetRefresher.RefreshNewSelections, empty SelectedTables list");
                return false;
            }

            var newTables = RecordSet.SelectedTables
                .Where(table => !oldTableNames.Contains(table.Name))
                .ToList();


            //No new tables in the list
            if (newTables == null || newTables.Count == 0)
                return oldTableNames.Count < RecordSet.SelectedTables.Count;
       
            //If there are already added SelectedColumns the just refresh the selected columns.
            //If there were no selected columns then we need to make sure we update that
            //field count so the KeyCellImage gets drawn.
            var updateColumnsFlag = true;

            LoadColumnsAndKeys(RecordSet.SelectedTables, updateColumnsFlag);

            return true;
        }


        public void RefreshAll()
        {
            if (RecordSet == null || SchemaEngine == null)
                return;
            
            // The check and the later marker set are in separate locks, so two callers can both
            // pass and start two tasks.
            lock (_taskLock)
            {
                if (IsRefreshing)
                    return;
            }
            
            var cancelTokenSource = new CancellationTokenSource();
            var token = cancelTokenSource.Token;

            //Otherwise we're good to go.
            var refreshTask = new Task(() => { RefreshAllTaskBody(token); }, token);

            //subscribe for faulted tasks
            refreshTask.ContinueWith(faultedTask =>
            {
                foreach (var ex in faultedTask.Exception.Flatten().InnerExceptions)
                {
                    _logger.Error("RecordSetRefresher tables task FAIL: {0}", ex.Message);
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
                | TaskContinuationOptions.ExecuteSynchronously);

            //Set the begin/end markers
            lock (_taskLock)
            {
                IsRefreshing = true;
                _cancelTokenSource = cancelTokenSource;
                _refreshTask = refreshTask;
            }

            // Start is called outside the lock so the lock is not held while the task is
            // scheduled.
            refreshTask.Start();
        }

        public void TryCancelRefresh()
        {
            lock (_taskLock)
            {
                if (_cancelTokenSource == null || _refreshTask == null) 
                    return;
                // Cancellation is cooperative: the body only checks the token between schema
                // steps, so a call already in progress runs to the end.
                if(!_refreshTask.IsCanceled && !_refreshTask.IsCompleted)
                    _cancelTokenSource.Cancel();

                // The markers are cleared at once, so RefreshAll can start a new task while the
                // cancelled one is still finishing.
                _cancelTokenSource = null;
                _refreshTask = null;
                IsRefreshing = false;
            }
        }
       
        /// <summary>
        /// Method refreshes all the tables and columns as per database connection.
        /// </summary>
        /// <param name="token"></param>
        /// <description>Retrieves tables from the connection and fills the missing attributes. 
        /// Loaded and selected tables are compared by name, as other attributes can be unassigned.</description>
        private void RefreshAllTaskBody(CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();

                if (RecordSet.SelectedTables != null)
                    RecordSet.SelectedTables.ForEach(table => table.ParentRecordSet = RecordSet);
              
                //Set the Connection Settings.
                var testResult = SchemaEngine.TestConnection(RecordSet.Connection, out _error);
                // On a failed connection test nothing is loaded, and the error is kept on the
                // record set for the UI; the finally still notifies.
                if (!testResult)
                {
                    RecordSet.CurrentError = RecordSetError.ConnectionError;
                    RecordSet.CurrentException = _error;
                    return;
                }

                RecordSet.CurrentError = RecordSetError.None;
                RecordSet.CurrentException = null;

                if (!RecordSet.ProviderDataTypesLoaded && RecordSet.Connection.SupportsTypesSchema)
                {
                    if (SchemaEngine.LoadDatabaseDataTypes(RecordSet.Connection, out _error) != null)
                        RecordSet.ProviderDataTypesLoaded = true;
                }

                List<TableDescriptor> loadedTables;

                // A listing failure is only in _error; it is not logged, and an empty or null
                // result ends the refresh without touching existing tables.
                SchemaEngine.ListTables(RecordSet.Connection, out loadedTables, out _error);
                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();

                if (loadedTables == null || loadedTables.Count == 0)
                {
                    return;
                }

                if (RecordSet.LoadedTables == null)
                    RecordSet.LoadedTables = new List<TableDescriptor>();

                //see what's missing and remove what's extra. They're displayed in that order
                //Apparently the order is quite important for the UI element in the TreeView.
                var ntables = loadedTables.Where(table => !RecordSet.LoadedTables.Any(item => item.Name == table.Name)).ToList();
                var excessTables = RecordSet.LoadedTables.Where(table => !loadedTables.Any(item => item.Name == table.Name)).ToList();

                //Let's first handle the excess tables. This occurs if there were tables removed from the database.
                if (excessTables != null && excessTables.Count > 0)
                {
                    // Dropped tables leave the selection as well as the loaded list, so no later
                    // step asks for columns of a missing table.
                    excessTables.ForEach(table => RecordSet.LoadedTables.Remove(table));
                    excessTables.ForEach(table => RecordSet.SelectedTables.Remove(table));
                }

                RecordSet.LoadedTables.AddRange(ntables);
                // Table selection is offered only when more than one table exists.
                RecordSet.SupportsTableSelection = RecordSet.LoadedTables.Count > 1;
                RecordSet.LoadedTables.ForEach(table => table.ParentRecordSet = RecordSet);

                //If recordset not use custom sql then copy missing table attributes.
                if (!RecordSet.UseCustomSql)
                    SchemaEngine.CopyMissingTableAttributes(RecordSet.LoadedTables, RecordSet.SelectedTables);

                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();

                var updateColumnsFlag = true;
                LoadColumnsAndKeys(RecordSet.SelectedTables, updateColumnsFlag);
            }
            catch (Exception ex)
            {
                _logger.Error("RecordSetRefresher FAIL: {0}", ex.Message);
            }
            finally
            {
                // Always runs, so IsRefreshing is cleared and listeners are told even after a
                // failure or cancellation; the event fires on the worker thread.
                IsRefreshing = false;
                if (RefreshNotifier != null)
                    RefreshNotifier(RecordSet, EventArgs.Empty);
            }
        }

        private void LoadColumnsAndKeys(List<TableDescriptor> selectedTables, bool updateColumnsFlag)
        {
            // Providers without dynamic refresh are read again only when some selected table has
            // no columns yet.
            if (!RecordSet.Connection.SupportsDynamicRefresh)
            {
                var forceRead = false;
                if (selectedTables != null && selectedTables.Count > 0)
                {
                    foreach (var table in selectedTables)
                    {
                        if (table.Columns == null || table.Columns.Count == 0)
                        {
                            forceRead = true;
                            break;
                        }
                    }
                }

                if (!forceRead)
                    return;
            }

            // _error is overwritten by each schema call, so each is logged right after the call
            // that set it.
            var gotColumns = SchemaEngine.UpdateColumns(RecordSet.Connection, selectedTables, out _error);
            if(updateColumnsFlag)
                RecordSet.SelectedColumnsLoaded = gotColumns;

            if (gotColumns)
            {
                // Join conditions are repaired only after new columns arrive, as they refer to
                // those columns.
                if (!RecordSet.RepairJoinConditions())
                    _logger.Error("RecordSetRefresher RepairJoinConditions FAIL");
            }

            if (_error != null)
                _logger.Error("RecordSetRefresher ListColumns FAIL: {0}", _error.Message);

            SchemaEngine.ListForeignKeys(RecordSet.Connection, selectedTables, out _error);
            if (_error != null)
                _logger.Error("RecordSetRefresher ListForeignKeys FAIL: {0}", _error.Message);
        }
    }
}
