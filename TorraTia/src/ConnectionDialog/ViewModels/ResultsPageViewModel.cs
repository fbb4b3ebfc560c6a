/*
 * Fills the results page's data viewer with a preview of query output. This is a single record set
 * normally, or the joined data of the multi-record-set containers when IsForMultipleRecordSets is
 * set. Each load path sets IsDataAvailable, then either an ErrorMessage or TableData plus column
 * aliases on the panel. SavePageValues disposes and clears the loaded view, so leaving the page
 * drops the preview until the next load queries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TorraTia.Model;
using TorraTia.Interfaces;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Utility;
using TorraTia.Components.ViewModels;
using TorraTia.Properties;
using TorraTia.ConnectionDialog.Utility;
namespace TorraTia.ConnectionDialog.ViewModels
{
    internal class ResultsPageViewModel : RecordSetPageViewModelBase<ResultsPageViewModel>
    {
        public DataViewerViewModel DataViewerPanel { get; private set; }

        public bool IsForMultipleRecordSets { get; set; }

        public ResultsPageViewModel()
        {
            PageType = RecordSetPageType.Results;
            DataViewerPanel = new DataViewerViewModel();
            DataViewerPanel.IsDisconnectable = false;  // We're trying to connect!
        }

        public override void LoadPageValues()
        {
            if (IsForMultipleRecordSets)
            {
                LoadMultipleRecordSetData();
                return;
            }

            LoadRecordSetData();
        }

        public override void SavePageValues()
        {
            // The view is disposed and then nulled so the panel does not keep hold of a disposed
            // view.
            if (DataViewerPanel.TableData != null)
                DataViewerPanel.TableData.Dispose();

            DataViewerPanel.TableData = null;
        }

        private void LoadRecordSetData()
        {
            // A record set already in error is not queried. The message comes from the dialog
            // parent when one is set; otherwise the previous message is left as is.
            if (RecordSet.CurrentError != RecordSetError.NoError)
            {
                DataViewerPanel.IsDataAvailable = false;
                if(SetupDialogParent != null)
                    DataViewerPanel.ErrorMessage = SetupDialogParent.FormatRecordSetError(RecordSet);
                return;
            }

            string restoreOnlyIf = null;
            // Prompts are looked for in whichever text is actually run: the custom SQL when
            // enabled, otherwise the filter.
            var sql = RecordSet.UseCustomSql ? RecordSet.CustomSql : RecordSet.Filter;
            if (QueryPromptUtility.MightHavePrompt(sql))
            {
                // The original text is kept so that whatever the prompter changes can be undone
                // after the query, leaving the record set with the text it had.
                restoreOnlyIf = sql;
                var prompter = new QueryPrompter(this, Options.QueryPrompts, RecordSet);
                prompter.UpdateFilterVariables();
            }

            Exception e;
            // The row count is capped at Options.RecordCountLimit, and e receives any exception
            // reported by the engine.
            DataTable dataTable = SchemaEngine.GetDataExtended(RecordSet, true, false, Options.RecordCountLimit, out e);
            // Cleared right after the query, whatever its outcome.
            RecordSet.ReplaceFilterVariables = false;
            if(restoreOnlyIf != null)
            {
                if(RecordSet.UseCustomSql)
                    RecordSet.CustomSql = restoreOnlyIf;
                else
                    RecordSet.Filter = restoreOnlyIf;
            }
            // A null or empty table shows the exception message if there was one, otherwise the
            // generic no-data text.
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                DataViewerPanel.IsDataAvailable = false;
                DataViewerPanel.ErrorMessage = e == null ? Resources.NoDataMessage : e.Message;
                return;
            }

            DataViewerPanel.IsDataAvailable = true;

            var columnAliasMap = new Dictionary<string, string>();
            RecordSet.GetColumnAliasMap(columnAliasMap, false, false);
            // An empty map is passed as null rather than as an empty dictionary.
            DataViewerPanel.ColumnAliases = columnAliasMap.Count > 0 ? columnAliasMap : null;

            // Runs on the DataTable before AsDataView, so the view exposes the adjusted rows.
            DataViewerViewModel.MakeBinaryDataViewable(dataTable, Resources.BinaryDataString);

            DataViewerPanel.TableData = dataTable.AsDataView();
        }

        private void LoadMultipleRecordSetData()
        {
            // Cleared first so every early return below leaves the panel showing no data.
            DataViewerPanel.IsDataAvailable = false;
            if (Options == null || SchemaEngine == null)
            {
                return;
            }

            // Query for columns useful to select in this table join.
            RecordSetContainer rootContainer = Options.GetFirstMultiRecordSetContainer();
            if(rootContainer == null)
                return;

            // A container with no joins has nothing to combine, so an error message is shown
            // instead of querying.
            if(rootContainer.Joins == null || rootContainer.Joins.Count < 1)
            {
                DataViewerPanel.ErrorMessage = Resources.NoJoinsErrorMessage;
                return;
            }
            Exception e;
            // The query runs from Options.RecordSetContainerRoot, while the alias map below comes
            // from the first multi container found.
            System.Data.DataTable dataTable = SchemaEngine.GetMultiDatabaseData(Options.RecordSetContainerRoot, true, out e);

            // An empty result with no exception leaves ErrorMessage unchanged.
            if (e != null || dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                DataViewerPanel.IsDataAvailable = false;
                if (e != null)
                {
                    DataViewerPanel.ErrorMessage = e.Message;
                }
            }
            else
            {
                DataViewerPanel.IsDataAvailable = true;

                var columnAliasMap = new Dictionary<string, string>();
                rootContainer.GetColumnAliasMap(columnAliasMap, false);
                DataViewerPanel.ColumnAliases = columnAliasMap.Count > 0 ? columnAliasMap : null;

                DataViewerPanel.TableData = dataTable.AsDataView();
            }
        }
    }
}
