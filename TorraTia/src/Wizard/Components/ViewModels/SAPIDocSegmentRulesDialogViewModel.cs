/*
 * Hosts a dialog that edits a tree of segment rules for one SAP IDoc field, next to a searchable
 * list of fields that can be dropped into a rule. The constructor mirrors the field's rule set (a
 * group holding simple rules and nested groups) as tree nodes, with the root group as the first
 * entry of SegmentRuleNodes. Tree commands arrive as aggregator messages while the dialog is
 * active. The field list and the selected rule node keep each other's selection in step. Ok
 * validates the tree and writes the rule set back to the field only when validation passes.
 */
namespace TorraTia.Wizard.Components.ViewModels {

    using Caliburn.Micro;
    using TorraTia.Components.ViewModels;
    using TorraTia.Model;
    using TorraTia.ViewModels;
    using TorraTia.Wizard.Model;
    using TorraTia.Properties;
    using Seagull.Data.SAPIDocFileClient;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Services = Seagull.Wpf.Mvvm.Services;
    using Seagull.Wpf.Mvvm;
    using Seagull.Framework.Utility;
    using Seagull.WizardFramework;

    internal class SAPIDocSegmentRulesDialogViewModel : ParentedNotifierScreenBase, IHandle<SAPIDocSegmentRulesDialogMessage> {

        /// <summary>
        /// Walks a group node's subtree, collects every rule node in it, and reports the first
        /// problem found, remembering the offending node so Ok can select it.
        /// </summary>
        private class SegmentRuleValidator {

            public SAPIDocSegmentGroupTreeViewItemViewModel ParentGroup { get; private set; }
            public List<SAPIDocSegmentRuleTreeViewItemViewModel> Rules { get; private set; }
            public SAPIDocSegmentRuleTreeViewItemViewModel ErrantRule { get; private set; }

            public SegmentRuleValidator(SAPIDocSegmentGroupTreeViewItemViewModel parentGroup) {
                this.ParentGroup = parentGroup;
                this.Rules = new List<SAPIDocSegmentRuleTreeViewItemViewModel>();
            }

            /// <summary>
            /// Rules are checked in the order the walk gathered them, and the first failing rule
            /// decides the result. A lone rule with no segment and blank criteria counts as
            /// NoRules, not as an error. For example, one rule with a segment but no criteria gives
            /// EmptyCriteria. Any exception raised inside the loop falls through to Success.
            /// </summary>
            public ValidationResult Validate() {
                this.Rules.Clear();
                if (this.ParentGroup == null) {
                    return ValidationResult.NoRules;
                }
                // GatherRuleNodes returns false for every node, so no node ever signals the walk
                // to stop.
                TreeViewItemViewModel.WalkUntil(this.ParentGroup, x => GatherRuleNodes(x) );
                if (this.Rules.Count == 0) {
                    return ValidationResult.NoRules;
                }
                try
                {                    
                    foreach (var rule in this.Rules)
                    {
                        if (rule.SelectedSegment == null)
                        {
                            if (this.Rules.Count == 1 && string.IsNullOrWhiteSpace(rule.Criteria))
                            {
                                 return ValidationResult.NoRules;
                            }
                            this.ErrantRule = rule;
                            return ValidationResult.EmptyField;
                        }
                        if (string.IsNullOrWhiteSpace(rule.Criteria))
                        {
                            this.ErrantRule = rule;
                            return ValidationResult.EmptyCriteria;
                        }
                    }
                    
                }
                catch
                {                    
                }
                return ValidationResult.Success;

            }

            private bool GatherRuleNodes(TreeViewItemViewModel node) {
                var ruleNode = node as SAPIDocSegmentRuleTreeViewItemViewModel;
                if (ruleNode == null) {
                    return false;
                }
                this.Rules.Add(ruleNode);
                return false;
            }

        }
        /// <summary>
        /// Tells Ok what to do: NoRules commits an emptied rule set, the two Empty results keep the
        /// dialog open with a message, and Success commits as is.
        /// </summary>
        private enum ValidationResult {
            NoRules,
            EmptyCriteria,
            EmptyField,
            Success,
        }

        #region Fields

