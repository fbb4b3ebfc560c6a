using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.Properties;
using TorraTia.Wizard.Model;
using Seagull.Data.SAPIDocFileClient;
using Seagull.Wpf.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace TorraTia.Wizard.Components.ViewModels
{
    /// <summary>
    /// Tree node for one SAP IDoc segment group; its GroupTypes list mixes the AND/OR operators
    /// with command entries that are published as dialog messages instead of being selected.
    /// </summary>
    internal class SAPIDocSegmentGroupTreeViewItemViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// Gets the enclosed multiline rule.
        /// </summary>
        /// <value>
        /// The multiline rule.
        /// </value>
        public MultilineRule GroupRule { get; set; }

        private IEventAggregator _eventPublisher;
        private string _isSelectedPropertyName;
        private bool _isInitialized;

        /// <summary>
        /// Maps command options to dialog message types; AND and OR are absent, so SendNodeCommand
        /// ignores them.
        /// </summary>
        private static Dictionary<SegmentNodeGrouping, SAPIDocSegmentRulesDialogMessageType> CommandMappings =
            new Dictionary<SegmentNodeGrouping, SAPIDocSegmentRulesDialogMessageType>();

        private OptionViewModel<SegmentNodeGrouping> _selectedGroupType;
        private string _selectedGroupTypeName;

        /// <summary>
        /// Gets the group types available for this node. A group node will have
        /// operators such as AND and OR attached. A rule will conversely have no
        /// operators available but only commands to group or ungroup.
        /// </summary>
        /// <value>
        /// The collection of sub types available as well as commands such as new group, group...
        /// </value>
        public ReadOnlyCollection<OptionViewModel<SegmentNodeGrouping>> GroupTypes { get; private set; }

        /// <summary>
        /// Gets or sets the selected group type which in the default implementation is set
        /// during or set after the view has been activated.
        /// </summary>
        /// <value>
        /// The selected group type.
        /// </value>
        public OptionViewModel<SegmentNodeGrouping> SelectedGroupType
        {
            get
            {
                return _selectedGroupType;
            }
            set
            {
                // we never want to mark the command item as selected
                if (value == null || value.OptionValue == SegmentNodeGrouping.NewGroup)
                {
                    return;
                }

                // Stops here when the value is unchanged, so selecting the current operator again
                // leaves IsSelected and CombineWith alone.
                if (!SetProperty(ref _selectedGroupType, value, () => SelectedGroupType))
                {
                    return;
                }

                _selectedGroupType.IsSelected = true;

                SelectedGroupTypeName = _selectedGroupType.DisplayName;

                // Options other than AND and OR still become the selection but leave CombineWith
                // unchanged.
                if (_selectedGroupType.OptionValue == SegmentNodeGrouping.AndOption)
                {
                    GroupRule.CombineWith = MultilineRule.CombiningOperator.AND;
                }
                else if (_selectedGroupType.OptionValue == SegmentNodeGrouping.OrOption)
                {
                    GroupRule.CombineWith = MultilineRule.CombiningOperator.OR;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected group type.
        /// </summary>
        /// <value>
        /// The name of the selected group type.
        /// </value>
        public string SelectedGroupTypeName
        {
            get
            {
                return _selectedGroupTypeName;
            }
            set
            {
                SetProperty(ref _selectedGroupTypeName, value, () => SelectedGroupTypeName);
            }
        }

        /// <summary>
        /// The node of groupRule under parent, named name; its commands go out through eventPublisher.
        /// </summary>
        public SAPIDocSegmentGroupTreeViewItemViewModel(MultilineRule groupRule, string name, TreeViewItemViewModel parent, IEventAggregator eventPublisher)
            : base(name, parent)
        {
            GroupRule = groupRule;
            _eventPublisher = eventPublisher;
            _isSelectedPropertyName = "IsSelected";
            IsExpanded = true;
            CreateGroupTypes();
            var combining = groupRule.CombineWith == MultilineRule.CombiningOperator.OR ? SegmentNodeGrouping.OrOption : SegmentNodeGrouping.AndOption;
            SelectedGroupType = GroupTypes.First(option => option.OptionValue == combining);
            _isInitialized = true;
        }

        static SAPIDocSegmentGroupTreeViewItemViewModel()
        {
            CommandMappings.Add(SegmentNodeGrouping.ClearAll,
                SAPIDocSegmentRulesDialogMessageType.ClearAll);

            CommandMappings.Add(SegmentNodeGrouping.NewGroup,
                SAPIDocSegmentRulesDialogMessageType.NewGroup);

            CommandMappings.Add(SegmentNodeGrouping.NewRule,
                SAPIDocSegmentRulesDialogMessageType.NewRule);

            CommandMappings.Add(SegmentNodeGrouping.RemoveGroup,
                SAPIDocSegmentRulesDialogMessageType.RemoveGroup);
        }

        private void OnGroupTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores changes until the node is initialized, so IsSelected values set while the
            // list is being built send no commands.
            if (!_isInitialized)
            {
                return;
            }

            var group = sender as OptionViewModel<SegmentNodeGrouping>;

            // Only a change to IsSelected that turns an option on is acted on; turning one off
            // does nothing.
            if (group == null ||
                !group.IsSelected ||
                e.PropertyName != _isSelectedPropertyName)
            {
                return;
            }

            switch (group.OptionValue)
            {
                case SegmentNodeGrouping.AndOption:
                case SegmentNodeGrouping.OrOption:
                    // disable our boolean operands of the same group as are mutually exclusive
                    foreach (var gvm in GroupTypes.ToList())
                    {
                        if (gvm == group) continue;

                        // mute the notification while we are setting the logical operators
                        // otherwise once a single property is set the view becomes confused
                        // because there is suddenly multiple selected - in our case it's impossible
                        // to have both operators selected at the same time.
                        gvm.IsNotifying = false;
                        // Notifications are off here, so this clearing does not re-enter this
                        // handler for the sibling.
                        gvm.IsSelected = false;
                        gvm.IsNotifying = true;
                    }

                    SelectedGroupType = group;
                    break;

                // Commands act like buttons: the message is published and the option is turned off
                // again, so clicking it later raises a new change.
                default:
                    SendNodeCommand(group.OptionValue);
                    group.IsSelected = false;
                    break;
            }
        }

        private void SendNodeCommand(SegmentNodeGrouping option)
        {
            // Without a publisher, or for an unmapped option, the command is dropped silently.
            if (_eventPublisher == null ||
                !CommandMappings.ContainsKey(option))
            {
                return;
            }

            var type = CommandMappings[option];

            var message = new SAPIDocSegmentRulesDialogMessage(this, type);

            _eventPublisher.Publish(message);
        }

        private void CreateGroupTypes()
        {
            var gTypes = new List<OptionViewModel<SegmentNodeGrouping>>()
            {
                new OptionViewModel<SegmentNodeGrouping>(Resources.AndText, SegmentNodeGrouping.AndOption, true),
                new OptionViewModel<SegmentNodeGrouping>(Resources.OrText, SegmentNodeGrouping.OrOption, true),
                new OptionViewModel<SegmentNodeGrouping>(Resources.NewRuleText, SegmentNodeGrouping.NewRule, true),
                new OptionViewModel<SegmentNodeGrouping>(Resources.NewGroupText, SegmentNodeGrouping.NewGroup, true)
            };

            // A child group gets Delete; the root gets Clear All instead, so a node never offers
            // both.
            if (HasParent)
            {
                gTypes.Add(new OptionViewModel<SegmentNodeGrouping>(Resources.DeleteGroupText, SegmentNodeGrouping.RemoveGroup, true));
            }
            else
            {
                //
                // you cannot remove the top level group but you can clear it
                // it's actually a little more complicated though - because
                // after we clear it, we will create a new top-level node
                // and cannot support both delete and clear on that one
                // (based on the current model design and UI considerations)
                //
                gTypes.Add(new OptionViewModel<SegmentNodeGrouping>(Resources.ClearAllText, SegmentNodeGrouping.ClearAll, true));
            }

            // Every option reports to the same handler, which decides by OptionValue whether it is
            // an operator or a command.
            gTypes.ForEach(
                item =>
                {
                    item.PropertyChanged += OnGroupTypePropertyChanged;
                });

            GroupTypes = new ReadOnlyCollection<OptionViewModel<SegmentNodeGrouping>>(gTypes);
        }
    }
}
