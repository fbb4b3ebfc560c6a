/*
 * Keeps the editable list of join conditions for either a single record set or a container of
 * record sets, and keeps the add, remove, move and view-results enable flags in step with that
 * list. One of the two InitializeJoinConditions overloads loads the tables and any stored joins,
 * creating one condition per join, or one blank condition when there are none. Every change to the
 * list ends in UpdateEnables, which recomputes the flags and raises EnablesUpdated. Operand edits
 * are forwarded as OperandsUpdated, and viewing results or regenerating joins is only relayed as
 * an event.
 */
using Caliburn.Micro;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Framework.FileIO;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace TorraTia.Components.ViewModels
{
    internal class JoinsComponentViewModel : ParentedNotifierScreenBase
    {
        #region Interface

        /// <summary>
        /// Raised when a condition's left or right operand name changes; the check only matches
        /// once CapturePropertyNames has filled in the names.
        /// </summary>
        public event EventHandler OperandsUpdated;
        public event EventHandler ViewDataHandler;
        public event EventHandler RegenerateJoinsHandler;
        /// <summary>
        /// Raised at the end of UpdateEnables, but not when the list is empty.
        /// </summary>
        public event EventHandler EnablesUpdated;

        public ObservableCollection<JoinConditionViewModel> JoinConditions { get; private set; }

        public JoinConditionViewModel SelectedCondition
        {
            get { return _selectedCondition; }
            set
            {
                // Only a real change of selection recomputes the enables, and so the move flags.
                if (SetProperty(ref _selectedCondition, value, () => SelectedCondition))
                    UpdateEnables();
            }
        }

        public ISchemaEngine SchemaEngine { get; private set; }

        public IEventAggregator EventPublisher { get; private set; }

        public bool CanMoveConditionUp
        {
            get { return _canMoveConditionUp; }
            set { SetProperty(ref _canMoveConditionUp, value, () => CanMoveConditionUp); }
        }

        public bool CanMoveConditionDown
        {
            get { return _canMoveConditionDown; }
            set { SetProperty(ref _canMoveConditionDown, value, () => CanMoveConditionDown); }
        }

        public bool CanViewJoinedResults
        {
            get { return _canViewJoinedResults; }
            set { SetProperty(ref _canViewJoinedResults, value, () => CanViewJoinedResults); }
        }

        public bool ShowViewData
        {
            get { return _showViewData; }
            set { SetProperty(ref _showViewData, value, () => ShowViewData); }
        }

        public bool ShowAutoJoin
        {
            get { return _showAutoJoin; }
            set { SetProperty(ref _showAutoJoin, value, () => ShowAutoJoin); }
        }

        /// <summary>
        /// Counts conditions that report IsConfigured, and gives 0 for a null or empty list;
        /// CanViewJoinedResults is true only when this is above zero.
        /// </summary>
        public int ConfiguredJoinConditionCount
        {
            get
            {
                if (JoinConditions == null || JoinConditions.Count == 0)
                    return 0;

                return JoinConditions.Count(condition => condition.IsConfigured);
            }
        }

        public JoinsComponentViewModel(ISchemaEngine engine, IEventAggregator eventPublisher)
        {
            SchemaEngine = engine;
            EventPublisher = eventPublisher;
            ShowAutoJoin = ShowViewData = true;

            JoinConditions = new ObservableCollection<JoinConditionViewModel>();
        }

        /// <summary>
        /// Handles PropertyChanged for every condition built by CreateJoinViewModel.
        /// </summary>
        void OnJoinConditionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised while this handler's own UpdateEnables call runs are dropped, so
            // setting flags on the conditions cannot re-enter this handler.
            if (_isModifyingConditions)
                return;

            if (JoinConditions == null || JoinConditions.Count() < 1)
                return;

            var condition = sender as JoinConditionViewModel;
            if (condition == null)
                return;

            // Operand changes are forwarded and stop here; with no subscriber they fall through
            // and are ignored below, because they don't carry the IsConfigured name.
            if (OperandsUpdated != null && (e.PropertyName == _leftOperandPropertyName || e.PropertyName == _rightOperandPropertyName))
            {
                OperandsUpdated(this, EventArgs.Empty);
                return;
            }

            // Only an IsConfigured change matters here, since it decides CanViewJoinedResults and
            // whether the last condition may add another.
            if (e.PropertyName != _isConfiguredPropertyName)
                return;

            _isModifyingConditions = true;
            UpdateEnables();
            _isModifyingConditions = false;
        }

        /// <summary>
        /// Valid only on an empty list; it adds the first, blank condition through AddJoin.
        /// </summary>
        public void AddInitialJoin()
        {
            if (JoinConditions.Count > 0)
            {
                _logger.Assert("no Join Conditions");
                return;
            }

            AddJoin(null);
        }

        /// <summary>
        /// Adds a blank condition with no stored JoinDescriptor right after sender, or at the end
        /// when sender is null or the list is empty. Example: with conditions at 0..2, sender at 1
        /// inserts at index 2, and sender at 2 appends. A sender not in the list gives IndexOf -1,
        /// so the new condition goes to position 0.
        /// </summary>
        public void AddJoin(JoinConditionViewModel sender)
        {
            // One InitializeJoinConditions call must have loaded a record set or a container
            // first.
            if (JoinConditions == null || (_recordSet == null && _recordSetContainer == null))
            {
                _logger.Assert("missing Join Conditions or RecordSet");
                return;
            }

            // Parent record set names are shown only in container mode.
            var showParentRecordSet = _recordSetContainer != null;
            var viewModel = CreateJoinViewModel(_selectedTables, null, showParentRecordSet);
            if (viewModel == null)
            {
                _logger.Assert("CreateJoinViewModel failed");
                return;
            }

            // Add view model to view model list
            if (JoinConditions.Count == 0 || sender == null)
                JoinConditions.Add(viewModel); // THIS IS THE FIRST CONDITION
            else
            {
                // Determine the index of the sender view model
                var index = JoinConditions.IndexOf(sender);
                if (index == JoinConditions.Count - 1)
                    JoinConditions.Add(viewModel); // ADD ON THE END
                else
                    JoinConditions.Insert(index + 1, viewModel); // INSERT IN THE MIDDLE
            }

           // Capture the property names used by this component
            CapturePropertyNames();

            // Recomputes the flags for the new count, which makes the earlier conditions removable
            // once there are two or more.
            UpdateEnables();
        }

        /// <summary>
        /// Null and empty cases are ignored; a condition that isn't in the list changes nothing,
        /// but the flags are still recomputed.
        /// </summary>
        public void RemoveJoin(JoinConditionViewModel condition)
        {
            if (JoinConditions == null || JoinConditions.Count() < 1 || condition == null)
                return;

            JoinConditions.Remove(condition);

            UpdateEnables();
        }

        public void MoveConditionUp()
        {
            MoveCondition(false);
        }

        public void MoveConditionDown()
        {
            MoveCondition(true);
        }

        /// <summary>
        /// Only raises ViewDataHandler; nothing is computed here.
        /// </summary>
        public void ViewJoinedResults()
        {
            if (ViewDataHandler != null)
                ViewDataHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises RegenerateJoinsHandler; the conditions are not touched here.
        /// </summary>
        public void RegenerateJoins()
        {
            if (RegenerateJoinsHandler != null)
                RegenerateJoinsHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Switches to single-record-set mode: the container is cleared even when recordSet is
        /// invalid, and in that case the list keeps its old conditions. Stored joins become
        /// conditions without parent record set names, and a record set with no joins starts with
        /// one blank condition.
        /// </summary>
        public void InitializeJoinConditions(RecordSetDescriptor recordSet)
        {
            _recordSetContainer = null;

            if (recordSet == null || recordSet.LoadedTables == null)
            {
                _logger.Assert("missing/unconfigured RecordSet");
                return;
            }

            _recordSet = recordSet;

            // New conditions and the unused-table checks all draw on this table list.
            _selectedTables = _recordSet.SelectedTables;

            JoinConditions.Clear();

            if (_recordSet.JoinConditions == null || _recordSet.JoinConditions.Count == 0)
            {
                AddInitialJoin();
                return;
            }

            foreach (var joinCondition in _recordSet.JoinConditions)
                JoinConditions.Add(CreateJoinViewModel(_selectedTables, joinCondition, showParentRecordSet:false));

            // Capture the property names used by this component
            CapturePropertyNames();

            UpdateEnables();
        }

        /// <summary>
        /// Switches to container mode: _recordSet is cleared and the container is stored before it
        /// is validated.
        /// </summary>
        public void InitializeJoinConditions(RecordSetContainer recordSetContainer)
        {
            _recordSet = null;
            _recordSetContainer = recordSetContainer;

            if (recordSetContainer == null || recordSetContainer.Joins == null)
            {
                _logger.Assert("missing Join Conditions or RecordSetContainer");
                return;
            }

            JoinConditions.Clear();

            // Tables come from the container's own descriptor when it has one; otherwise they come
            // from each child's descriptor in order, and children without a descriptor add
            // nothing.
            _selectedTables = new List<TableDescriptor>();
            if (recordSetContainer.Descriptor != null)
                _selectedTables = recordSetContainer.Descriptor.SelectedTables;
            else
            {
                foreach (var child in recordSetContainer.Children)
                {
                    if (child.Descriptor != null)
                        _selectedTables.AddRange(child.Descriptor.SelectedTables);
                }
            }

            if (_recordSetContainer.Joins == null || _recordSetContainer.Joins.Count == 0)
            {
                AddInitialJoin();
                return;
            }

            foreach (var joinCondition in _recordSetContainer.Joins)
                JoinConditions.Add(CreateJoinViewModel(_selectedTables, joinCondition, showParentRecordSet:true));

            // Capture the property names used by this component
            CapturePropertyNames();

            UpdateEnables();
        }

        /// <summary>
        /// Joins the unused table names with separator, using RecordSetParentedAlias in container
        /// mode and AliasOrName otherwise, and returns null when nothing is loaded or nothing is
        /// unused. Example: selected A, B and C with only B used gives "A,C".
        /// </summary>
        public string ListUnusedTables(string separator = ",")
        {
            if (_recordSet == null && _recordSetContainer == null)
            {
                _logger.Assert("missing RecordSet or RecordSetContainer");
                return null;
            }

            var unusedTables = new List<TableDescriptor>();
            if (!ListUnusedTables(unusedTables))
                return null;

            var showParentRecordSet = _recordSetContainer != null;
            
            var names = new StringBuilder();

            Boolean first = true;
            foreach (var table in unusedTables)
            {
                if (first)
                    first = false;
                else
                    names.Append(separator);

                names.Append(showParentRecordSet ? table.RecordSetParentedAlias : table.AliasOrName);
            }

            return names.ToString();
        }

        /// <summary>
        /// Clears unusedTables, then fills it with the selected tables that no condition reports
        /// through IsTableUsed, in _selectedTables order, and returns whether any were found.
        /// </summary>
        public bool ListUnusedTables(List<TableDescriptor> unusedTables)
        {
            unusedTables.Clear();

            if (_recordSet == null && _recordSetContainer == null)
            {
                _logger.Assert("missing RecordSet or RecordSetContainer");
                return false;
            }

            foreach (var table in _selectedTables)
            {
                // A table whose check throws is skipped, so it is never listed as unused.
                try
                {
                    if (!JoinConditions.Any(condition => condition.IsTableUsed(table)))
                        unusedTables.Add(table);
                }
                catch
                {
                }
            }

            return unusedTables.Count > 0;
        }

        /// <summary>
        /// Writes one name per unused record set, and an empty string for a table with no parent
        /// record set; in single-record-set mode it returns null.
        /// </summary>
        public string ListUnusedRecordSets(string separator = ",")
        {
            if (_recordSetContainer == null)
            {
                _logger.Assert("missing RecordSetContainer");
                return null;
            }

            var unusedTables = new List<TableDescriptor>();
            if (!ListUnusedRecordSets(unusedTables))
                return null;

            var names = new StringBuilder();

            Boolean first = true;
            foreach (var table in unusedTables)
            {
                if (first)
                    first = false;
                else
                    names.Append(separator);

                names.Append(table.ParentRecordSet == null ? string.Empty : table.ParentRecordSet.Name);
            }

            return names.ToString();
        }

        /// <summary>
        /// Collects tables whose record set no condition uses, keeping only the first table seen
        /// for each ParentRecordSet.Name, so two unused tables of the same record set give one
        /// entry. A table whose check throws is skipped.
        /// </summary>
        public bool ListUnusedRecordSets(List<TableDescriptor> unusedRecordSetTables)
        {
            unusedRecordSetTables.Clear();

            if (_recordSetContainer == null)
            {
                _logger.Assert("missing RecordSetContainer");
                return false;
            }

            foreach (var table in _selectedTables)
            {
                try
                {
                    if (!JoinConditions.Any(condition => condition.IsRecordSetUsed(table)))
                    {
                        if (!unusedRecordSetTables.Any(unused => unused.ParentRecordSet.Name == table.ParentRecordSet.Name))
                            unusedRecordSetTables.Add(table);
                    }
                }
                catch
                {
                }
            }

            return unusedRecordSetTables.Count > 0;
        }

        /// <summary>
        /// Each condition whose left or right selection wraps this descriptor has that same
        /// selection assigned back, which runs the property setter again without changing the
        /// value.
        /// </summary>
        public void UpdateTableName(TableDescriptor table)
        {
            foreach (var join in JoinConditions)
            {
                if (join.SelectedLeftTable != null && join.SelectedLeftTable.Table == table)
                    join.SelectedLeftTable = join.SelectedLeftTable;

                if (join.SelectedRightTable != null && join.SelectedRightTable.Table == table)
                    join.SelectedRightTable = join.SelectedRightTable;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns null when selectedTables is null. Otherwise the new condition is hooked to
        /// OnJoinConditionPropertyChanged before it is returned, so callers that add it don't
        /// subscribe themselves.
        /// </summary>
        JoinConditionViewModel CreateJoinViewModel(List<TableDescriptor> selectedTables, JoinDescriptor join, Boolean showParentRecordSet)
        {
            if (selectedTables == null)
            {
                _logger.Assert("null selected tables");
                return null;
            }

            var viewModel = new JoinConditionViewModel(selectedTables, EventPublisher, join, showParentRecordSet);
            viewModel.PropertyChanged += OnJoinConditionPropertyChanged;

            return viewModel;
        }

        void UpdateEnables()
        {
            // Recomputed from the current list on every call, before the empty-list exit below.
            CanViewJoinedResults = ConfiguredJoinConditionCount > 0;

            // The move flags are reset first, so with one condition, or with no selection, both
            // stay false.
            CanMoveConditionDown = CanMoveConditionUp = false;

            switch (JoinConditions.Count)
            {
                case 0:
                    // An empty list stops here, before Last() below, which would throw;
                    // EnablesUpdated is not raised.
                    return; // NOTHING TO CHANGE

                case 1:
                    // The only condition may not be removed.
                    JoinConditions[0].CanRemoveCondition = false;
                    break;

                default:
                    JoinConditions.ToList().ForEach(condition => condition.CanRemoveCondition = true);

                    if (SelectedCondition != null)
                    {
                        // Determine the index for the selected condition
                        var index = JoinConditions.IndexOf(SelectedCondition);

                        // Example with three conditions: index 0 allows only down, index 2 only
                        // up, and index 1 both.
                        CanMoveConditionUp = (JoinConditions.Count > 1 && index > 0);
                        CanMoveConditionDown = (index < (JoinConditions.Count - 1));
                    }
                    break;
            }

            // Only the last condition may add another, and only when every condition is
            // configured.
            var hasNotification = JoinConditions.Any(condition => !condition.IsConfigured);

            JoinConditions.ToList().ForEach(condition => condition.CanAddCondition = false);
            JoinConditions.Last().CanAddCondition = !hasNotification;

            if (EnablesUpdated != null)
                EnablesUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the selected condition out and reinserts it one place up or down; with no
        /// selection or fewer than two conditions it does nothing. Example: [A,B,C] with B selected
        /// and moving down gives target 2, the list becomes [A,C], and B is inserted at 2, giving
        /// [A,C,B]. Moving the first condition up gives target -1, so it goes back to position 0.
        /// </summary>
        void MoveCondition(bool down)
        {
            if (SelectedCondition == null || JoinConditions.Count < 2)
                return;

            var selectedCondition = SelectedCondition;

            var offset = down ? 1 : -1;

            var currentIndex = JoinConditions.IndexOf(selectedCondition) + offset;

            JoinConditions.Remove(SelectedCondition);

            // Moving the last condition down gives a target one past the shortened list, so it is
            // appended instead.
            if (currentIndex > JoinConditions.Count)
                JoinConditions.Add(selectedCondition);
            else if (currentIndex < 0)
                JoinConditions.Insert(0, selectedCondition);
            else
                JoinConditions.Insert(currentIndex, selectedCondition);

            // The moved condition, held in the local copy, is assigned back as the selection.
            SelectedCondition = selectedCondition;
        }

        /// <summary>
        /// Reads the IsConfigured and operand property names from a sample condition through
        /// expressions, once. With no conditions it returns and tries again on the next call.
        /// </summary>
        void CapturePropertyNames()
        {
            // Capture the property names used by this component
            if (!String.IsNullOrWhiteSpace(_isConfiguredPropertyName))
                return;

            var sampleViewModel = JoinConditions.FirstOrDefault();
            if (sampleViewModel == null) return;

            _isConfiguredPropertyName = PropertyUtility.GetPropertyName(() => sampleViewModel.IsConfigured);
            _leftOperandPropertyName = PropertyUtility.GetPropertyName(() => sampleViewModel.SelectedLeftOperandName);
            _rightOperandPropertyName = PropertyUtility.GetPropertyName(() => sampleViewModel.SelectedRightOperandName);
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Set only while OnJoinConditionPropertyChanged runs UpdateEnables.
        /// </summary>
        private bool _isModifyingConditions;
        /// <summary>
        /// After either InitializeJoinConditions call, at most one of _recordSet and
        /// _recordSetContainer is set, and a set container means container mode.
        /// </summary>
        private RecordSetDescriptor _recordSet;
        private RecordSetContainer _recordSetContainer;

        List<TableDescriptor> _selectedTables;

        /// <summary>
        /// These stay null until CapturePropertyNames finds a condition to read them from.
        /// </summary>
        string _isConfiguredPropertyName = null;
        string _leftOperandPropertyName = null;
        string _rightOperandPropertyName = null;

        JoinConditionViewModel _selectedCondition;
        bool _canMoveConditionUp, _canMoveConditionDown;
        bool _canViewJoinedResults;
        bool _showViewData;
        bool _showAutoJoin;

        #endregion

        private static Log _logger = new Log();
    }
}
