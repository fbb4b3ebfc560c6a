// Stand-in for DevExpress.XtraGrid.Views.Grid.GridView (DevExpress WinForms grid, not served): the table view of a
// GridControl. Row handles are the positions of the shown rows (after the find filter and sorting), each mapped to
// its data-source row index; selection and focus follow the data rows. It draws on a DataGridView in virtual mode.
// Grouped columns order the rows first; this stand-in draws no group rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.Win32;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode
    {
        RowSelect,
        CheckBoxRowSelect
    }

    public enum DrawFocusRectStyle
    {
        RowFocus
    }

    /// <summary>Options whose change lays the view out again.</summary>
    public abstract class ViewOptions
    {
        internal GridView View { get; set; }

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            View?.LayoutChanged();
        }
    }

    public class GridOptionsView : ViewOptions
    {
        private bool _columnAutoWidth = true;
        private bool _showColumnHeaders = true;
        private bool _showIndicator = true;
        private bool _evenRow;
        private bool _oddRow;

        public bool ColumnAutoWidth { get => _columnAutoWidth; set => Set(ref _columnAutoWidth, value); }
        public bool ShowColumnHeaders { get => _showColumnHeaders; set => Set(ref _showColumnHeaders, value); }
        public bool ShowIndicator { get => _showIndicator; set => Set(ref _showIndicator, value); }
        public bool EnableAppearanceEvenRow { get => _evenRow; set => Set(ref _evenRow, value); }
        public bool EnableAppearanceOddRow { get => _oddRow; set => Set(ref _oddRow, value); }
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
    }

    public class GridOptionsCustomization : ViewOptions
    {
        private bool _allowColumnResizing = true;

        public bool AllowColumnResizing { get => _allowColumnResizing; set => Set(ref _allowColumnResizing, value); }
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
    }

    public class GridOptionsSelection : ViewOptions
    {
        private bool _multiSelect;
        private GridMultiSelectMode _multiSelectMode;

        public bool MultiSelect { get => _multiSelect; set => Set(ref _multiSelect, value); }
        public GridMultiSelectMode MultiSelectMode { get => _multiSelectMode; set => Set(ref _multiSelectMode, value); }
        public int CheckBoxSelectorColumnWidth { get; set; } = 24;
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class ColumnViewOptionsFind
    {
        public bool AllowFindPanel { get; set; } = true;
        public bool AlwaysVisible { get; set; }
    }

    public class GridOptionsMenu
    {
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public class GridOptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowDeleteRows { get; set; } = DefaultBoolean.Default;
        public bool AutoPopulateColumns { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject FilterPanel { get; } = new AppearanceObject();
        public AppearanceObject GroupRow { get; } = new AppearanceObject();
        public AppearanceObject GroupPanel { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    public class GridColumnSortInfoCollection
    {
        private readonly GridView _view;

        internal GridColumnSortInfoCollection(GridView view)
        {
            _view = view;
        }

        public void ClearSorting()
        {
            foreach (GridColumn column in _view.Columns.Where(c => c.SortOrder != ColumnSortOrder.None).ToList())
            {
                column.SortOrder = ColumnSortOrder.None;
            }
        }
    }

    public class IndicatorObjectInfoArgs
    {
        public string DisplayText { get; set; }
        public int ImageIndex { get; set; }
    }

    public class RowIndicatorCustomDrawEventArgs : EventArgs
    {
        public RowIndicatorCustomDrawEventArgs(int rowHandle, IndicatorObjectInfoArgs info)
        {
            RowHandle = rowHandle;
            Info = info;
        }

        public int RowHandle { get; private set; }
        public IndicatorObjectInfoArgs Info { get; private set; }
    }

    public class GridView : BaseView
    {
        private readonly List<int> _rows = new List<int>();
        private readonly HashSet<int> _selected = new HashSet<int>();
        private int _focused = -1;
        private int _indicatorWidth = -1;
        private string _findText = string.Empty;
        private int _editorRow;
        private GridColumn _editorColumn;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsView.View = OptionsCustomization.View = OptionsSelection.View = this;
            SortInfo = new GridColumnSortInfoCollection(this);
        }

        public GridColumnCollection Columns { get; private set; }
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridColumnSortInfoCollection SortInfo { get; private set; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public GridColumn FocusedColumn { get; set; }
        public BaseEdit ActiveEditor { get; private set; }

        /// <summary>The width of the row indicator; -1 for the default.</summary>
        public int IndicatorWidth
        {
            get { return _indicatorWidth; }
            set { _indicatorWidth = value; LayoutChanged(); }
        }

        public int DataRowCount => _rows.Count;

        public IList<GridColumn> GroupedColumns => Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();

        public event SelectionChangedEventHandler SelectionChanged;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event EventHandler<CustomColumnDataEventArgs> CustomUnboundColumnData;
        public event EventHandler<RowIndicatorCustomDrawEventArgs> CustomDrawRowIndicator;
        public event EventHandler ShownEditor;
        public event EventHandler TopRowChanged;

        private GridTable Grid => GridControl?.Table;

        private DataTable Table => GridControl?.BoundTable;

        private bool IsDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < _rows.Count;

        // ---- data and layout

        /// <summary>The data source was replaced: selection and focus start again on the first row.</summary>
        internal void DataChanged()
        {
            HideEditor();
            _selected.Clear();
            _focused = -1;
            if (OptionsBehavior.AutoPopulateColumns && Columns.Count == 0)
            {
                PopulateColumns();
            }
            RefreshData();
            if (_rows.Count > 0)
            {
                FocusedRowHandle = 0;
            }
        }

        /// <summary>Replaces the columns with one shown column per field of the data source.</summary>
        public void PopulateColumns()
        {
            Columns.Clear();
            if (Table != null)
            {
                foreach (DataColumn column in Table.Columns)
                {
                    Columns.AddField(column.ColumnName).Visible = true;
                }
            }
        }

        /// <summary>Rebuilds the shown rows: the data rows the find text matches, ordered by grouped then sorted columns.</summary>
        public void RefreshData()
        {
            _rows.Clear();
            DataTable table = Table;
            if (table != null)
            {
                List<GridColumn> shown = ShownColumns();
                IEnumerable<int> rows = Enumerable.Range(0, table.Rows.Count).Where(i => _findText.Length == 0 ||
                    shown.Any(c => Convert.ToString(GetListValue(i, c)).IndexOf(_findText, StringComparison.CurrentCultureIgnoreCase) >= 0));
                IEnumerable<GridColumn> keys = GroupedColumns.Concat(Columns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex));
                foreach (GridColumn key in keys)
                {
                    Comparison<int> compare = (a, b) => CompareValues(GetListValue(a, key), GetListValue(b, key)) * (key.SortOrder == ColumnSortOrder.Descending ? -1 : 1);
                    IOrderedEnumerable<int> ordered = rows as IOrderedEnumerable<int>;
                    rows = ordered == null ? rows.OrderBy(i => i, Comparer<int>.Create(compare)) : ordered.ThenBy(i => i, Comparer<int>.Create(compare));
                }
                _rows.AddRange(rows);
            }
            LayoutChanged();
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a.GetType() == b.GetType() && a is IComparable comparable)
            {
                return comparable.CompareTo(b);
            }
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }

        private List<GridColumn> ShownColumns()
        {
            return Columns.Where(c => c.Visible).OrderBy(c => c.Fixed == FixedStyle.Left ? 0 : 1).ThenBy(c => c.VisibleIndex).ToList();
        }

        internal void ApplyFindFilter(string text)
        {
            _findText = text ?? string.Empty;
            RefreshData();
        }

        /// <summary>Lays the DataGridView out from the columns and options.</summary>
        internal override void LayoutChanged()
        {
            GridTable grid = Grid;
            if (grid == null || Initializing)
            {
                return;
            }
            HideEditor();
            grid.Columns.Clear();
            if (OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect)
            {
                grid.Columns.Add(new DataGridViewCheckBoxColumn { Width = OptionsSelection.CheckBoxSelectorColumnWidth, Frozen = true, ReadOnly = true });
            }
            foreach (GridColumn column in ShownColumns())
            {
                DataGridViewColumn shown = new DataGridViewTextBoxColumn { HeaderText = column.Caption, Width = column.Width, Tag = column, ReadOnly = true };
                shown.SortMode = DataGridViewColumnSortMode.Programmatic;
                shown.HeaderCell.SortGlyphDirection = column.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : column.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
                shown.DefaultCellStyle.Alignment = column.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Center ? DataGridViewContentAlignment.MiddleCenter :
                    column.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
                shown.Frozen = column.Fixed == FixedStyle.Left;
                shown.AutoSizeMode = OptionsView.ColumnAutoWidth && !shown.Frozen ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
                grid.Columns.Add(shown);
            }
            grid.RowCount = grid.Columns.Count > 0 ? _rows.Count : 0;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            grid.RowHeadersWidth = Math.Max(_indicatorWidth, 24);
            grid.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
            grid.AllowUserToResizeColumns = OptionsCustomization.AllowColumnResizing;
            grid.ColumnHeadersDefaultCellStyle.Font = Appearance.HeaderPanel.Font;
            ScrollTo(FocusedRowHandle);
            GridControl.EmbeddedNavigator.UpdatePosition(FocusedRowHandle, _rows.Count);
            grid.Invalidate();
        }

        // ---- rows, values and focus

        public int GetRowHandle(int dataSourceRowIndex)
        {
            int handle = _rows.IndexOf(dataSourceRowIndex);
            return handle >= 0 ? handle : GridControl.InvalidRowHandle;
        }

        public int GetDataSourceRowIndex(int rowHandle)
        {
            return IsDataRow(rowHandle) ? _rows[rowHandle] : GridControl.InvalidRowHandle;
        }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            return IsDataRow(rowHandle) ? GetListValue(_rows[rowHandle], column) : null;
        }

        /// <summary>A bound column reads the data row; an unbound one asks the CustomUnboundColumnData handlers.</summary>
        private object GetListValue(int dataSourceRowIndex, GridColumn column)
        {
            DataTable table = Table;
            if (column.UnboundType == UnboundColumnType.Bound && table != null && table.Columns.Contains(column.FieldName))
            {
                object value = table.Rows[dataSourceRowIndex][column.FieldName];
                return value == DBNull.Value ? null : value;
            }
            CustomColumnDataEventArgs e = new CustomColumnDataEventArgs(column, dataSourceRowIndex, null, true);
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }

        private void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            if (!IsDataRow(rowHandle))
            {
                return;
            }
            if (column.UnboundType == UnboundColumnType.Bound)
            {
                Table.Rows[_rows[rowHandle]][column.FieldName] = value ?? DBNull.Value;
            }
            else
            {
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, _rows[rowHandle], value, false));
            }
            RefreshRow(rowHandle);
        }

        public void RefreshRow(int rowHandle)
        {
            if (IsDataRow(rowHandle) && Grid != null && rowHandle < Grid.RowCount)
            {
                Grid.InvalidateRow(rowHandle);
            }
        }

        public void RefreshRowCell(int rowHandle, GridColumn column)
        {
            RefreshRow(rowHandle);
        }

        /// <summary>A handle that is not a shown row (other than InvalidRowHandle) is ignored.</summary>
        public int FocusedRowHandle
        {
            get { return _focused >= 0 ? GetRowHandle(_focused) : GridControl.InvalidRowHandle; }
            set
            {
                int previous = FocusedRowHandle;
                if (value == previous || (!IsDataRow(value) && value != GridControl.InvalidRowHandle))
                {
                    return;
                }
                HideEditor();
                _focused = IsDataRow(value) ? _rows[value] : -1;
                ScrollTo(value);
                Grid?.Invalidate();
                GridControl?.EmbeddedNavigator.UpdatePosition(value, _rows.Count);
                FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, value));
            }
        }

        private void ScrollTo(int rowHandle)
        {
            GridTable grid = Grid;
            if (grid != null && IsDataRow(rowHandle) && rowHandle < grid.RowCount && grid.DisplayedRowCount(false) > 0 &&
                (rowHandle < grid.FirstDisplayedScrollingRowIndex || rowHandle >= grid.FirstDisplayedScrollingRowIndex + grid.DisplayedRowCount(false)))
            {
                TopRowIndex = rowHandle;
            }
        }

        public int TopRowIndex
        {
            get { return Grid != null && Grid.RowCount > 0 ? Math.Max(0, Grid.FirstDisplayedScrollingRowIndex) : 0; }
            set
            {
                int top = Math.Max(0, Math.Min(value, _rows.Count - 1));
                if (Grid != null && top < Grid.RowCount && top != TopRowIndex)
                {
                    Grid.FirstDisplayedScrollingRowIndex = top;
                    OnTopRowChanged();
                }
            }
        }

        internal void OnTopRowChanged()
        {
            TopRowChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetVisibleIndex(int rowHandle) => IsDataRow(rowHandle) ? rowHandle : -1;

        public int GetVisibleRowHandle(int visibleIndex) => IsDataRow(visibleIndex) ? visibleIndex : GridControl.InvalidRowHandle;

        /// <summary>The last row has no next row: it is returned itself (and the first for the previous).</summary>
        public int GetNextVisibleRow(int visibleIndex) => visibleIndex + 1 < _rows.Count ? visibleIndex + 1 : visibleIndex;

        public int GetPrevVisibleRow(int visibleIndex) => visibleIndex > 0 ? visibleIndex - 1 : visibleIndex;

        /// <summary>Data rows sit below every group level; there are no group rows to expand or collapse.</summary>
        public int GetRowLevel(int rowHandle) => GroupedColumns.Count;

        public bool GetRowExpanded(int rowHandle) => false;

        public void ExpandGroupRow(int rowHandle)
        {
        }

        public void CollapseGroupRow(int rowHandle)
        {
        }

        // ---- selection

        /// <summary>Without MultiSelect the focused row is the selection.</summary>
        public int[] GetSelectedRows()
        {
            if (!OptionsSelection.MultiSelect)
            {
                return IsDataRow(FocusedRowHandle) ? new[] { FocusedRowHandle } : new int[0];
            }
            return _selected.Select(GetRowHandle).Where(IsDataRow).OrderBy(h => h).ToArray();
        }

        public bool IsRowSelected(int rowHandle)
        {
            return IsDataRow(rowHandle) && (OptionsSelection.MultiSelect ? _selected.Contains(_rows[rowHandle]) : rowHandle == FocusedRowHandle);
        }

        public void SelectRow(int rowHandle)
        {
            if (OptionsSelection.MultiSelect && IsDataRow(rowHandle) && _selected.Add(_rows[rowHandle]))
            {
                OnSelectionChanged(CollectionChangeAction.Add, rowHandle);
            }
        }

        public void UnselectRow(int rowHandle)
        {
            if (IsDataRow(rowHandle) && _selected.Remove(_rows[rowHandle]))
            {
                OnSelectionChanged(CollectionChangeAction.Remove, rowHandle);
            }
        }

        /// <summary>Selects the rows between the two handles; a handle outside the rows counts as the nearest end.</summary>
        public void SelectRange(int startRowHandle, int endRowHandle)
        {
            if (!OptionsSelection.MultiSelect || _rows.Count == 0)
            {
                return;
            }
            int start = Math.Max(0, Math.Min(startRowHandle, _rows.Count - 1));
            int end = Math.Max(0, Math.Min(endRowHandle, _rows.Count - 1));
            bool changed = false;
            for (int i = Math.Min(start, end); i <= Math.Max(start, end); i++)
            {
                changed |= _selected.Add(_rows[i]);
            }
            if (changed)
            {
                OnSelectionChanged(CollectionChangeAction.Refresh, GridControl.InvalidRowHandle);
            }
        }

        public void SelectAll()
        {
            SelectRange(0, _rows.Count - 1);
        }

        public void ClearSelection()
        {
            if (_selected.Count > 0)
            {
                _selected.Clear();
                OnSelectionChanged(CollectionChangeAction.Refresh, GridControl.InvalidRowHandle);
            }
        }

        private void OnSelectionChanged(CollectionChangeAction action, int rowHandle)
        {
            Grid?.Invalidate();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(action, rowHandle));
        }

        // ---- editor, find panel, hit test, layout persistence

        /// <summary>Opens the focused cell's spin editor, when its column has one.</summary>
        public void ShowEditor()
        {
            HideEditor();
            int rowHandle = FocusedRowHandle;
            GridColumn column = FocusedColumn;
            DataGridViewColumn shown = Grid?.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Tag == column);
            if (shown == null || !IsDataRow(rowHandle) || !(column.ColumnEdit is RepositoryItemSpinEdit item))
            {
                return;
            }
            SpinEdit editor = new SpinEdit(item) { Bounds = Grid.GetCellDisplayRectangle(shown.Index, rowHandle, false) };
            editor.EditValue = GetRowCellValue(rowHandle, column) ?? 0m;
            _editorRow = _rows[rowHandle];
            _editorColumn = column;
            ActiveEditor = editor;
            Grid.Controls.Add(editor);
            editor.Leave += (s, e) => HideEditor();
            editor.Focus();
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Closes the editor and writes its value to the cell.</summary>
        public void HideEditor()
        {
            BaseEdit editor = ActiveEditor;
            if (editor == null)
            {
                return;
            }
            ActiveEditor = null;
            object value = editor.EditValue;
            SetRowCellValue(GetRowHandle(_editorRow), _editorColumn, _editorColumn.UnboundType == UnboundColumnType.Integer ? Convert.ToInt32(value) : value);
            editor.Parent?.Controls.Remove(editor);
            editor.Dispose();
        }

        public void ShowFindPanel()
        {
            GridControl.FindPanelVisible = OptionsFind.AllowFindPanel;
        }

        public void HideFindPanel()
        {
            GridControl.FindPanelVisible = OptionsFind.AllowFindPanel && OptionsFind.AlwaysVisible;
        }

        /// <summary>What lies under a point of the grid control.</summary>
        public GridHitInfo CalcHitInfo(Point point)
        {
            GridHitInfo info = new GridHitInfo();
            GridTable grid = Grid;
            if (grid == null)
            {
                return info;
            }
            DataGridView.HitTestInfo hit = grid.HitTest(point.X - grid.Left, point.Y - grid.Top);
            info.Column = hit.ColumnIndex >= 0 ? grid.Columns[hit.ColumnIndex].Tag as GridColumn : null;
            switch (hit.Type)
            {
            case DataGridViewHitTestType.Cell:
                info.RowHandle = hit.RowIndex;
                info.HitTest = GridHitTest.RowCell;
                break;
            case DataGridViewHitTestType.RowHeader:
                info.RowHandle = hit.RowIndex;
                info.HitTest = GridHitTest.RowIndicator;
                break;
            case DataGridViewHitTestType.ColumnHeader:
                info.HitTest = GridHitTest.Column;
                break;
            case DataGridViewHitTestType.TopLeftHeader:
                info.HitTest = GridHitTest.ColumnPanel;
                break;
            default:
                info.HitTest = grid.ColumnHeadersVisible && point.Y - grid.Top < grid.ColumnHeadersHeight ? GridHitTest.ColumnPanel : GridHitTest.EmptyRow;
                break;
            }
            return info;
        }

        public GridViewInfo GetViewInfo()
        {
            return Grid == null ? new GridViewInfo() : Grid.GetViewInfo();
        }

        /// <summary>Keeps, under a registry key, each column's place, width, sort and group, and the find panel.</summary>
        public void SaveLayoutToRegistry(string path)
        {
            XElement layout = new XElement("Layout", new XAttribute("FindPanel", GridControl.FindPanelVisible), new XAttribute("AutoFilterRow", OptionsView.ShowAutoFilterRow),
                Columns.Select(c => new XElement("Column", new XAttribute("FieldName", c.FieldName), new XAttribute("VisibleIndex", c.VisibleIndex), new XAttribute("Width", c.Width),
                    new XAttribute("SortOrder", c.SortOrder), new XAttribute("SortIndex", c.SortIndex), new XAttribute("GroupIndex", c.GroupIndex))));
            Registry.SetValue(path, "Layout", layout.ToString());
        }

        public void RestoreLayoutFromRegistry(string path)
        {
            string text = Registry.GetValue(path, "Layout", null) as string;
            if (text == null)
            {
                return;
            }
            XElement layout = XElement.Parse(text);
            foreach (XElement saved in layout.Elements("Column"))
            {
                GridColumn column = Columns.ColumnByFieldName((string)saved.Attribute("FieldName"));
                if (column != null)
                {
                    column.VisibleIndex = (int)saved.Attribute("VisibleIndex");
                    column.Width = (int)saved.Attribute("Width");
                    column.GroupIndex = (int)saved.Attribute("GroupIndex");
                    column.SortOrder = (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), (string)saved.Attribute("SortOrder"));
                    column.SortIndex = (int)saved.Attribute("SortIndex");
                }
            }
            OptionsView.ShowAutoFilterRow = (bool)layout.Attribute("AutoFilterRow");
            GridControl.FindPanelVisible = (bool)layout.Attribute("FindPanel");
        }

        // ---- what the DataGridView hands over

        internal object GetCellValue(int rowHandle, DataGridViewColumn shown)
        {
            return shown.Tag is GridColumn column ? GetRowCellValue(rowHandle, column) : IsRowSelected(rowHandle);
        }

        internal void FormatCell(int rowHandle, DataGridViewCellStyle style)
        {
            bool selected = IsRowSelected(rowHandle);
            Color back = (OptionsView.EnableAppearanceEvenRow && rowHandle % 2 == 0) || (OptionsView.EnableAppearanceOddRow && rowHandle % 2 == 1) ? SystemColors.Control : SystemColors.Window;
            style.BackColor = style.SelectionBackColor = selected ? SystemColors.Highlight : back;
            style.ForeColor = style.SelectionForeColor = selected ? SystemColors.HighlightText : SystemColors.WindowText;
            style.Font = Appearance.Row.Font;
        }

        internal IndicatorObjectInfoArgs DrawRowIndicator(int rowHandle)
        {
            RowIndicatorCustomDrawEventArgs e = new RowIndicatorCustomDrawEventArgs(rowHandle, new IndicatorObjectInfoArgs { ImageIndex = rowHandle == FocusedRowHandle ? 0 : -1 });
            CustomDrawRowIndicator?.Invoke(this, e);
            return e.Info;
        }

        /// <summary>What a press does unless a MouseDown handler took it: focus and select the row, or sort by the column.</summary>
        internal void DefaultMouseDown(MouseEventArgs e)
        {
            GridHitInfo hit = CalcHitInfo(e.Location);
            if (hit.HitTest == GridHitTest.Column && e.Button == MouseButtons.Left && OptionsCustomization.AllowSort && hit.Column != null)
            {
                ColumnSortOrder order = hit.Column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                SortInfo.ClearSorting();
                hit.Column.SortOrder = order;
                return;
            }
            if (!hit.InDataRow || e.Button != MouseButtons.Left)
            {
                return;
            }
            int previous = FocusedRowHandle;
            FocusedRowHandle = hit.RowHandle;
            FocusedColumn = hit.Column;
            if ((Control.ModifierKeys & Keys.Control) != 0 || (hit.InRowCell && hit.Column == null))
            {
                if (IsRowSelected(hit.RowHandle))
                {
                    UnselectRow(hit.RowHandle);
                }
                else
                {
                    SelectRow(hit.RowHandle);
                }
            }
            else if ((Control.ModifierKeys & Keys.Shift) != 0)
            {
                SelectRange(previous, hit.RowHandle);
            }
            else
            {
                ClearSelection();
                SelectRow(hit.RowHandle);
            }
            if (FocusedColumn?.ColumnEdit != null)
            {
                ShowEditor();
            }
        }

        /// <summary>What a key does unless a KeyDown handler took it: arrows and page keys move the focus (and the selection).</summary>
        internal void DefaultKeyDown(KeyEventArgs e)
        {
            int page = Math.Max(1, Grid.DisplayedRowCount(false));
            int target;
            switch (e.KeyCode)
            {
            case Keys.Up: target = FocusedRowHandle - 1; break;
            case Keys.Down: target = FocusedRowHandle + 1; break;
            case Keys.PageUp: target = FocusedRowHandle - page; break;
            case Keys.PageDown: target = FocusedRowHandle + page; break;
            case Keys.Home: target = 0; break;
            case Keys.End: target = _rows.Count - 1; break;
            default: return;
            }
            if (_rows.Count == 0)
            {
                return;
            }
            target = Math.Max(0, Math.Min(target, _rows.Count - 1));
            int previous = FocusedRowHandle;
            FocusedRowHandle = target;
            if (e.Shift)
            {
                SelectRange(previous, target);
            }
            else if (!e.Control)
            {
                ClearSelection();
                SelectRow(target);
            }
            e.Handled = true;
        }
    }
}
