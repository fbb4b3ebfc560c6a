using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using Seagull.Data;

namespace Seagull.Forms.Controls
{
    /// <summary>Applies a record picker's column settings to its grid view, and shows the view's column menu.</summary>
    public static class RecordPickerHelper
    {
        /// <summary>
        /// Each column info gets a column (added when missing) with its caption, visibility and width. Without column
        /// info, a view that has no columns yet gets one for each field of its data.
        /// </summary>
        public static void ApplyColumnPropertiesToGridView(List<RecordPickerColumnInfo> columns, DataEntryGridView gridView)
        {
            if (columns == null || columns.Count == 0)
            {
                if (gridView.Columns.Count == 0)
                {
                    gridView.PopulateColumns();
                }
                return;
            }
            foreach (RecordPickerColumnInfo info in columns)
            {
                GridColumn column = gridView.Columns.ColumnByFieldName(info.FieldName) ?? gridView.Columns.AddField(info.FieldName);
                column.Caption = string.IsNullOrEmpty(info.DisplayName) ? info.FieldName : info.DisplayName;
                column.Visible = info.Visible;
                if (info.ColumnWidth > 0)
                {
                    column.Width = info.ColumnWidth;
                }
            }
        }

        /// <summary>Sorts by the named column alone, ascending; an empty name leaves the sorting as it is.</summary>
        public static void ApplySortByColumnToGridView(string fieldName, DataEntryGridView gridView)
        {
            GridColumn column = string.IsNullOrEmpty(fieldName) ? null : gridView.Columns.ColumnByFieldName(fieldName);
            if (column != null)
            {
                gridView.SortInfo.ClearSorting();
                column.SortOrder = ColumnSortOrder.Ascending;
            }
        }

        /// <summary>Groups by the named column alone; an empty name leaves the grouping as it is.</summary>
        public static void ApplyGroupByColumnToGridView(string fieldName, DataEntryGridView gridView)
        {
            GridColumn column = string.IsNullOrEmpty(fieldName) ? null : gridView.Columns.ColumnByFieldName(fieldName);
            if (column != null)
            {
                foreach (GridColumn grouped in gridView.GroupedColumns)
                {
                    grouped.GroupIndex = -1;
                }
                column.GroupIndex = 0;
            }
        }

        /// <summary>Adds a shown column info for each field of the record set that has none.</summary>
        public static void AddColumnsForNewFields(List<RecordPickerColumnInfo> columns, RecordSet recordSet)
        {
            if (columns == null)
            {
                return;
            }
            foreach (string fieldName in recordSet.GetFieldNames().Select(f => f.ToString()))
            {
                if (!columns.Any(c => c.FieldName == fieldName))
                {
                    columns.Add(new RecordPickerColumnInfo { FieldName = fieldName });
                }
            }
        }

        /// <summary>
        /// The menu at a point of the grid: sorting by the column (when there is one and sorting is allowed), select
        /// all and unselect all (with multi-select), and refresh (when the view offers it).
        /// </summary>
        public static void ShowDataEntryGridViewColumnMenu(DataEntryGridView gridView, GridColumn column, Point location)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            if (column != null && gridView.OptionsCustomization.AllowSort)
            {
                menu.Items.Add("Sort Ascending", null, (s, e) => Sort(gridView, column, ColumnSortOrder.Ascending));
                menu.Items.Add("Sort Descending", null, (s, e) => Sort(gridView, column, ColumnSortOrder.Descending));
                menu.Items.Add("Clear Sorting", null, (s, e) => gridView.SortInfo.ClearSorting());
            }
            if (gridView.OptionsSelection.MultiSelect)
            {
                menu.Items.Add("Select All", null, (s, e) => gridView.SelectAll());
                menu.Items.Add("Unselect All", null, (s, e) => gridView.ClearSelection());
            }
            if (gridView.ShowRefreshMenuItem)
            {
                menu.Items.Add("Refresh Data", null, (s, e) => gridView.OnRefreshData());
            }
            if (menu.Items.Count > 0)
            {
                menu.Show(gridView.GridControl, location);
            }
        }

        private static void Sort(DataEntryGridView gridView, GridColumn column, ColumnSortOrder order)
        {
            gridView.SortInfo.ClearSorting();
            column.SortOrder = order;
        }
    }
}
