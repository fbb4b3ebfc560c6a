/*
 * A view model for the filter page of a record-set setup dialog. It loads an unfiltered sample of
 * the record set's rows into a DataView, lets the user build a DevExpress criteria over that
 * sample, and writes the result back to the record set as its filter. LoadPageValues runs the main
 * flow: clear the view's filter, reload the data, parse the stored where clause into Criteria,
 * validate it, then push it to the grid. Criteria is the state shared by the view,
 * UpdateFilterClause and ValidateFilter. Query prompts in a filter are resolved by a QueryPrompter
 * before the filter reaches the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using TorraTia.DataAccess;
using TorraTia.ConnectionDialog.Views;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Filtering;
using Seagull.Data.Enumerators;
using Seagull.Framework.Extensions;
using TorraTia.Utility;
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Framework.Utility;
using TorraTia.ConnectionDialog.Utility;

namespace TorraTia.ConnectionDialog.ViewModels
{
    internal class FilterPageViewModel : RecordSetPageViewModelBase<FilterPageViewModel>,
        IDxFilterControlPromptProvider
    {
        #region Classwide Definitions
        private FilterPageView _filterView;

        /// <summary>
        /// Unfiltered table fetched by LoadData. It is disposed here before each reload and in
        /// SavePageValues.
        /// </summary>
        private DataTable _sourceData;

        private DataView _theData;
        private string _errorMessage;
        private bool _isDataAvailable;
        private bool _canFilterData;
        private CriteriaOperator _operator;
        private bool _ignoreCaseInFilter;
        /// <summary>
        /// Filled by RecordSet.ValidateDevExpressWhere and read by ValidateFilter to build its
        /// error text.
        /// </summary>
        private List<FilterColumnError> _filterErrors = new List<FilterColumnError>();
        #endregion

        #region Public Properties

        public string KeyField { get; set; }

        public Dictionary<string, string> ColumnAliases { get; set; }

        public DataView TableData
        {
            get { return _theData; }
            set { SetProperty(ref _theData, value, () => TableData); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            // Blank values are stored as given so the message clears. Any other text is wrapped in
            // the resource format string.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _errorMessage, value, () => ErrorMessage);
                    return;
                }
                var errorMessage = string.Format(Resources.ErrorMessageFormat, value);
                SetProperty(ref _errorMessage, errorMessage, () => ErrorMessage);
            }
        }

        public bool IsDataAvailable
        {
            get { return _isDataAvailable; }
            set { SetProperty(ref _isDataAvailable, value, () => IsDataAvailable); }
        }

        public bool CanFilterData
        {
            get { return _canFilterData; }
            set { SetProperty(ref _canFilterData, value, () => CanFilterData); }
        }

        public CriteriaOperator Criteria
        {
            get { return _operator; }
            // Two non-null criteria with the same text count as equal, so no notifications fire.
            // Setting null always notifies. CanClearFilter is re-raised because it is derived from
            // Criteria.
            set
            {
                if (!ReferenceEquals(_operator, null) && !ReferenceEquals(value, null))
                {
                    if (_operator.ToString() == value.ToString())
                        return;
                }
                _operator = value;
                NotifyOfPropertyChange(() => Criteria);
                NotifyOfPropertyChange(() => CanClearFilter);
            }
        }

        public bool CanClearFilter
        {
            get { return !ReferenceEquals(Criteria, null); }
        }

        public bool CanShowQueryPrompts { get; private set; }

        public bool IgnoreCaseInFilter
        {
            get { return _ignoreCaseInFilter; }
            // A real change sets RecordSet.CaseSensitiveQuery to the opposite value and reloads
            // the whole page, so data and filter follow the new case mode. An unchanged value or a
            // missing record set stops early.
            set
            {
                if (!SetProperty(ref _ignoreCaseInFilter, value, () => IgnoreCaseInFilter))
                    return;
                if (RecordSet == null)
                    return;
                RecordSet.CaseSensitiveQuery = !value;
                LoadPageValues();
            }
        }

        public bool CanConfigureIgnoreCaseInFilter
        {
            get
            {
                if (RecordSet == null)
                    return false;
                return RecordSet.SupportsConfigureIgnoreCaseInFilter;
            }
        }

        /// <summary>
        /// One helper per filter clause node. The list is cleared whenever a view attaches, and
        /// ShowPromptEditor pushes prompt additions and renames into each helper.
        /// </summary>
        public Dictionary<ClauseNode, DxFilterColumnHelper> ColumnValueHelpers { get; private set; }

        public IDxFilterControlPromptProvider ColumnValueProvider { get { return this; } }
        #endregion

        #region Constructor

        public FilterPageViewModel()
        {
            PageType = RecordSetPageType.Filter;
            IsDataAvailable = true;
            CanFilterData = true;
            ColumnValueHelpers = new Dictionary<ClauseNode, DxFilterColumnHelper>();
        }
        #endregion

        public string PromptText
        {
            get { return Resources.QueryPromptPrompt; }
        }

        public ClauseNode CurrentClause { get; set; }

        public bool SupportsPrompts
        {
            get { return CanShowQueryPrompts; }
        }

        /// <summary>
        /// Returns null when there is no view, the column name is blank, or the column has no
        /// distinct values. Otherwise the list starts with every query prompt name, followed by the
        /// column's distinct values. For example, prompts A and B with values 1 and 2 give [A, B,
        /// 1, 2]. For a DateTime column, the loop stops after the first value.
        /// </summary>
        public List<object> GetColumnValues(string columnName)
        {
            if (_theData == null)
                return null;
            if (string.IsNullOrWhiteSpace(columnName))
                return null;
            // ToTable(true, ...) keeps only distinct values of the one column.
            var uniqueValues = _theData.ToTable(true, new[] { columnName });
            if (uniqueValues == null || uniqueValues.Rows.Count == 0)
                return null;
            var returnValue = new List<object>();

            if (Options != null && Options.QueryPrompts != null)
                returnValue.AddRange(Options.QueryPrompts.Select(prompt => prompt.Name).ToList());
            foreach (DataRow row in uniqueValues.Rows)
            {
                returnValue.Add(row[0]);
                if (row[0] is DateTime)
                    break;
            }
            return returnValue;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            _filterView = view as FilterPageView;
            // Prompt support is read from Options each time a view attaches. With no Options,
            // prompts are off.
            CanShowQueryPrompts = Options != null ? Options.QueryPromptMode : false;
            ColumnValueHelpers.Clear();
        }

        /// <summary>
        /// Saves the filter, then always allows the page to close.
        /// </summary>
        public override bool CanClosePage()
        {
            SavePageValues();
            return true;
        }

        public override void LoadPageValues()
        {
            if (RecordSet == null)
                return;
            // The update warning is shown once, then the flag is reset.
            if (RecordSet.NeedsFilterUpdate)
            {
                NotificationService.Notify(Resources.UpdateFilterMessage, Resources.UpdateFilterCaption,
    NotificationResultOption.OK, NotificationImage.Warning);
                RecordSet.NeedsFilterUpdate = false;
            }
                

            // The backing field is set directly, because the setter would call LoadPageValues
            // again.
            _ignoreCaseInFilter = !RecordSet.CaseSensitiveQuery;

            if(_filterView != null)
                _filterView.ClearFilter();
            bool forceReload = true;
            LoadData(forceReload);
            // Criteria is parsed from the record set's stored where clause whether or not data
            // loaded.
            var filter = RecordSet.GetDevExpressWhereClause(null);
            Criteria = CriteriaOperator.Parse(filter);
            if (IsDataAvailable)
            {
                var theFilter = filter;
                // The stored filter is passed in so UpdateFilterClause uses it instead of reading
                // the view.
                if (UpdateFilterClause(theFilter))
                    FilterData();
            }
        }

        public override void SavePageValues()
        {
            if (RecordSet == null)
                return;
            // Writes the current criteria to the record set if it validates, then frees the source
            // table. The next LoadData fetches again.
            UpdateFilterClause();
            if (_sourceData != null)
                _sourceData.Dispose();
            _sourceData = null;
        }

        public override ValidationActionType CanLeavePage()
        {
            // GetCurrentFilter is called to end editing in the view, so pending edits reach
            // Criteria before validation.
            GetCurrentFilter();
            if (ValidateFilter())
                return ValidationActionType.Passed;
            var result = NotificationService.Notify(Resources.InvalidFilterWarningMessage, Resources.InvalidFilterWarningCaption,
                        NotificationResultOption.YesNo, NotificationImage.Warning);
            // Answering yes discards the filter on both the page and the record set, then leaves.
            // Answering no keeps the user on the page.
            if (result == NotificationResult.Yes)
            {
                Criteria = null;
                RecordSet.SetFilterFromDevExpressWhere(null);
                return ValidationActionType.Passed;
            }
            return ValidationActionType.Failed;
        }

        public void ClearFilter()
        {
            // Nothing to clear, so no prompt is shown.
            if (ReferenceEquals(Criteria, null))
                return;
            var result = NotificationService.Notify(Resources.ClearFilterWarningMessage, Resources.ClearFilterWarningCaption,
                        NotificationResultOption.YesNo, NotificationImage.Warning);
            if (result != NotificationResult.Yes)
                return;
            if(_filterView != null)
                _filterView.ClearFilter();
            Criteria = null;
            // With Criteria null, UpdateFilterClause writes a null filter to the record set.
            ApplyFilter();
        }

        public void ApplyFilter()
        {
            if (UpdateFilterClause())
                FilterData();
        }

        public void ShowPromptEditor(string makeNewPrompt)
        {
            if (SetupDialogParent == null)
                return;
            // The argument must equal bool.TrueString exactly (ordinal, case-sensitive) to start a
            // new prompt.
            bool newPrompt = bool.TrueString.Equals(makeNewPrompt);
            string selectedPrompt = null;
            if (!newPrompt)
            {
                if (CurrentClause != null)
                    selectedPrompt = DxFilterColumnHelper.GetSelectedValue(CurrentClause);
                // The selected clause value is used only if it may hold a prompt. Otherwise the
                // first defined prompt's BtName is used.
                if (string.IsNullOrWhiteSpace(selectedPrompt) || !QueryPromptUtility.MightHavePrompt(selectedPrompt))
                {
                    if (Options.QueryPrompts != null && Options.QueryPrompts.Count > 0)
                        selectedPrompt = Options.QueryPrompts[0].BtName;
                }
            }
            QueryPromptEventArgs args;
            if (SetupDialogParent.OnEditQueryPrompts(selectedPrompt, newPrompt, out args))
            {
                if (_filterView != null)
                {
                    // Every clause helper receives each update: renamed prompts are renamed,
                    // others are added. Only the current clause selects a newly created prompt.
                    foreach (var clause in ColumnValueHelpers)
                    {
                        foreach (var prompt in args.PromptUpdates)
                        {
                            if (prompt.IsRenamed)
                                clause.Value.RenameQueryPrompt(prompt.OldName, prompt.Name);
                            else
                                clause.Value.AddQueryPrompt(prompt.Name);
                        }
                        if (newPrompt && clause.Key == CurrentClause)
                            clause.Value.SelectQueryPrompt(QueryPromptUtility.MakePrompt(args.SelectedPromptName));
                    }
                }
            }
        }

        #region Private Functions
        private void LoadData(bool forceReload = false)
        {
            // A record set error disables filtering and shows the parent's formatted error text
            // instead of loading.
            if (RecordSet.CurrentError != RecordSetError.None)
            {
                IsDataAvailable = false;
                CanFilterData = false;
                if (SetupDialogParent != null)
                    ErrorMessage = SetupDialogParent.FormatRecordSetError(RecordSet);
                return;
            }
            CanFilterData = true;
            // Without forceReload, a view that already has rows is kept as is.
            if (!forceReload && TableData != null && TableData.Table != null && TableData.Table.Rows != null &&
                TableData.Table.Rows.Count > 0)
                return;
            if (_sourceData != null)
                _sourceData.Dispose();
            _sourceData = null;
            
            // The filter is removed around the fetch so the grid gets all rows up to
            // RecordCountLimit and filters them itself. The filter is restored afterwards.
            var currentFilter = RecordSet.Filter;
            RecordSet.Filter = null; // temporarily get data without a filter

            _sourceData = SchemaEngine.GetDataExtended(RecordSet, true, true, Options.RecordCountLimit, out var exception);
            RecordSet.ReplaceFilterVariables = false;
            RecordSet.Filter = currentFilter;

            // The alias map is refilled in place when it exists, so anything holding the same
            // dictionary sees the new contents.
            if (ColumnAliases == null)
                ColumnAliases = new Dictionary<string, string>();
            else
                ColumnAliases.Clear();
            RecordSet.GetColumnAliasMap(ColumnAliases, false, false);

            // Data counts as available only with a table, rows, and no exception.
            IsDataAvailable = _sourceData != null && _sourceData.Rows != null && exception == null;
            if (IsDataAvailable)
            {
                // Binary columns are made displayable before the table is bound.
                DataViewerViewModel.MakeBinaryDataViewable(_sourceData, Resources.BinaryDataString);
                TableData = _sourceData.DefaultView;
            }
            else
            {
                TableData = null;
                // With no exception, the generic no-data message is shown. Otherwise the flattened
                // exception text is shown.
                ErrorMessage = exception == null ? Resources.NoDataMessage : exception.FlattenMessage();
            }
        }

        private void FilterData()
        {
            if (!IsDataAvailable)
                return;
            // Works from the record set's filter, not Criteria, so it shows what
            // UpdateFilterClause last stored.
            var filter = RecordSet.Filter;
            if (QueryPromptUtility.MightHavePrompt(filter))
            {
                // The prompter is owned by this screen's parent screen when there is one.
                var parent = this as Screen;
                if (parent.Parent is Screen)
                    parent = parent.Parent as Screen;
                var prompter = new QueryPrompter(parent, Options.QueryPrompts, RecordSet);
                if (prompter.UpdateFilterVariables())
                {
                    // On success, prompt values are substituted into the filter and the
                    // replacements are cleared. Cancelling sets the filter to null, which leaves
                    // the grid unfiltered.
                    RecordSet.FilterReplacements.DoReplacements(ref filter);
                    RecordSet.FilterReplacements.Clear();
                }
                else
                    filter = null;
            }
            if (_filterView != null)
            {
                // The filter is converted back to DevExpress where syntax for the grid. A blank
                // filter becomes null.
                filter = string.IsNullOrWhiteSpace(filter) ? null : RecordSet.GetDevExpressWhereClause(filter);
                _filterView.SetGridFilterString(filter);
            }
        }

        private bool UpdateFilterClause(String initialFilter = null)
        {
            // A blank initial filter falls back to the view's Criteria text. Validation always
            // checks Criteria, not the string chosen here.
            var filter = string.IsNullOrWhiteSpace(initialFilter) ? GetCurrentFilter() : initialFilter;
            // On failure the record set filter is left unchanged and the caller skips FilterData.
            if (!ValidateFilter())
                return false;
            RecordSet.SetFilterFromDevExpressWhere(filter);
            return true;
        }

        private string GetCurrentFilter()
        {
            // Returns null when no view is attached, even if Criteria is set.
            if (_filterView == null)
                return null;
            _filterView.EndFilterEditMode();
            return ReferenceEquals(Criteria, null) ? null : Criteria.ToString();
        }

        private bool ValidateFilter()
        {
            var filteringResult = RecordSet.ValidateDevExpressWhere(Criteria, _filterErrors);
            // A null validation result counts as valid.
            if (!filteringResult.HasValue || filteringResult.Value)
                return true;
            var errorString = new StringBuilder();
            // Each error message goes on its own line inside the error dialog text.
            foreach (var item in _filterErrors)
                errorString.AppendLine(item.GetMessage());
            NotificationService.Notify(string.Format(Resources.InvalidFilterErrorMessage, errorString.ToString()),
                Resources.InvalidFilterErrorCaption, NotificationResultOption.OK, NotificationImage.Error);
            return false;
        }
        #endregion
    }
}