        /// <summary>
        /// Pack URIs for the filter box icon, which switches between search and clear depending on
        /// whether a filter is typed.
        /// </summary>
        private const string ImagePath = "pack://application:,,,/TorraTia;component/Resources/Images/";
        private const string SearchSource = ImagePath + "Search.png";
        private const string ClearSource = ImagePath + "Clear.png";

        private SAPIDocField _parentField;
        private MultilineRule _ruleSet;
        private List<SAPIDocFieldViewModel> _allFields;
        private IEventAggregator _eventPublisher;
        private Services.INotification _notificationService;
        /// <summary>
        /// Shared counter for both group and rule nodes, so node names are unique across the tree,
        /// e.g. GroupNode0, RuleNode1, GroupNode2.
        /// </summary>
        private int _nodeIndex;
        /// <summary>
        /// Set only while UseField pushes a field into a rule node, so OnRuleNodePropertyChanged
        /// ignores the change it causes.
        /// </summary>
        private bool _useFieldCommanded;
        /// <summary>
        /// Name of the rule node property whose change makes the field list follow the node;
        /// captured from the first rule node created.
        /// </summary>
        private string _selectedSegmentPropertyName;
        private SAPIDocFieldViewModel _selectedField = new SAPIDocFieldViewModel(null) ;
        private TreeViewItemViewModel _selectedNode;
        private string _sourceImagePath;
        private string _itemFilter;

        #endregion // Fields

        #region Constructors
        
        public SAPIDocSegmentRulesDialogViewModel(List<SAPIDocFieldViewModel> allFields, SAPIDocField parentField, Services.INotification notificationService, IEventAggregator eventPublisher) {
            this._allFields = allFields;
            this._parentField = parentField;
            this._eventPublisher = eventPublisher;
            this._notificationService = notificationService;
            this.NeedsParenting = true;
            // The title is formatted from _parentField before the null check below runs.
            this.DisplayName = String.Format(TorraTia.Properties.Resources.SAPIDocRules_Title, this._parentField.Name, this._parentField.SegmentName);
            // The dialog edits the result of Clone rather than the field's own rule set, and the
            // field's RepeatingRuleSet is replaced only in Ok.
            if (this._parentField == null || this._parentField.RepeatingRuleSet == null) {
                this._ruleSet = new MultilineRule();
            }
            else {
                this._ruleSet = (MultilineRule)this._parentField.RepeatingRuleSet.Clone();
            }
            this.FilteredFields = new RangeObservableCollection<SAPIDocFieldViewModel>();
            this.SegmentRuleNodes = new ObservableCollection<TreeViewItemViewModel>();
            // Passing no parent makes the rule set the root node, added straight to
            // SegmentRuleNodes.
            CreateGroupNodeAndChildren(null, null, this._ruleSet);
            InitializeFieldFinder();
        }

        #endregion // Constructors

        #region Observable Properties

        public ObservableCollection<TreeViewItemViewModel> SegmentRuleNodes { get; private set; }

        /// <summary>
        /// Changing the selected node re-evaluates CanUseField, since only a rule node can receive
        /// a field.
        /// </summary>
        public TreeViewItemViewModel SelectedNode {
            get { return this._selectedNode; } 
            set {
                if (this.SetProperty(ref this._selectedNode, value, () =>SelectedNode )) {
                    NotifyOfPropertyChange(() => this.CanUseField);
                }
            }
        }

        public RangeObservableCollection<SAPIDocFieldViewModel> FilteredFields { get; private set; }

        public SAPIDocFieldViewModel SelectedField {
            get { return this._selectedField; }
            set {
                if (this.SetProperty(ref this._selectedField, value, () => SelectedField)) {
                    NotifyOfPropertyChange(() => this.CanUseField);
                }
            }
        }

        public string FilterImageSourcePath {
            get { return this._sourceImagePath; }
            set { SetProperty(ref this._sourceImagePath,value,() => FilterImageSourcePath); }
        }

