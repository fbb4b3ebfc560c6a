// Stand-in for DevExpress.XtraGrid.GridControl (DevExpress WinForms grid, not served): the control that hosts a grid
// view. It binds a DataSet table (DataSource + DataMember) or a DataTable, and holds the view's find panel, the
// DataGridView the view draws its rows on, and the embedded navigator (first/previous/next/last and the position;
// this stand-in does not edit its data, so the navigator's edit buttons keep only their Visible setting).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;

        private object _dataSource;
        private string _dataMember;
        private GridView _mainView;
        private bool _useEmbeddedNavigator;
        private readonly Panel _findPanel = new Panel { Dock = DockStyle.Top, Height = 26, Visible = false };
        private readonly TextBox _findBox = new TextBox { Dock = DockStyle.Fill };

        public GridControl()
        {
            Table = new GridTable(this) { Dock = DockStyle.Fill };
            EmbeddedNavigator = new ControlNavigator(this) { Dock = DockStyle.Bottom, Visible = false };
            _findPanel.Controls.Add(_findBox);
            _findBox.TextChanged += (s, e) => _mainView?.ApplyFindFilter(_findBox.Text);
            Controls.Add(Table);
            Controls.Add(EmbeddedNavigator);
            Controls.Add(_findPanel);
        }

        internal GridTable Table { get; private set; }

        public ControlNavigator EmbeddedNavigator { get; private set; }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        public bool UseEmbeddedNavigator
        {
            get { return _useEmbeddedNavigator; }
            set { _useEmbeddedNavigator = value; EmbeddedNavigator.Visible = value; }
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value as GridView;
                if (value != null && value.GridControl != this)
                {
                    value.GridControl = this;
                }
            }
        }

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; _mainView?.DataChanged(); }
        }

        public string DataMember
        {
            get { return _dataMember; }
            set { _dataMember = value; _mainView?.DataChanged(); }
        }

        /// <summary>The bound table: DataMember's table of a DataSet (its first table when DataMember is empty).</summary>
        internal DataTable BoundTable
        {
            get
            {
                DataSet dataSet = _dataSource as DataSet;
                if (dataSet == null)
                {
                    return _dataSource as DataTable;
                }
                if (!string.IsNullOrEmpty(_dataMember))
                {
                    return dataSet.Tables[_dataMember];
                }
                return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
        }

        internal bool FindPanelVisible
        {
            get { return _findPanel.Visible; }
            set { _findPanel.Visible = value; }
        }

        /// <summary>Binds and lays out the view now rather than when the control is first shown.</summary>
        public void ForceInitialize()
        {
            _mainView?.RefreshData();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            _mainView?.LayoutChanged();
        }
    }

    public class UserLookAndFeel
    {
        public string SkinName { get; set; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
    }

    public class NavigatorButton
    {
        public bool Visible { get; set; } = true;
    }

    public class NavigatorButtons
    {
        public NavigatorButton Append { get; } = new NavigatorButton();
        public NavigatorButton CancelEdit { get; } = new NavigatorButton();
        public NavigatorButton Edit { get; } = new NavigatorButton();
        public NavigatorButton EndEdit { get; } = new NavigatorButton();
        public NavigatorButton Remove { get; } = new NavigatorButton();
    }

    /// <summary>Moves the focused row and shows "Record n of m". Appearance is the bar itself (its Font).</summary>
    public class ControlNavigator : ToolStrip
    {
        private readonly GridControl _grid;
        private readonly ToolStripLabel _position = new ToolStripLabel();

        public ControlNavigator(GridControl grid)
        {
            _grid = grid;
            GripStyle = ToolStripGripStyle.Hidden;
            Items.Add("|<", null, (s, e) => Move(v => 0));
            Items.Add("<", null, (s, e) => Move(v => v.GetPrevVisibleRow(v.GetVisibleIndex(v.FocusedRowHandle))));
            Items.Add(">", null, (s, e) => Move(v => v.GetNextVisibleRow(v.GetVisibleIndex(v.FocusedRowHandle))));
            Items.Add(">|", null, (s, e) => Move(v => v.DataRowCount - 1));
            Items.Add(_position);
        }

        public NavigatorButtons Buttons { get; } = new NavigatorButtons();

        public ControlNavigator Appearance => this;

        internal void UpdatePosition(int focusedRowHandle, int rowCount)
        {
            _position.Text = "Record " + (focusedRowHandle >= 0 ? focusedRowHandle + 1 : 0) + " of " + rowCount;
        }

        private void Move(Func<GridView, int> visibleIndex)
        {
            GridView view = _grid.MainView as GridView;
            if (view != null)
            {
                view.FocusedRowHandle = view.GetVisibleRowHandle(visibleIndex(view));
            }
        }
    }
}

namespace DevExpress.XtraGrid.Repository
{
    /// <summary>The grid's own repository items: none is called; this type only lets the namespace be imported.</summary>
    internal static class NamespaceDoc
    {
    }
}
