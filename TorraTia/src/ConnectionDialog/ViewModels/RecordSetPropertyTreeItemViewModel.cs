/*
 * A tree item that carries a record set and a page type, along with the display name, parent and
 * lazy-load flag that it hands on to the base tree item.
 */
using TorraTia.Components.ViewModels;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Model;

namespace TorraTia.ConnectionDialog.ViewModels
{
    internal class RecordSetPropertyTreeItemViewModel : TreeViewItemViewModel
    {
        public RecordSetPageType PageType { get; set; }

        public RecordSetDescriptor RecordSet { get; set; }

        public RecordSetPropertyTreeItemViewModel(RecordSetPageType propertyType, RecordSetDescriptor recordSet, string displayName, TreeViewItemViewModel parent, bool lazyLoadChildren = false)
            : base(displayName, parent, lazyLoadChildren)
        {
            this.PageType = propertyType;
            this.RecordSet = recordSet;
        }
    }
}