        /// <summary>
        /// Any real change swaps the icon and rebuilds FilteredFields; setting the same value does
        /// neither.
        /// </summary>
        public string ItemFilter {
            get { return this._itemFilter; }
            set {
                if (!SetProperty(ref this._itemFilter,value,() => this.ItemFilter)) {
                    return;
                }
                if (String.IsNullOrWhiteSpace(this._itemFilter)) {
                    FilterImageSourcePath = SearchSource;
                } else {
                    FilterImageSourcePath = ClearSource;
                }
                UpdateFilteredFields();
            }
        }

        /// <summary>
        /// Enables the use-field action only when a field is chosen and the selected tree node is a
        /// rule node rather than a group.
        /// </summary>
        public bool CanUseField {
            get { return (this.SelectedField != null) && (this.SelectedNode is SAPIDocSegmentRuleTreeViewItemViewModel); }
        }
        #endregion // Observable Properties
        
        #region Methods

        /// <summary>
        /// The new rule node is selected right away so the user can edit it.
        /// </summary>
        public void AddSegmentRule(SAPIDocSegmentGroupTreeViewItemViewModel parentNode) {
            var newRule = new SimpleRule();
            const bool selectNewRule = true;
            CreateRuleNode(parentNode, parentNode.GroupRule, newRule, selectNewRule);
        }

        /// <summary>
        /// The rule leaves its parent's model before its node leaves the tree; a node with no
        /// Parent is not removed from the view.
        /// </summary>
        public void RemoveSegmentRule(SAPIDocSegmentRuleTreeViewItemViewModel segmentRuleNode) {
            if (segmentRuleNode == null) {
                return;
            }
            segmentRuleNode.RemoveRuleFromParent();
            if (segmentRuleNode.Parent == null) {
                return;
            }
            segmentRuleNode.Parent.Children.Remove(segmentRuleNode);
        }

        public void ClearFilter() {
            this.ItemFilter = String.Empty;
        }

        /// <summary>
        /// The flag is raised around the call so the property change it triggers does not reselect
        /// a list item.
        /// </summary>
        public void UseField() {
            var node = this.SelectedNode as SAPIDocSegmentRuleTreeViewItemViewModel;
            if ((this.SelectedField == null) || (node == null)) {
                return;
            }
            this._useFieldCommanded = true;
            node.UseFieldInRule(this.SelectedField);
            this._useFieldCommanded = false;
        }

        /// <summary>
        /// Validation runs on the root group, which the constructor places at index 0 of
        /// SegmentRuleNodes.
        /// </summary>
        public void Ok() {
            var validator = new SegmentRuleValidator(this.SegmentRuleNodes[0] as SAPIDocSegmentGroupTreeViewItemViewModel);
            var result = validator.Validate();
            string message = null;
            switch (result) {
                case ValidationResult.NoRules:
                    // Clearing the children means Ok commits an empty rule set.
                    this._ruleSet.Children.Clear();
                    break;
                case ValidationResult.EmptyField:
                    message = TorraTia.Properties.Resources.SAPIDocSelectSegmentError;
                    break;
                case ValidationResult.EmptyCriteria:
                    message = TorraTia.Properties.Resources.SAPIDocEmptyCriteriaError;
                    break;
            }
            // On error the dialog stays open and the offending rule is selected so the user sees
            // where to fix it.
            if (!String.IsNullOrWhiteSpace(message)) {
                this._notificationService.Notify(message,TorraTia.Properties.Resources.SAPIDocRuleErrorCaption,Seagull.Wpf.Mvvm.Services.NotificationResultOption.Ok);
                if (validator.ErrantRule != null) {
                    validator.ErrantRule.IsSelected = true;
                }
                return;
            }
            this._parentField.RepeatingRuleSet = this._ruleSet;
            this.TryClose(true);
        }

        /// <summary>
        /// A double-click both selects the field and applies it to the selected rule node, if one
        /// is selected.
        /// </summary>
        public void OnListItemMouseDoubleClick(SAPIDocFieldViewModel field) {
            if (this.SelectedField != field) {
                this.SelectedField = field;
            }
            this.UseField();
        }

