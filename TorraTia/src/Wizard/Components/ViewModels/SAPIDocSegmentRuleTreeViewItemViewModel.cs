/*
 * Tree node view model that edits one SimpleRule: its segment and field, comparison data type,
 * operator and criteria text. The constructor groups the supplied fields into segment view models,
 * builds fixed lists of data types and operators, selects the entries that match the rule, then
 * subscribes to PropertyChanged on every segment and option. The handlers keep a single choice per
 * list: when an option becomes selected, the others are cleared and the matching Selected property
 * is set, and that setter writes the choice back into the rule. Segment changes work the same way
 * through UsedField.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using Seagull.Wpf.Mvvm;

namespace TorraTia.Wizard.Components.ViewModels
{
    using TorraTia.ViewModels;
    using Seagull.Data.SAPIDocFileClient;
    using Seagull.Framework.Utility;
    
    internal class SAPIDocSegmentRuleTreeViewItemViewModel: TorraTia.Components.ViewModels.TreeViewItemViewModel
    {
        #region Fields

        /// <summary>
        /// Source of segments and fields; may be null, which leaves Segments empty.
        /// </summary>
        List<SAPIDocFieldViewModel> _allFields;
        /// <summary>
        /// Group whose Children list holds _rule; used only by RemoveRuleFromParent.
        /// </summary>
        MultilineRule _parentGroup;
        SimpleRule _rule;

        /// <summary>
        /// Name of the segment's UsedField property, filled on the first non-empty build and
        /// compared in OnSegmentPropertyChanged.
        /// </summary>
        string _segmentFieldPropertyName;
        /// <summary>
        /// Compared with PropertyName in the option handlers so that only changes to IsSelected
        /// switch the selection.
        /// </summary>
        string _isSelectedPropertyName;

        SAPIDocSegmentViewModel _selectedSegment;
        SAPIDocComparisonDataTypeViewModel _selectedComparisonDataType;
        OptionViewModel<SimpleRule.Operator> _selectedOperator;

        string _criteria;

        #endregion
        
        #region Properties

        public RangeObservableCollection<SAPIDocSegmentViewModel> Segments { get; private set; }
        
        public SAPIDocSegmentViewModel SelectedSegment 
        { 
            get { return _selectedSegment; } 
            set 
            { 
                // The value must be non-null, because its SegmentName is read next. The rule is
                // written even when the value is unchanged.
                SetProperty(ref _selectedSegment, value, () => SelectedSegment); 

                _rule.SegmentName = _selectedSegment.SegmentName;
                // With no used field, rule.FieldName keeps its previous value.
                if (_selectedSegment.UsedField != null)
                    _rule.FieldName = _selectedSegment.UsedField.Name;

                // Both text properties depend on _selectedSegment, so the view is told to reread
                // them.
                NotifyOfPropertyChange(() => SelectedSegmentFieldDisplayName); 
                NotifyOfPropertyChange(() => SelectedSegmentFieldDescription); 
            } 
        }

        public string SelectedSegmentFieldDisplayName
        {
            get
            {
                // Falls back to the prompt text until a segment is chosen.
                return _selectedSegment == null ? SAPIDocSegmentViewModel.Prompt : _selectedSegment.UsedFieldDisplayName;
            }
        }

        public string SelectedSegmentFieldDescription
        {
            get
            {
                return _selectedSegment == null ? Properties.Resources.ToolTipSelectSegmentField : _selectedSegment.UsedFieldDescription;
            }
        }

        public ReadOnlyCollection<SAPIDocComparisonDataTypeViewModel> ComparisonDataTypes { get; private set; }

        public SAPIDocComparisonDataTypeViewModel SelectedComparisonDataType 
        { 
            get { return _selectedComparisonDataType; } 
            set 
            { 
                // Returns early when the same option is set again, so the rule is not rewritten.
                if (!SetProperty(ref _selectedComparisonDataType, value, () => SelectedComparisonDataType)) return; 

                _rule.CriteriaType = _selectedComparisonDataType.OptionValue;

                // Marks the option itself, so the option list agrees with a choice made from code.
                _selectedComparisonDataType.IsSelected = true;
            } 
        }
        
        public ReadOnlyCollection<OptionViewModel<SimpleRule.Operator>> Operators { get; private set; }

        public OptionViewModel<SimpleRule.Operator> SelectedOperator 
        { 
            get { return _selectedOperator; } 
            set 
            { 
                if (!SetProperty(ref _selectedOperator, value, () => SelectedOperator)) return; 

                _rule.Comparison = _selectedOperator.OptionValue;
                _selectedOperator.IsSelected = true;
            } 
        }

        public string Criteria 
        { 
            get { return _criteria; } 
            set 
            { 
                // The rule is only updated when the text actually changes.
                if (SetProperty(ref _criteria, value, () => Criteria)) 
                { 
                    _rule.Criteria = _criteria; 
                } 
            } 
        }

        #endregion
        
        /// <summary>
        /// The node of rule (a child of parentGroupRule) under parent, named name, offering the segments of allFields.
        /// </summary>
        public SAPIDocSegmentRuleTreeViewItemViewModel(List<SAPIDocFieldViewModel> allFields, MultilineRule parentGroupRule, SimpleRule rule, string name, TorraTia.Components.ViewModels.TreeViewItemViewModel parent)
            : base(name, parent)
        {
            _allFields = allFields;
            _parentGroup = parentGroupRule;
            _rule = rule;
            // Must match the option view models' IsSelected property name.
            _isSelectedPropertyName = "IsSelected";
            Segments = new RangeObservableCollection<SAPIDocSegmentViewModel>();
            // Must run before UseFieldInRule below, which looks the field's segment up in
            // Segments.
            BuildSegmentList();
            ComparisonDataTypes = new ReadOnlyCollection<SAPIDocComparisonDataTypeViewModel>(new List<SAPIDocComparisonDataTypeViewModel>
            {
                new SAPIDocComparisonDataTypeViewModel(Properties.Resources.CompareAsString, SimpleRule.DataType.String),
                new SAPIDocComparisonDataTypeViewModel(Properties.Resources.CompareAsInt, SimpleRule.DataType.Integer),
                new SAPIDocComparisonDataTypeViewModel(Properties.Resources.CompareAsFloat, SimpleRule.DataType.Float),
            });
            Operators = new ReadOnlyCollection<OptionViewModel<SimpleRule.Operator>>(new List<OptionViewModel<SimpleRule.Operator>>
            {
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityEqual, SimpleRule.Operator.Equal),
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityNotEqual, SimpleRule.Operator.NotEqual),
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityLess, SimpleRule.Operator.LessThan),
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityGreater, SimpleRule.Operator.GreaterThan),
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityLessOrEqual, SimpleRule.Operator.LessThanOrEqual),
                new OptionViewModel<SimpleRule.Operator>(Properties.Resources.EqualityGreaterOrEqual, SimpleRule.Operator.GreaterThanOrEqual),
            });
            // First throws if rule.CriteriaType or rule.Comparison is not in its list. These run
            // before the handlers are subscribed further down, so setting IsSelected here does not
            // enter the handlers.
            SelectedComparisonDataType = ComparisonDataTypes.First(option => option.OptionValue == rule.CriteriaType);
            SelectedOperator = Operators.First(option => option.OptionValue == rule.Comparison);
            // Assigned to the field directly, so the Criteria setter does not write the same value
            // back into the rule.
            _criteria = rule.Criteria;
            // Finds the rule's current field by segment and field name; for example, SegmentName
            // E1 with FieldName F2 matches only a field with those two names.
            var field = allFields == null ? null : allFields.FirstOrDefault(f => f.SegmentName == rule.SegmentName && f.Name == rule.FieldName);
            if (field != null)
            {
                UseFieldInRule(field);
            }
            foreach (var option in ComparisonDataTypes)
                option.PropertyChanged += OnComparisonPropertyChanged;
            foreach (var option in Operators)
                option.PropertyChanged += OnOperatorPropertyChanged;
        }

        #region Event Handlers

        /// <summary>
        /// Runs when any segment raises PropertyChanged, and acts only when a segment has just
        /// gained a used field.
        /// </summary>
        void OnSegmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewmodel = sender as SAPIDocSegmentViewModel;
            if (viewmodel == null) return;
            if (viewmodel.UsedField == null) return;
            if (e.PropertyName != _segmentFieldPropertyName) return;

            // Keeps at most one segment holding a used field; a cleared segment has UsedField null
            // and is ignored by the check above.
            foreach (var segment in Segments)
                if (segment != viewmodel) segment.ClearUsedField();

            SelectedSegment = viewmodel;
        }

        void OnComparisonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewmodel = sender as SAPIDocComparisonDataTypeViewModel;
            if (viewmodel == null) return;
            if (viewmodel.IsSelected == false) return;
            if (e.PropertyName != _isSelectedPropertyName) return;

            // Iterates over a copy and skips the sender, so only the sender stays selected.
            foreach (var other in ComparisonDataTypes.ToList())
            {
                if (other == viewmodel) continue;

                other.IsNotifying = false;
                other.IsSelected = false;
                other.IsNotifying = true;
            }

            // Writes the chosen data type into the rule through the property setter.
            SelectedComparisonDataType = viewmodel;
        }

        void OnOperatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewmodel = sender as OptionViewModel<SimpleRule.Operator>;
            if (viewmodel == null) return;
            if (viewmodel.IsSelected == false) return;
            if (e.PropertyName != _isSelectedPropertyName) return;

            // Same single-choice rule as for the data types, applied to the operators.
            foreach (var other in Operators.ToList())
            {
                if (other == viewmodel) continue;

                other.IsNotifying = false;
                other.IsSelected = false;
                other.IsNotifying = true;
            }

            SelectedOperator = viewmodel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no segment has the field's SegmentName. Otherwise it clears every
        /// segment first, so the field ends up as the only one in use.
        /// </summary>
        public void UseFieldInRule(SAPIDocFieldViewModel field)
        {
            var segment = Segments.FirstOrDefault(seg => seg.SegmentName == field.SegmentName);
            if (segment == null) return;

            Segments.ToList().ForEach(seg => seg.ClearUsedField());
            
            // If this raises a change of UsedField, OnSegmentPropertyChanged makes the segment the
            // SelectedSegment and updates the rule.
            segment.UseField(field);
        }

        public void RemoveRuleFromParent()
        {
            // Removes only the rule from the group; this node and its selections are left as they
            // are.
            if (_parentGroup == null || _rule == null) return;

            _parentGroup.Children.Remove(_rule);
        }

        /// <summary>
        /// Rebuilds Segments with one view model per distinct SegmentName, in ascending order, each
        /// holding its fields in their input order. For example, fields (B,f1), (A,f2), (B,f3) give
        /// segment A with f2 and segment B with f1 and f3.
        /// </summary>
        void BuildSegmentList()
        {
            Segments.Clear();
            if (_allFields == null) return;
            if (_allFields.Count == 0) return;

            try
            {
                var newSegments = new List<SAPIDocSegmentViewModel>();

                var segmentGroups = _allFields.GroupBy(field => field.SegmentName)
                                              .OrderBy(segmentGroup => segmentGroup.Key);

                foreach (var segmentGroup in segmentGroups)
                {
                    var segment = new SAPIDocSegmentViewModel();
                    segment.SegmentName = segmentGroup.Key;
                    newSegments.Add(segment);

                    foreach (var field in segmentGroup)
                        segment.AddField(field);
                }

                if (String.IsNullOrWhiteSpace(_segmentFieldPropertyName))
                {
                    // First cannot throw here, because _allFields was checked to be non-empty; the
                    // expression only yields the property name.
                    SAPIDocSegmentViewModel viewModel = newSegments.First();
                    _segmentFieldPropertyName = PropertyUtility.GetPropertyName(() => viewModel.UsedField);
                }

                // Handlers are attached before the segments become visible through Segments.
                newSegments.ForEach(item => item.PropertyChanged += OnSegmentPropertyChanged);

                Segments.AddRange(newSegments);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }

        #endregion
    }
}
