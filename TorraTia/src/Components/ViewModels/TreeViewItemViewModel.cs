using System;
using System.Collections.ObjectModel;
using Seagull.Wpf.Mvvm;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// A node of a tree view: its name, parent and children, and its selected and expanded state. A node whose
    /// children load lazily holds one placeholder child until it is first expanded, then LoadChildren fills it.
    /// </summary>
    public class TreeViewItemViewModel : PropertyNotifierBase
    {
        private static readonly TreeViewItemViewModel Placeholder = new TreeViewItemViewModel();

        private string _displayName;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isVisible = true;

        protected TreeViewItemViewModel()
        {
            Children = new ObservableCollection<TreeViewItemViewModel>();
            CanCollapse = true;
        }

        public TreeViewItemViewModel(string displayName, TreeViewItemViewModel parent, bool lazyLoadChildren = false) : this()
        {
            _displayName = displayName;
            Parent = parent;
            if (lazyLoadChildren)
            {
                Children.Add(Placeholder);
            }
        }

        public ObservableCollection<TreeViewItemViewModel> Children { get; private set; }

        public TreeViewItemViewModel Parent { get; set; }

        public bool HasParent
        {
            get { return Parent != null; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value, () => IsVisible); }
        }

        /// <summary>
        /// False for a node that stays expanded.
        /// </summary>
        public bool CanCollapse { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value, () => DisplayName); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, () => IsSelected); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (!value && !CanCollapse)
                {
                    return;
                }
                if (SetProperty(ref _isExpanded, value, () => IsExpanded) && value && Children.Remove(Placeholder))
                {
                    LoadChildren();
                }
            }
        }

        /// <summary>
        /// Fills Children of a lazily loaded node when it is first expanded.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }

        /// <summary>
        /// Visits node and its descendants depth first until visit returns true; returns that node (null when none).
        /// </summary>
        public static TreeViewItemViewModel WalkUntil(TreeViewItemViewModel node, Func<TreeViewItemViewModel, bool> visit)
        {
            if (node == null || node == Placeholder)
            {
                return null;
            }
            if (visit(node))
            {
                return node;
            }
            foreach (var child in node.Children)
            {
                var found = WalkUntil(child, visit);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }
}