        /// <summary>
        /// Makes the field list follow a rule node when its segment display name changes, but only
        /// if the used field is still among FilteredFields; otherwise the list selection stays.
        /// </summary>
        private void OnRuleNodePropertyChanged(object sender,PropertyChangedEventArgs e) {
            var node = sender as SAPIDocSegmentRuleTreeViewItemViewModel;
            if ((node == null) || (node.SelectedSegment == null) || (node.SelectedSegment.UsedField == null)) {
                return;
            }
            if (this._useFieldCommanded || (e.PropertyName != this._selectedSegmentPropertyName)) {
                return;
            }
            var nodeField = node.SelectedSegment.UsedField;
            var matchingField = this.FilteredFields.FirstOrDefault(field => nodeField.NamesMatch(field));
            if (matchingField != null) {
                this.SelectedField = matchingField;
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDeactivate means tree commands are handled only
        /// while the dialog is active.
        /// </summary>
        protected override void OnActivate() {
            base.OnActivate();
            if (this._eventPublisher != null) {
                this._eventPublisher.Subscribe(this);
            }
        }
        
        protected override void OnDeactivate(bool close) {
            if (this._eventPublisher != null) {
                this._eventPublisher.Unsubscribe(this);
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Each command changes both the rule model and the matching tree nodes, so the two stay in
        /// step.
        /// </summary>
        public void Handle(SAPIDocSegmentRulesDialogMessage message) {
            if ((message == null) ||(message.NodeSender == null)) {
                return;
            }
            var groupNode = message.NodeSender as SAPIDocSegmentGroupTreeViewItemViewModel;
            switch (message.Command) {
                case SAPIDocSegmentRulesDialogMessageType.ClearAll:
                    groupNode.GroupRule.Children.Clear();
                    groupNode.Children.Clear();
                    break;
                // A new group starts with one empty rule, and the flag selects that rule.
                case SAPIDocSegmentRulesDialogMessageType.NewGroup:
                    var childGroup = new MultilineRule();
                    childGroup.Children.Add(new SimpleRule());
                    const bool selectNewRule = true;
                    CreateGroupNodeAndChildren(groupNode, groupNode.GroupRule, childGroup, selectNewRule);
                    break;
                case SAPIDocSegmentRulesDialogMessageType.NewRule:
                    AddSegmentRule(groupNode);
                    break;
                // The root group has no group parent, so it cannot be removed this way.
                case SAPIDocSegmentRulesDialogMessageType.RemoveGroup:
                    var parent = groupNode.Parent as SAPIDocSegmentGroupTreeViewItemViewModel;
                    if (parent == null) {
                        return;
                    }
                    parent.GroupRule.Children.Remove(groupNode.GroupRule);
                    parent.Children.Remove(groupNode);
                    break;

            }
        }

        /// <summary>
        /// A dialog closed without a result counts as false.
        /// </summary>
        public bool ShowDialog(Screen parent) {
            this.Parent = parent;
            var settings = new ShowDialog(this);
            settings.Settings.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            var result = settings.Show();
            if (!result.HasValue) {
                return false;
            }
            return result.Value;
        }

        /// <summary>
        /// Links groupRule under parentGroupRule unless it is already there, adds its node, then
        /// recurses over its children. During the first build each child is already in its parent's
        /// list, so the Contains check adds nothing and the collection being enumerated is not
        /// changed. For a new group it does add the rule.
        /// </summary>
        private void CreateGroupNodeAndChildren(SAPIDocSegmentGroupTreeViewItemViewModel parentGroupNode, MultilineRule parentGroupRule, MultilineRule groupRule, bool selectChildRule=false) {
            if ((parentGroupRule != null) && !parentGroupRule.Children.Contains(groupRule)) {
                parentGroupRule.Children.Add(groupRule);
            }
            var valueNode = new SAPIDocSegmentGroupTreeViewItemViewModel(groupRule,String.Format("GroupNode{0}",this._nodeIndex++),parentGroupNode,this._eventPublisher);
            if (parentGroupNode == null) {
                this.SegmentRuleNodes.Add(valueNode);
            } else {
                parentGroupNode.Children.Add(valueNode);
            }
            foreach (var child in groupRule.Children) {
                // Nested groups recurse; any other child is passed on as a SimpleRule, so a null
                // from the cast reaches CreateRuleNode.
                if (child is MultilineRule) {
                    CreateGroupNodeAndChildren(valueNode, groupRule, child as MultilineRule, selectChildRule);

                }
                else {
                    CreateRuleNode(valueNode, groupRule, child as SimpleRule, selectChildRule);
                }
            }
        }

        private void CreateRuleNode(SAPIDocSegmentGroupTreeViewItemViewModel parentNode, MultilineRule parentGroupRule, SimpleRule rule, bool selectChildRule) {
            // Rule nodes get the full field list, not the filtered one.
            var ruleNode = new SAPIDocSegmentRuleTreeViewItemViewModel(this._allFields, parentGroupRule, rule, String.Format("RuleNode{0}", this._nodeIndex++), parentNode);
            if (String.IsNullOrWhiteSpace(this._selectedSegmentPropertyName)) {
                this._selectedSegmentPropertyName = PropertyUtility.GetPropertyName(() => ruleNode.SelectedSegmentFieldDisplayName);  
            }
            // Every rule node reports to OnRuleNodePropertyChanged, which links its segment
            // changes back to the field list.
            ruleNode.PropertyChanged += this.OnRuleNodePropertyChanged;
            parentNode.Children.Add(ruleNode);
            if (selectChildRule) {
                ruleNode.IsSelected = true;
            }
        }

        /// <summary>
        /// ClearFilter rebuilds the list only if the setter sees a change; if it does not, the list
        /// is still empty and the fallback fills it.
        /// </summary>
        private void InitializeFieldFinder() {
            this.ClearFilter();
            if (this.FilteredFields.Count == 0) {
                this.FilteredFields.AddRange(this._allFields);
            }
        }

        /// <summary>
        /// Picks the field to keep selected, refills FilteredFields from the filter, then selects
        /// that field if it is still shown, or else the first shown field, or null when none match.
        /// </summary>
        private void UpdateFilteredFields() {   
         
            var fieldToSelect = this.SelectedField;
            // Try to grab the selected field from a selected rule node first...
            var node = this.SelectedNode as SAPIDocSegmentRuleTreeViewItemViewModel;
            if ((node != null) && (node.SelectedSegment != null) && (node.SelectedSegment.UsedField != null)) {
                var nodeField = node.SelectedSegment.UsedField;
                // The lookup runs against _allFields, so the rule's field is found even if the old
                // filter hid it.
                fieldToSelect = this._allFields.FirstOrDefault(field => nodeField.NamesMatch(field));
            }
            if (String.IsNullOrWhiteSpace(this._itemFilter)) {
                // Check to see if we have everything in the collection.
                // If we don't, then refresh the collection..
                if (this.FilteredFields.Count != this._allFields.Count) {
                    this.FilteredFields.Clear();
                    this.FilteredFields.AddRange(this._allFields);
                }
            }
            else {
                this.FilteredFields.Clear();
                this.FilteredFields.AddRange(this._allFields.Where(field => this.FieldMatchesFilter(field)));
            }

            if ((fieldToSelect == null) || !this.FilteredFields.Contains(fieldToSelect)) {
                this.SelectedField = this.FilteredFields.FirstOrDefault();     
            }
            else {
                this.SelectedField = fieldToSelect;
            }
        }

        /// <summary>
        /// A field matches if the filter text appears in its name, description, segment name or
        /// alias; an empty filter matches all.
        /// </summary>
        private bool FieldMatchesFilter(SAPIDocFieldViewModel field) {
            if (String.IsNullOrWhiteSpace(this._itemFilter)) {
                return true;
            }
            return this.StringContainsItemFilter(field.Name) || this.StringContainsItemFilter(field.Description) || this.StringContainsItemFilter(field.SegmentName) || this.StringContainsItemFilter(field.Alias);
        }

        /// <summary>
        /// Does a case-insensitive substring search using the current culture, e.g. filter "mat"
        /// matches "MATNR"; null or empty text never matches.
        /// </summary>
        private bool StringContainsItemFilter(string toTest) {
            if (String.IsNullOrEmpty(toTest)) {
                return false;
            }
            const CompareOptions options = CompareOptions.IgnoreCase;
            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(toTest, this._itemFilter, options) > -1;
        }

        #endregion // Methods

    }

}
