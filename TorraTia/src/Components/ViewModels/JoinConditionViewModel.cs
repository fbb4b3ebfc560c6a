/*
 * A view model for building a single join condition: the user picks a column from a left table, a
 * comparison operator, a column from a right table and a join type. Two separate lists of table
 * view models are built from the same table descriptors, so left and right selections are
 * independent. Property-changed handlers on every table, operator and join-type item keep one
 * selection per group, then call UpdateEnables to recompute IsConfigured. The constructor can
 * preload an existing JoinDescriptor, and GetJoinDescriptor turns the current choices back into
 * one, returning null until IsConfigured is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using TorraTia.Model;
using Seagull.Data.Core;
using TorraTia.Properties;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;

using Resources = TorraTia.Properties.Resources;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// ViewModel responsible to present a 3 columns structure enabling 
    /// the user to configure a join condition.
    /// </summary>
    internal class JoinConditionViewModel : PropertyNotifierBase
    {
        #region Fields
        /// <summary>
        /// AngleFormat wraps the placeholder resource text shown when no operand is chosen, while
        /// BlockFormat wraps a chosen operand's name, so a column display name of "Orders.Id" is
        /// shown as "[Orders.Id]".
        /// </summary>
        private const string AngleFormat = "<{0}>";
        private const string BlockFormat = "[{0}]";

        /// <summary>
        /// Holds the name of JoinTableViewModel's SelectedColumn property, read once in the
        /// constructor; the table handlers compare event names against it to ignore other property
        /// changes.
        /// </summary>
        private string _selectedColumnPropertyName;
        /// <summary>
        /// Holds the IsSelected property name read from a JoinTypeViewModel. The operator handler
        /// and the join-type handler both compare against this one string.
        /// </summary>
        private string _isSelectedPropertyName;
        private JoinTableViewModel _selectedLeftTable;
        /// <summary>
        /// Raw column display name for the left side; an empty or whitespace value means no operand
        /// is chosen and makes the display property fall back to the placeholder.
        /// </summary>
        private string _selectedLeftOperand;

        private JoinTableViewModel _selectedRightTable;
        private string _selectedRightOperand;

        private OptionViewModel<DbOperator> _selectedOperator;
        private string _selectedOperatorName;

        private JoinTypeViewModel _selectedJoin;
        private string _selectedJoinName;

        private bool _canAddCondition;
        private bool _canRemoveCondition;
        private bool _isConfigured;
        #endregion Fields

        #region Properties
        public RangeObservableCollection<JoinTableViewModel> LeftTables { get; set; }
        public JoinTableViewModel SelectedLeftTable
        {
            get { return _selectedLeftTable; }
            // Change notification comes through SelectedLeftOperandDisplayName rather than this
            // property: the setter copies the table's current column display name into it, or an
            // empty string for null, which brings back the placeholder.
            set
            {
                _selectedLeftTable = value;
                if (_selectedLeftTable != null)
                {
                    SelectedLeftOperandDisplayName = _selectedLeftTable.SelectedTableColumnDisplayName;
                }
                else
                {
                    SelectedLeftOperandDisplayName = string.Empty;
                }
            }
        }

        public string SelectedLeftOperandDisplayName
        {
            // Whitespace counts as unset, so the placeholder in angle brackets is returned;
            // otherwise the stored name is wrapped in square brackets.
            get
            {
                if (string.IsNullOrWhiteSpace(_selectedLeftOperand))
                {
                    return string.Format(AngleFormat, Resources.LeftOperandText);
                }
                else
                {
                    return string.Format(BlockFormat, _selectedLeftOperand);
                }
            }
            set
            {
                // SelectedLeftOperandName is derived from the selected table, so it gets its own
                // change notification, and only when SetProperty reports that the stored operand
                // changed.
                if (SetProperty(ref _selectedLeftOperand, value, () => SelectedLeftOperandDisplayName))
                {
                    NotifyOfPropertyChange(() => SelectedLeftOperandName);
                }
            }
        }

        public string SelectedLeftOperandName
        {
            // Supplies tooltip text: a prompt resource while no left table is selected, otherwise
            // the selected table's column name.
            get
            {
                if (SelectedLeftTable == null)
                {
                    return Resources.ToolTipSelectLeftOperand;
                }

                return SelectedLeftTable.SelectedTableColumnName;
            }
        }

        public RangeObservableCollection<JoinTableViewModel> RightTables { get; set; }
        public JoinTableViewModel SelectedRightTable
        {
            get { return _selectedRightTable; }
            // Mirrors the left side: the right column's display name is pushed into
            // SelectedRightOperandDisplayName, or an empty string for null.
            set
            {
                _selectedRightTable = value;
                if (_selectedRightTable != null)
                {
                    SelectedRightOperandDisplayName = _selectedRightTable.SelectedTableColumnDisplayName;
                }
                else
                {
                    SelectedRightOperandDisplayName = string.Empty;
                }
            }
        }

        public string SelectedRightOperandDisplayName
        {
            get
            {
                // Same formatting rule as the left operand, with the right-hand placeholder
                // resource.
                if (string.IsNullOrWhiteSpace(_selectedRightOperand))
                {
                    return string.Format(AngleFormat, Resources.RightOperandText);
                }
                else
                {
                    return string.Format(BlockFormat, _selectedRightOperand);
                }
            }
            set
            {
                // The derived SelectedRightOperandName is notified only when the stored right
                // operand actually changed.
                if (SetProperty(ref _selectedRightOperand, value, () => SelectedRightOperandDisplayName))
                {
                    NotifyOfPropertyChange(() => SelectedRightOperandName);
                }
            }
        }

        public string SelectedRightOperandName
        {
            get
            {
                if (SelectedRightTable == null)
                {
                    return Resources.ToolTipSelectRightOperand;
                }

                return SelectedRightTable.SelectedTableColumnName;
            }
        }

        public ReadOnlyCollection<OptionViewModel<DbOperator>> Operators { get; private set; }
        public OptionViewModel<DbOperator> SelectedOperator
        {
            get { return _selectedOperator; }
            // The value must be non-null because IsSelected is set on it. The field is assigned
            // before IsSelected is set, and that order matters: setting IsSelected can re-enter
            // OnOperatorPropertyChanged, which assigns SelectedOperator again and stops at the
            // equality check instead of looping.
            set
            {
                if (_selectedOperator == value) return;

                _selectedOperator = value;
                _selectedOperator.IsSelected = true;

                // The name is pushed last; only this property raises change notification for the
                // operator choice.
                SelectedOperatorName = value.DisplayName;
            }
        }

        public string SelectedOperatorName
        {
            get { return _selectedOperatorName; }
            set
            {
                SetProperty(ref _selectedOperatorName, value, () => SelectedOperatorName);
            }
        }

        public ReadOnlyCollection<JoinTypeViewModel> JoinTypes { get; private set; }
        public JoinTypeViewModel SelectedJoin
        {
            get { return _selectedJoin; }
            // Same re-entry pattern as SelectedOperator: assign the field first, then set
            // IsSelected, so the handler's call back into this setter ends at the equality check.
            // The value must be non-null.
            set
            {
                if (_selectedJoin == value) return;

                _selectedJoin = value;
                _selectedJoin.IsSelected = true;

                SelectedJoinName = value.DisplayName;
            }
        }

        public string SelectedJoinName
        {
            get { return _selectedJoinName; }
            set
            {
                SetProperty(ref _selectedJoinName, value, () => SelectedJoinName);
            }
        }

        public bool CanAddCondition
        {
            get { return _canAddCondition; }
            set
            {
                SetProperty(ref _canAddCondition, value, () => CanAddCondition);
            }
        }

        public bool CanRemoveCondition
        {
            get { return _canRemoveCondition; }
            set
            {
                SetProperty(ref _canRemoveCondition, value, () => CanRemoveCondition);
            }
        }

        /// <summary>
        /// Only UpdateEnables assigns this. It gates GetJoinDescriptor, IsTableUsed and
        /// IsRecordSetUsed.
        /// </summary>
        public bool IsConfigured
        {
            get { return _isConfigured; }
            set
            {
                SetProperty(ref _isConfigured, value, () => IsConfigured);
            }
        }

        public IEventAggregator EventPublisher { get; private set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// selectedTables feeds both the left and right lists; join, when given, preloads the
        /// choices; showParentRecordSet limits the join types to inner join and is passed to every
        /// table view model.
        /// </summary>
        public JoinConditionViewModel(List<TableDescriptor> selectedTables
            , IEventAggregator eventPublisher
            , JoinDescriptor join = null
            , bool showParentRecordSet = false)
        {
            EventPublisher = eventPublisher;

            Operators = new ReadOnlyCollection<OptionViewModel<DbOperator>>(new List<OptionViewModel<DbOperator>>
            {
                new OptionViewModel<DbOperator>(Resources.EqualsText, DbOperator.Equals),
                new OptionViewModel<DbOperator>(Resources.NotEqualsText, DbOperator.DoNotEquals),
                new OptionViewModel<DbOperator>(Resources.GreaterText, DbOperator.GreaterThan),
                new OptionViewModel<DbOperator>(Resources.GreaterEqualText, DbOperator.GreaterThanEqualTo),
                new OptionViewModel<DbOperator>(Resources.LessText, DbOperator.LessThan),
                new OptionViewModel<DbOperator>(Resources.LessEqualText, DbOperator.LessThanEqualTo),
            });
            // Subscribing to each option lets a view that toggles IsSelected on an item route the
            // choice through OnOperatorPropertyChanged.
            Operators.ToList().ForEach(viewModel => { viewModel.PropertyChanged += OnOperatorPropertyChanged; });

            // With showParentRecordSet set, the list holds inner join alone, so outer joins cannot
            // be chosen.
            if (showParentRecordSet)
            {
                JoinTypes = new ReadOnlyCollection<JoinTypeViewModel>(new List<JoinTypeViewModel>
                {
                    new JoinTypeViewModel(Resources.InnerJoin, JoinMethod.InnerJoin),
                });
            }
            else
            {
                JoinTypes = new ReadOnlyCollection<JoinTypeViewModel>(new List<JoinTypeViewModel>
                {
                    new JoinTypeViewModel(Resources.InnerJoin, JoinMethod.InnerJoin),
                    new JoinTypeViewModel(Resources.LeftOuterJoin, JoinMethod.LeftOuterJoin),
                    new JoinTypeViewModel(Resources.RightOuterJoin, JoinMethod.RightOuterJoin),
                    new JoinTypeViewModel(Resources.FullOuterJoin, JoinMethod.FullOuterJoin),
                });
            }
            JoinTypes.ToList().ForEach(viewModel => { viewModel.PropertyChanged += OnJoinTypePropertyChanged; });

            // JoinTypes is non-empty in both branches, so First cannot throw here; the item is
            // used only to read the IsSelected property name through an expression.
            var typeVM = JoinTypes.First();
            _isSelectedPropertyName = PropertyUtility.GetPropertyName(() => typeVM.IsSelected);

            LeftTables = new RangeObservableCollection<JoinTableViewModel>();
            // Each table gets its own JoinTableViewModel on each side, so picking a column on the
            // left never changes the right list, and the same table can appear as both operands.
            LeftTables.AddRange(
                selectedTables
                .Select(table => new JoinTableViewModel(table, showParentRecordSet))
                .ToList());
            LeftTables.ToList().ForEach(viewModel => { viewModel.PropertyChanged += OnLeftTablePropertyChanged; });

            RightTables = new RangeObservableCollection<JoinTableViewModel>();
            RightTables.AddRange(
                selectedTables
                .Select(table => new JoinTableViewModel(table, showParentRecordSet))
                .ToList());
            RightTables.ToList().ForEach(viewModel => { viewModel.PropertyChanged += OnRightTablePropertyChanged; });

            // The SelectedColumn property name is read from the first available table. With an
            // empty selectedTables it stays null, but then no table handlers are subscribed
            // either.
            var firstTable = LeftTables.FirstOrDefault();

            if (firstTable == null)
            {
                firstTable = RightTables.FirstOrDefault();
            }

            if (firstTable != null)
            {
                _selectedColumnPropertyName = PropertyUtility.GetPropertyName(() => firstTable.SelectedColumn);
            }

            // A new condition defaults to Equals and InnerJoin and leaves both tables unselected,
            // so IsConfigured stays false until the user picks two columns.
            if (join == null)
            {
                SelectedOperator = Operators.First(op => op.OptionValue == DbOperator.Equals);
                SelectedJoin = JoinTypes.First(condition => condition.OptionValue == JoinMethod.InnerJoin);

                return;
            }

            SelectedLeftTable = LeftTables.FirstOrDefault(joinTable => joinTable.Table == join.LeftTable);
            if (SelectedLeftTable != null)
            {
                // FirstOrDefault leaves the column null when nothing matches. The table handler
                // ignores a null SelectedColumn.
                SelectedLeftTable.SelectedColumn = SelectedLeftTable.Columns.FirstOrDefault(joinColumn => joinColumn.Column == join.LeftColumn);
                SelectedLeftOperandDisplayName = SelectedLeftTable.SelectedTableColumnDisplayName;
            }
            SelectedRightTable = RightTables.FirstOrDefault(joinTable => joinTable.Table == join.RightTable);
            if (SelectedRightTable != null)
            {
                SelectedRightTable.SelectedColumn = SelectedRightTable.Columns.FirstOrDefault(joinColumn => joinColumn.Column == join.RightColumn);
                SelectedRightOperandDisplayName = SelectedRightTable.SelectedTableColumnDisplayName;
            }
            // The operator and join type are restored last, so any UpdateEnables reached through
            // their IsSelected handlers sees both tables already restored.
            SelectedOperator = Operators.FirstOrDefault(op => op.OptionValue == join.Operator);
            SelectedJoin = JoinTypes.FirstOrDefault(condition => condition.OptionValue == join.JoinType);
        }
        #endregion Constructors

        #region Event handlers
        private void OnLeftTablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events with a null SelectedColumn are ignored; these include the deselections this
            // handler triggers on other tables. Changes to other properties are ignored too.
            var viewModel = sender as JoinTableViewModel;
            if (viewModel == null || viewModel.SelectedColumn == null) return;
            if (e.PropertyName != _selectedColumnPropertyName) return;

            // Clears the columns of every other left table, so across the whole left list only one
            // column stays selected, and that column's table becomes SelectedLeftTable.
            LeftTables.ToList().ForEach(table =>
            {
                if (table != viewModel)
                {
                    table.DeselectAllColumns();
                }
            });
            SelectedLeftTable = viewModel;
            UpdateEnables();
        }

        private void OnRightTablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Right-side counterpart of OnLeftTablePropertyChanged, using the same guards.
            var viewModel = sender as JoinTableViewModel;
            if (viewModel == null || viewModel.SelectedColumn == null) return;
            if (e.PropertyName != _selectedColumnPropertyName) return;

            // Keeps a single selected column across the right list, then makes the sender the
            // selected right table and recomputes IsConfigured.
            RightTables.ToList().ForEach(table =>
            {
                if (table != viewModel)
                {
                    table.DeselectAllColumns();
                }
            });
            SelectedRightTable = viewModel;
            UpdateEnables();
        }

        private void OnOperatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as OptionViewModel<DbOperator>;
            // Only an option that has just become selected is acted on, so the deselection of the
            // previous option does not start another pass.
            if (viewModel == null || !viewModel.IsSelected) return;
            if (e.PropertyName != _isSelectedPropertyName) return;
            
            // Every other operator is deselected with notifications switched off, so those changes
            // raise no PropertyChanged events, including none back into this handler. This gives
            // radio-button behaviour.
            Operators.ToList().ForEach(op =>
            {
                if (op != viewModel)
                {
                    op.IsNotifying = false;
                    op.IsSelected = false;
                    op.IsNotifying = true;
                }
            });
            SelectedOperator = viewModel;
            UpdateEnables();
        }

        private void OnJoinTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as JoinTypeViewModel;
            if (viewModel == null || !viewModel.IsSelected) return;
            if (e.PropertyName != _isSelectedPropertyName) return;

            // Same exclusive-selection pass as for operators, applied to the join types.
            JoinTypes.ToList().ForEach(joinType =>
            {
                if (joinType != viewModel)
                {
                    joinType.IsNotifying = false;
                    joinType.IsSelected = false;
                    joinType.IsNotifying = true;
                }
            });

            SelectedJoin = viewModel;
            UpdateEnables();
        }
        #endregion Event handlers

        #region Public and internal methods
        /// <summary>
        /// Returns null unless all six parts are chosen. Because IsConfigured requires both tables
        /// and both selected columns to be non-null, the member accesses below assume they are
        /// present.
        /// </summary>
        public JoinDescriptor GetJoinDescriptor()
        {
            if (!IsConfigured)
            {
                return null;
            }

            // The column descriptor itself is changed: a column without a Parent is given its
            // owning table, so the returned descriptor's columns carry their table. A column
            // already assigned to some table keeps that Parent.
            if (SelectedLeftTable.SelectedColumn.Column.Parent == null)
            {
                SelectedLeftTable.SelectedColumn.Column.Parent = SelectedLeftTable.Table;
            }

            if (SelectedRightTable.SelectedColumn.Column.Parent == null)
            {
                SelectedRightTable.SelectedColumn.Column.Parent = SelectedRightTable.Table;
            }
            
            // Only the two columns, the operator value and the join type value are filled in on
            // the new descriptor.
            return new JoinDescriptor
            {
                LeftColumn = SelectedLeftTable.SelectedColumn.Column,
                RightColumn = SelectedRightTable.SelectedColumn.Column,
                Operator = _selectedOperator.OptionValue,
                JoinType = _selectedJoin.OptionValue,
            };
        }

        /// <summary>
        /// Returns false whenever the condition is not fully configured, even if one side already
        /// has a table. Otherwise it returns true when either side's TableNamesMatch reports a
        /// match.
        /// </summary>
        public bool IsTableUsed(TableDescriptor table)
        {
            if (!IsConfigured)
            {
                return false;
            }

            if (SelectedLeftTable != null && SelectedLeftTable.TableNamesMatch(table))
            {
                return true;
            }

            if (SelectedRightTable != null && SelectedRightTable.TableNamesMatch(table))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as IsTableUsed, but compares record-set names through RecordSetNamesMatch.
        /// </summary>
        public bool IsRecordSetUsed(TableDescriptor table)
        {
            if (!IsConfigured)
            {
                return false;
            }

            if (SelectedLeftTable != null && SelectedLeftTable.RecordSetNamesMatch(table))
            {
                return true;
            }

            if (SelectedRightTable != null && SelectedRightTable.RecordSetNamesMatch(table))
            {
                return true;
            }

            return false;
        }

        private void UpdateEnables()
        {
            // Every one of the six parts must be set. For example, with a left column chosen, an
            // operator and a join type but no right table, IsConfigured is false and
            // GetJoinDescriptor returns null.
            IsConfigured = SelectedLeftTable != null && SelectedLeftTable.SelectedColumn != null && SelectedRightTable != null &&
                SelectedRightTable.SelectedColumn != null && SelectedOperator != null && SelectedJoin != null;
        }
        #endregion Public and internal methods
    }
}
