// Stand-in for DevExpress.XtraGrid.Columns (DevExpress WinForms grid, not served): a grid view's columns. A column
// shows a field of the data source, or an unbound value the view asks its CustomUnboundColumnData handlers for.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle
    {
        None,
        Left
    }

    public class OptionsColumn
    {
        public bool AllowMove { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
    }

    /// <summary>
    /// A column is shown when Visible; VisibleIndex orders the shown columns (-1 when hidden). Sorting is by SortIndex
    /// among the columns with a SortOrder, after the grouped columns (GroupIndex 0, 1, ...). Each change lays the view
    /// out again.
    /// </summary>
    public class GridColumn
    {
        private string _caption;
        private bool _visible;
        private int _visibleIndex = -1;
        private int _width = 75;
        private FixedStyle _fixed;
        private ColumnSortOrder _sortOrder;
        private int _sortIndex = -1;
        private int _groupIndex = -1;

        public GridView View { get; internal set; }
        public string FieldName { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public RepositoryItem ColumnEdit { get; set; }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        public string Caption
        {
            get { return string.IsNullOrEmpty(_caption) ? FieldName : _caption; }
            set { _caption = value; Changed(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value && _visibleIndex < 0)
                {
                    _visibleIndex = View == null ? 0 : View.Columns.Count(c => c.Visible);
                }
                _visible = value;
                Changed();
            }
        }

        public int VisibleIndex
        {
            get { return _visible ? _visibleIndex : -1; }
            set
            {
                _visibleIndex = value;
                _visible = value >= 0;
                Changed();
            }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        public FixedStyle Fixed
        {
            get { return _fixed; }
            set { _fixed = value; Changed(); }
        }

        public ColumnSortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                _sortOrder = value;
                if (value == ColumnSortOrder.None)
                {
                    _sortIndex = -1;
                }
                else if (_sortIndex < 0 && View != null)
                {
                    _sortIndex = View.Columns.Count(c => c._sortIndex >= 0);
                }
                View?.RefreshData();
            }
        }

        public int SortIndex
        {
            get { return _sortIndex; }
            set
            {
                _sortIndex = value;
                if (value < 0)
                {
                    _sortOrder = ColumnSortOrder.None;
                }
                else if (_sortOrder == ColumnSortOrder.None)
                {
                    _sortOrder = ColumnSortOrder.Ascending;
                }
                View?.RefreshData();
            }
        }

        public int GroupIndex
        {
            get { return _groupIndex; }
            set { _groupIndex = value; View?.RefreshData(); }
        }

        private void Changed()
        {
            View?.LayoutChanged();
        }
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> _columns = new List<GridColumn>();
        private readonly GridView _view;

        public GridColumnCollection(GridView view)
        {
            _view = view;
        }

        public int Count => _columns.Count;

        public GridColumn ColumnByFieldName(string fieldName)
        {
            return _columns.FirstOrDefault(c => c.FieldName == fieldName);
        }

        /// <summary>The new column is hidden until it is given Visible or a VisibleIndex.</summary>
        public GridColumn AddField(string fieldName)
        {
            GridColumn column = new GridColumn { FieldName = fieldName, View = _view };
            _columns.Add(column);
            _view.LayoutChanged();
            return column;
        }

        public void Remove(GridColumn column)
        {
            if (_columns.Remove(column))
            {
                column.View = null;
                _view.RefreshData();
            }
        }

        public void Clear()
        {
            _columns.ForEach(c => c.View = null);
            _columns.Clear();
            _view.RefreshData();
        }

        public IEnumerator<GridColumn> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
