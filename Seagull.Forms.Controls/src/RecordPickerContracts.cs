using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Seagull.Data;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// A data-entry control that shows a record set for choosing the records to print. RecordSelection is the
    /// choice as a record range, such as "1-3,5" or "1...".
    /// </summary>
    public interface IRecordPicker
    {
        event EventHandler RecordSelectionChanged;
        RecordSet RecordSet { get; set; }
        string RecordSelection { get; set; }
        bool InDesignMode { get; set; }
    }

    /// <summary>A control whose layout is kept per user under the name ViewSettingId.</summary>
    public interface IPersistentViewControl
    {
        string ViewSettingId { get; set; }
        void LoadView();
        void SaveView();
    }

    /// <summary>How a record picker shows one field of its record set.</summary>
    public class RecordPickerColumnInfo
    {
        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public int ColumnWidth { get; set; }
    }

    /// <summary>Makes Enter in a control move the focus to the next control, as Tab does.</summary>
    public static class FocusController
    {
        public static void EnableTreatEnterKeyAsTab(Control control, bool enable)
        {
            control.KeyDown -= EnterAsTab;
            if (enable)
            {
                control.KeyDown += EnterAsTab;
            }
        }

        private static void EnterAsTab(object sender, KeyEventArgs e)
        {
            Control control = (Control)sender;
            if (e.KeyData == Keys.Enter && control.Parent != null)
            {
                control.Parent.SelectNextControl(control, true, true, true, true);
                e.Handled = e.SuppressKeyPress = true;
            }
        }
    }

    /// <summary>The record picker's grid control.</summary>
    public class DataEntryGridControl : DevExpress.XtraGrid.GridControl
    {
    }

    /// <summary>
    /// The record picker's grid view: it can show only the columns of the fields the document uses (FieldsInUse),
    /// and its column menu offers a refresh that raises RefreshDataEvent.
    /// </summary>
    public class DataEntryGridView : DevExpress.XtraGrid.Views.Grid.GridView
    {
        public List<string> FieldsInUse { get; set; }

        public bool ShowRefreshMenuItem { get; set; }

        public event EventHandler RefreshDataEvent;

        /// <summary>Shows every column; one hidden before keeps its place after the shown ones.</summary>
        public void ShowAllColumns()
        {
            foreach (var column in Columns)
            {
                column.Visible = true;
            }
        }

        /// <summary>Shows the columns of the fields in use and hides the others; unbound columns stay as they are.</summary>
        public void ShowOnlyUsedColumns()
        {
            foreach (var column in Columns)
            {
                if (column.UnboundType == DevExpress.Data.UnboundColumnType.Bound)
                {
                    column.Visible = FieldsInUse != null && FieldsInUse.Contains(column.FieldName);
                }
            }
        }

        internal void OnRefreshData()
        {
            RefreshDataEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
