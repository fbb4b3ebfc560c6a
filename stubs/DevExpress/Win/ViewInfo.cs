// Stand-in for DevExpress.XtraGrid.Views.Grid.ViewInfo (DevExpress WinForms grid, not served): hit-test results and
// the rows a grid view shows on screen.
using System.Collections.Generic;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest
    {
        None,
        Row,
        RowCell,
        RowIndicator,
        RowGroupButton,
        CellButton,
        Column,
        ColumnPanel,
        EmptyRow
    }

    public class GridHitInfo
    {
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
        public GridHitTest HitTest { get; internal set; }

        public bool InRow => RowHandle != GridControl.InvalidRowHandle &&
            (HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.CellButton || HitTest == GridHitTest.RowGroupButton);
        public bool InRowCell => InRow && (HitTest == GridHitTest.RowCell || HitTest == GridHitTest.CellButton);
        public bool InDataRow => InRow && RowHandle >= 0;
        public bool InGroupRow => InRow && RowHandle < 0;
    }

    public class GridRowInfo
    {
        public GridRowInfo(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; private set; }
    }

    /// <summary>The height the shown rows take, the height there is room for, and how many rows are (partly) shown.</summary>
    public class GridRowsLoadInfo
    {
        public int ResultRowsHeight { get; internal set; }
        public int MaxRowsHeight { get; internal set; }
        public int ResultRowCount { get; internal set; }
    }

    public class GridViewInfo
    {
        public List<GridRowInfo> RowsInfo { get; } = new List<GridRowInfo>();
        public GridRowsLoadInfo RowsLoadInfo { get; } = new GridRowsLoadInfo();
    }
}
