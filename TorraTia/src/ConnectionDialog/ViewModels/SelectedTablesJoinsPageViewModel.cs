/*
 * Drives the wizard page where the user picks a record set's tables and sets up joins between
 * them. LoadPageValues rebuilds the InUseTables view models from RecordSet.SelectedTables and
 * feeds the record set's joins into a JoinsComponent that is created on first load, while
 * SavePageValues writes the component's configured joins back. CanLeavePage and CanClosePage check
 * aliases first and joins second. SelectTables replaces the selection from a dialog, sets
 * _needAutoJoinRefresh and reloads the page, and that reload regenerates joins without asking.
 * RecordSet, JoinsComponent and that flag are the state the methods share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using DevExpress.Data.Filtering;
using Ninject;
using TorraTia.Components.ViewModels;
using TorraTia.ConnectionDialog.Dialogs.ViewModels;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.Wizard.Interfaces;
using TorraTia.Utility;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;

namespace TorraTia.ConnectionDialog.ViewModels
{
    class SelectedTablesJoinsPageViewModel : RecordSetPageViewModelBase<SelectedTablesJoinsPageViewModel>
    {
        private static Log _logger = new Log();
        /// <summary>
        /// Set by SelectTables from RefreshNewSelections. While it is true, the next LoadPageValues
        /// with two or more tables regenerates joins without a prompt, and RegenerateJoins resets
        /// it on entry. With a single table the flag stays set until a later load that can join.
        /// </summary>
        private bool _needAutoJoinRefresh = false;
        private bool _canSelectTables = false;
        private bool _canJoinTables = false;

        public RangeObservableCollection<DatabaseTableViewModel> InUseTables { get; private set; }
        public JoinsComponentViewModel JoinsComponent { get; private set; }

        public bool CanSelectTables
        {
            get { return _canSelectTables; }
            set { SetProperty(ref _canSelectTables, value, () => CanSelectTables); }
        }

        public bool CanJoinTables
        {
            get { return _canJoinTables; }
            set { SetProperty(ref _canJoinTables, value, () => CanJoinTables); }
        }

        /// <summary>
        /// Filled in by Ninject property injection and passed on to the table selection dialog and
        /// to the data preview.
        /// </summary>
        [Inject]
        public DataViewerViewModel DataViewer { get; set; }       

        public SelectedTablesJoinsPageViewModel()
        {
            PageType = RecordSetPageType.Tables;
            InUseTables = new RangeObservableCollection<DatabaseTableViewModel>();
        }
        
        /// <summary>
        /// Runs only for view models wired while two or more tables were selected, and ignores
        /// every other property change. If RecordSet.IsTableAliasInUse reports the new alias as
        /// taken, the join conditions are left unchanged, so only a usable alias is pushed to
        /// JoinsComponent.
        /// </summary>
        private void OnInUseTablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var inUseTable = sender as DatabaseTableViewModel;
            if (inUseTable == null) { return; }
            if (e.PropertyName != inUseTable.AliasPropertyName) { return; }

            if (RecordSet.IsTableAliasInUse(inUseTable.Alias, inUseTable.Table)) { return; }

            // new alias, need to update any dependent conditions
            JoinsComponent.UpdateTableName(inUseTable.Table);
        }
        
        private void OnRegenerateJoins(object sender, EventArgs e)
        {
            RegenerateJoins();
        }
        
        /// <summary>
        /// Answers a DatabaseTableViewModel's OnTestIsTableAliasInUse event by asking Options
        /// rather than RecordSet. A null sender or null Options logs an assert and returns false.
        /// </summary>
        bool OnTestTableAliasInUse(object sender, EventArgs args)
        {
            var tableViewModel = sender as DatabaseTableViewModel;

            // assert if there are programming errors
            if (tableViewModel == null || Options == null)
            {
                _logger.Assert("null DatabaseTableViewModel or Options");
                return false;
            }

            return Options.IsTableAliasInUse(tableViewModel.Table);
        }

        // user wishes to close
        public override bool CanClosePage()
        {
            // A missing record set or custom SQL has no table joins to check, so closing is
            // allowed.
            if (RecordSet == null || RecordSet.UseCustomSql) { return true; }

            // Joins are written to RecordSet before validation, so they are kept even when closing
            // is then refused.
            SavePageValues();

            // aliases must not conflict with table names, SQL-Server qualifier names, etc.
            if (ValidateAliases() == ValidationActionType.Failed) { return false; }

            // In final mode every join error is an OK-only message that fails, with no choice to
            // continue anyway.
            const bool isFinalPageClose = true;
            return (!(ValidateJoinConditions(isFinalPageClose) == ValidationActionType.Failed));
        }
        
        public override void LoadPageValues()
        {
            // clean up existing
            var oldViewModels = InUseTables.ToList();
            if (oldViewModels != null)
            {
                oldViewModels.ForEach(viewModel => viewModel.PropertyChanged -= OnInUseTablePropertyChanged);
                oldViewModels.ForEach(viewModel => viewModel.OnTestIsTableAliasInUse -= OnTestTableAliasInUse);
            }
            InUseTables.Clear();

            // assert if there are programming errors
            if (RecordSet == null || RecordSet.SelectedTables == null)
            {
                _logger.Assert("null RecordSet or SelectedTables");
                return;
            }

            CanSelectTables = RecordSet.SupportsTableSelection;
            CanJoinTables = RecordSet.SelectedTables.Count > 1;

            // make a fresh copy of the in-use list
            var newViewModels = RecordSet.SelectedTables
                .Select(table => new DatabaseTableViewModel(table, RecordSet)).ToList();

            // this is for the case where we need to run validation tests on aliases individually
            // before we can save anything
            newViewModels.ForEach(table => table.OnTestIsTableAliasInUse += OnTestTableAliasInUse);
            
            InUseTables.AddRange(newViewModels);

            // make sure we have a join component
            if (JoinsComponent == null)
            {
                // JoinsComponent is created once and reused on later loads, so
                // RegenerateJoinsHandler is attached only one time.
                JoinsComponent = new JoinsComponentViewModel(SchemaEngine, EventPublisher)
                {
                    ShowViewData = false
                };
                JoinsComponent.RegenerateJoinsHandler += OnRegenerateJoins;
            }

            // Conditions are cleared on every load, so when fewer than two tables are selected the
            // page ends with no joins.
            if (JoinsComponent.JoinConditions != null)
            {
                JoinsComponent.JoinConditions.Clear();
            }

            if (!CanJoinTables) { return; }

            // Alias tracking is wired only here, so with a single table alias edits never reach
            // JoinsComponent.
            newViewModels.ForEach(viewModel => viewModel.PropertyChanged += OnInUseTablePropertyChanged);

            JoinsComponent.InitializeJoinConditions(RecordSet);

            // Because SelectTables sets this flag, a selection change reloads with freshly
            // generated joins instead of the old ones.
            if (_needAutoJoinRefresh) { RegenerateJoins(); }
        }

        /// <summary>
        /// Expects LoadPageValues to have created JoinsComponent. RecordSet.JoinConditions is
        /// replaced, not merged, and only conditions marked IsConfigured become descriptors. For
        /// example, three rows of which two are configured leave the record set with two joins.
        /// </summary>
        public override void SavePageValues()
        {
            if (RecordSet == null) { return; }

            if (RecordSet.SelectedTables == null || JoinsComponent.JoinConditions == null)
            {
                _logger.Assert("null RecordSet or SelectedTables");
                return;
            }

            if (RecordSet.JoinConditions == null)
            {
                RecordSet.JoinConditions = new List<JoinDescriptor>();
            }
            RecordSet.JoinConditions.Clear();

            if (JoinsComponent.JoinConditions.Any())
            {
                var confirmedJoins = JoinsComponent.JoinConditions.ToList();
                confirmedJoins.ForEach(condition =>
                {
                    if (condition.IsConfigured)
                    {
                        RecordSet.JoinConditions.Add(condition.GetJoinDescriptor());
                    }
                });
            }
        }

        /// <summary>
        /// Runs the same checks as CanClosePage in non-final mode, where a join error lets the user
        /// choose to leave anyway. A null record set or table list blocks leaving.
        /// </summary>
        public override ValidationActionType CanLeavePage()
        {
            if (RecordSet == null || RecordSet.SelectedTables == null)
            {
                _logger.Assert("null RecordSet or SelectedTables");
                return ValidationActionType.Failed;
            }
            
            // aliases must not conflict with table names, SQL-Server qualifier names, etc.
            var result = ValidateAliases();
            if (result == ValidationActionType.Failed) { return result; }

            const bool isFinalPageClose = false;
            return ValidateJoinConditions(isFinalPageClose);
        }

        public void SelectTables()
        {
            // assert if there are programming errors
            if (RecordSet == null)
            {
                _logger.Assert("null RecordSet");
                return;
            }

            // The dialog is seeded with the loaded tables and the current selection. A cancelled
            // dialog changes nothing.
            var selectionDialog = new TableSelectionDialogViewModel(
                RecordSet.Connection, SchemaEngine, DataViewer);
            selectionDialog.InitializeTables(RecordSet.LoadedTables, RecordSet.SelectedTables);

            if (!selectionDialog.ShowDialog(this)) { return; }

            // An empty selection is refused with an error, and the record set keeps its previous
            // tables.
            if (selectionDialog.SelectedTables.Count < 1)
            {
                NotificationService.Notify(Resources.TableSelectionErrorMessage,
                    Resources.TableSelectionErrorCaption,
                    NotificationResultOption.Ok, NotificationImage.Error);
                return;
            }

            // check what we have chosen against our existing collection
            var removedAny = RecordSet.SelectedTables.Any(table =>
                selectionDialog.SelectedTables.Find(search => search.Name == table.Name) == null);
            var countChanged = (RecordSet.SelectedTables.Count != selectionDialog.SelectedTables.Count);

            if (!removedAny && !countChanged) { return; }

            if (removedAny)
            {
                // The user is asked only when there is an order-by or filter to lose, and any
                // answer other than Yes leaves the selection as it was.
                if (RecordSet.OrderBy.Count > 0 || !string.IsNullOrWhiteSpace(RecordSet.Filter))
                {
                    // If the user has deselected tables, if there are filters or order-bys 
                    // that reference the lost tables, then we lose these filters or order bys
                    var result = NotificationService.Notify(Resources.TableSelectionWarningMessage, Resources.TableSelectionWarningCaption,
                        NotificationResultOption.YesNo, NotificationImage.Warning);
                    if (result != NotificationResult.Yes) { return; }
                }
            }

            // indicate we might need to automatically update our joins and filters
            var oldSelections = RecordSet.SelectedTables.Select(table => table.Name).ToList();

            // update our data
            RecordSet.SelectedTables.Clear();
            // Removing any table drops every order-by and the whole filter, not just the parts
            // that named the removed tables. The old names were captured before the clear so
            // RefreshNewSelections can compare old and new.
            if (removedAny)
            {
                RecordSet.OrderBy.Clear();
                RecordSet.Filter = null;
            }
            RecordSet.SelectedTables.AddRange(selectionDialog.SelectedTables);

            // The result decides whether the LoadPageValues call below regenerates joins
            // automatically.
            _needAutoJoinRefresh = SetupDialogParent.RefreshNewSelections(RecordSet, oldSelections);

            // With one table left, joins are emptied in both the record set and the component so
            // none refer to dropped tables.
            if (RecordSet.SelectedTables.Count == 1)
            {
                // make sure we have no dangling joins
                if (RecordSet.JoinConditions == null)
                {
                    RecordSet.JoinConditions = new List<JoinDescriptor>();
                }
                RecordSet.JoinConditions.Clear();
                JoinsComponent.JoinConditions.Clear();
            }

            // Removal has already set Filter to null, so RefreshFilter only rewrites a filter when
            // tables were added without any being removed.
            if (countChanged)
            {
                // changing the table count is scary. Let's check the filters and remove
                // tables that are being dropped - if we can.
                RefreshFilter();
            }

            // refresh
            LoadPageValues();
        }

        public void ViewData(DatabaseTableViewModel tableViewModel)
        {
            // A null table is ignored. Otherwise a preview of that table is opened over the record
            // set's connection.
            if (tableViewModel == null) { return; }

            var viewer = new DataViewerUtility(this, RecordSet.Connection, SchemaEngine, DataViewer);
            viewer.ShowTablePreview(tableViewModel.Table, 100);
        }

        private void RegenerateJoins()
        {
            // Auto clicked regenerate?
            var isAutoRegenerate = _needAutoJoinRefresh;
            // The flag is read and reset before any check, so even an early return uses up a
            // pending automatic refresh.
            _needAutoJoinRefresh = false;

            // assert if there are programming errors
            if (NotificationService == null  || SchemaEngine == null || RecordSet == null)
            {
                _logger.Assert("null NotificationService, SchemaEngine or RecordSet");
                return;
            }

            // Automatic runs after a selection change skip the prompt. A run started through
            // JoinsComponent's RegenerateJoinsHandler needs a Yes.
            if (!isAutoRegenerate)
            {
                var choice = NotificationService.Notify(Resources.RegenerateJoinWarningMessage,
                    Resources.RegenerateJoinWarningCaption, NotificationResultOption.YesNo, NotificationImage.Question);
                if (choice != NotificationResult.Yes) { return; }
            }

            List<JoinDescriptor> newJoinConditions;
            // Success and failure each show a message. Either way, the record set's joins are then
            // replaced with whatever was produced, or left empty when newJoinConditions is null.
            if (!SchemaEngine.AutoGenerateJoins(RecordSet.SelectedTables,
                RecordSet.SelectedTables, out newJoinConditions))
            {
                NotificationService.Notify(Resources.JoinsGenerateFailure,
                        Resources.RegenerateJoinErrorCaption,
                        NotificationResultOption.Ok, NotificationImage.Error);
            }
            else
            {
                NotificationService.Notify(Resources.RegenerateJoinSuccessMessage,
                    Resources.RegenerateJoinSuccessCaption,
                    NotificationResultOption.Ok, NotificationImage.Check);
            }

            if (RecordSet.JoinConditions == null)
            {
                RecordSet.JoinConditions = new List<JoinDescriptor>();
            }
            RecordSet.JoinConditions.Clear();
            if (newJoinConditions != null)
            {
                RecordSet.JoinConditions.AddRange(newJoinConditions);
            }

            // Reloads the component from the record set so the page shows the regenerated joins.
            JoinsComponent.InitializeJoinConditions(RecordSet);
        }

        // validate the joins and show error messages if failure; assumes no invalid aliases
        private ValidationActionType ValidateJoinConditions(bool isFinalPageClose)
        {
            // no tables to validate?
            if (RecordSet.SelectedTables.Count < 2) { return ValidationActionType.NoneRequired; }

            // Fewer than two tables has already returned NoneRequired. In final mode each error
            // below fails, while otherwise ShowValidationErrorMessage lets the user accept it.
            string errorMessage;

            // no joins to test?
            if (JoinsComponent.ConfiguredJoinConditionCount < 1)
            {
                // Two or more tables with no configured join is an error, and the final and
                // non-final cases use different message resources.
                errorMessage = (isFinalPageClose) ?
                    Resources.NoJoinsErrorMessage : Resources.NoJoinsErrorMessageOption;
                return ShowValidationErrorMessage(errorMessage,
                    Resources.NoJoinsErrorCaption, isFinalPageClose);
            }

            // anything left unconfigured?
            var unconfiguredTables = JoinsComponent.ListUnusedTables(",");
            // ListUnusedTables builds a comma-separated list, and a non-empty list is formatted
            // into the message.
            if (!string.IsNullOrWhiteSpace(unconfiguredTables))
            {
                if (isFinalPageClose)
                {
                    errorMessage = string.Format(Resources.InvalidJoinsErrorMessage, unconfiguredTables);
                }
                else
                {
                    errorMessage = string.Format(Resources.InvalidJoinsErrorMessageOption, unconfiguredTables);
                }
                return ShowValidationErrorMessage(errorMessage,
                    Resources.InvalidJoinsErrorCaption, isFinalPageClose);
            }

            return ValidationActionType.Passed;
        }

        private ValidationActionType ValidateAliases()
        {
            // With no aliases there is nothing to check. Otherwise tables are checked in selection
            // order, and only the first alias that RecordSet.IsTableAliasInUse reports as taken is
            // shown before failing.
            if (!RecordSet.HasAnyAliases) { return ValidationActionType.NoneRequired; }

            foreach (var table in RecordSet.SelectedTables)
            {
                if (!RecordSet.IsTableAliasInUse(table.Alias, table)) { continue; }
                var errorMessage = string.Format(Resources.AliasErrorMessage, table.Alias);
                NotificationService.Notify(errorMessage, Resources.TableAliasErrorCaption,
                    NotificationResultOption.Ok, NotificationImage.Error);
                return ValidationActionType.Failed;
            }

            return ValidationActionType.Passed;
        }

        private ValidationActionType ShowValidationErrorMessage(string errorMessage, string caption, bool isFinalPageClose)
        {
            // shared error message helper
            if (isFinalPageClose)
            {
                NotificationService.Notify(errorMessage, caption,
                    NotificationResultOption.Ok, NotificationImage.Error);
            }
            else if (NotificationService.Notify(errorMessage,
                caption, NotificationResultOption.YesNo, NotificationImage.Error) == NotificationResult.No)
            {
                return ValidationActionType.Passed;
            }

            return ValidationActionType.Failed;
        }

        private void RefreshFilter()
        {
            // Does nothing when there is no filter. The filter is turned into DevExpress
            // where-clause text, parsed with CriteriaOperator.Parse and checked by
            // PrepareForDevExpressParseOrValidate. Only when that check returns true is the filter
            // set again from the same text.
            if (string.IsNullOrWhiteSpace(RecordSet.Filter)) { return; }

            // get normalized DevExpress Filter
            var filterText = RecordSet.GetDevExpressWhereClause();
            if (string.IsNullOrWhiteSpace(filterText))
            {
                _logger.Assert("RefreshFilter: no Filter");
                return;
            }

            // Any exception here is caught and logged as an assert instead of reaching the caller.
            try
            {
                var parsedFilter = CriteriaOperator.Parse(filterText);
                if (ReferenceEquals(parsedFilter, null))
                {
                    _logger.Assert("Could not parse DevExpress Filter");
                    return;
                }

                var columnErrors = new List<FilterColumnError>();

                if (!RecordSet.PrepareForDevExpressParseOrValidate(parsedFilter, columnErrors))
                { return; }

                RecordSet.SetFilterFromDevExpressWhere(filterText);
            }
            catch (Exception ex)
            {
                _logger.Assert("Filter Refresh Error: {0}",ex.FlattenMessage());
            }
        }
    }
}
