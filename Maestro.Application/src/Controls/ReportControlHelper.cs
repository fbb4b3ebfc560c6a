using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AxXtremeReportControl;
using XtremeReportControl;
using Maestro.Application.Drawing;

namespace Maestro.Application.Controls
{
    /// <summary>
    /// The menus and grouping a pane's report control shares with the others: field and view menus,
    /// group by a column, expand/collapse, the selection as the records' tags (of type T).
    /// </summary>
    public class ReportControlHelper<T>
    {
        private readonly AxReportControl _report;
        private ContextMenuStrip _contextMenu;
        private Point _menuPoint;

        public ReportControlHelper(AxReportControl report)
        {
            _report = report;
        }

        /// <summary>
        /// The tags of the selected records (group headings left out).
        /// </summary>
        public List<T> Selection
        {
            get
            {
                List<T> selection = new List<T>();
                foreach (ReportRow row in _report.SelectedRows)
                    if (!row.GroupRow && row.Record.Tag is T)
                        selection.Add((T)row.Record.Tag);
                return selection;
            }
        }

        public void AddIcon(int iconID)
        {
            _report.Icons.Images.Add(iconID.ToString(), ImageManager.GetMenuImage(iconID));
        }

        public void AttachContextMenu(ContextMenuStrip menu)
        {
            _contextMenu = menu;
            _report.ContextMenuStrip = menu;
            menu.Opening += (sender, e) => _menuPoint = _report.PointToClient(Control.MousePosition);
        }

        public void ShowContextMenu(Point screenLocation)
        {
            _menuPoint = _report.PointToClient(screenLocation);
            _contextMenu.Show(screenLocation);
        }

        /// <summary>
        /// The menu was opened over no row (the pane's empty area or its header).
        /// </summary>
        public bool IsPaneContextMenu()
        {
            return RowAtMenuPoint() == null;
        }

        public bool IsGroupContextMenu()
        {
            ReportRow row = RowAtMenuPoint();
            return row != null && row.GroupRow;
        }

        private ReportRow RowAtMenuPoint()
        {
            return _report.HitTest(_menuPoint);
        }

        public void InitializeFieldsMenu(ToolStripMenuItem menu, string caption)
        {
            menu.Text = caption;
            foreach (ReportColumn column in _report.Columns)
            {
                ReportColumn field = column;
                ToolStripMenuItem item = new ToolStripMenuItem(field.Caption);
                item.Enabled = field.AllowRemove;
                item.Click += (sender, e) => { field.Visible = !field.Visible; _report.Populate(); };
                menu.DropDownItems.Add(item);
            }
            menu.DropDownOpening += (sender, e) =>
            {
                for (int i = 0; i < _report.Columns.Count; i++)
                    ((ToolStripMenuItem)menu.DropDownItems[i]).Checked = _report.Columns[i].Visible;
            };
        }

        /// <summary>
        /// The view menu shows the group box and puts every column back.
        /// </summary>
        public void InitializeViewMenu(ToolStripMenuItem menu)
        {
            ToolStripMenuItem groupBox = new ToolStripMenuItem("Group Box");
            groupBox.Click += (sender, e) => _report.ShowGroupBox = !_report.ShowGroupBox;
            ToolStripMenuItem reset = new ToolStripMenuItem("Show All Fields");
            reset.Click += (sender, e) =>
            {
                foreach (ReportColumn column in _report.Columns)
                    column.Visible = true;
                _report.Populate();
            };
            menu.DropDownItems.Add(groupBox);
            menu.DropDownItems.Add(reset);
        }

        public void UpdateViewMenu(ToolStripMenuItem menu)
        {
            ((ToolStripMenuItem)menu.DropDownItems[0]).Checked = _report.ShowGroupBox;
        }

        /// <summary>
        /// Groups by the given columns' item indexes; none ungroups.
        /// </summary>
        public void GroupBy(params int[] itemIndexes)
        {
            _report.GroupsOrder.DeleteAll();
            foreach (int index in itemIndexes)
                _report.GroupsOrder.Add(_report.Columns.Find(index));
            _report.Populate();
        }

        public bool ExpandAllGroupsAllowed()
        {
            return _report.GroupsOrder.Count > 0;
        }

        public bool CollapseAllGroupsAllowed()
        {
            return _report.GroupsOrder.Count > 0;
        }

        public void ExpandAllGroups()
        {
            foreach (ReportRow row in _report.Rows)
                if (row.GroupRow)
                    row.Expanded = true;
        }

        public void CollapseAllGroups()
        {
            foreach (ReportRow row in _report.Rows)
                if (row.GroupRow)
                    row.Expanded = false;
        }

        public void DoPropExchange(PropExchange propExchange)
        {
            _report.DoPropExchange(propExchange);
        }
    }
}
