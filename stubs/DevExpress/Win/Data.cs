// Stand-in for the grid types of DevExpress.Data (DevExpress data library, not served): selection-change events,
// unbound column types and sort order, as the WinForms grid stand-in raises and reads them.
using System;
using System.ComponentModel;

namespace DevExpress.Data
{
    public enum UnboundColumnType
    {
        Bound,
        Integer
    }

    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>Add or Remove name the one row handle that changed; Refresh is a bulk change.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
        {
            Action = action;
            ControllerRow = controllerRow;
        }

        public CollectionChangeAction Action { get; private set; }
        public int ControllerRow { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
