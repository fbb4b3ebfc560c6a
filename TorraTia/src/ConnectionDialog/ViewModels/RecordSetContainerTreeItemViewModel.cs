/*
 * Tree node for a RecordSetContainer that shows the container's name (or ERROR when the container
 * is null), starts expanded and cannot be collapsed, and takes its ToString and hash code from the
 * container when one is set.
 */
using TorraTia.Model;
using TorraTia.Interfaces;
using TorraTia.Components.ViewModels;

namespace TorraTia.ConnectionDialog.ViewModels
{
    class RecordSetContainerTreeItemViewModel : TreeViewItemViewModel
    {
        public RecordSetContainer Container { get; set; }

        public RecordSetContainerTreeItemViewModel(
            RecordSetContainer container, TreeViewItemViewModel parent, bool lazyLoadChildren = false)
            : base(container == null ? "ERROR" : container.Name, parent, lazyLoadChildren)
        {
            Container = container;
            CanCollapse = false;
            IsExpanded = true;
        }

        public override string ToString()
        {
            return (Container == null) ? base.ToString() : Container.ToString();
        }

        public override int GetHashCode()
        {
            return (Container == null) ? base.GetHashCode() : Container.GetHashCode();
        }
    }
}
