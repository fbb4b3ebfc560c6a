// Part of the DevExpress WinForms grid stand-in (not served): the DataGridView, in virtual mode, on which a grid view
// draws its rows. It hands the mouse and keys to the view first, as the view's own input events.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    internal class GridTable : DataGridView
    {
        private readonly GridControl _owner;

        public GridTable(GridControl owner)
        {
            _owner = owner;
            VirtualMode = true;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            MultiSelect = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        }

        private GridView View => _owner.MainView as GridView;

        internal GridViewInfo GetViewInfo()
        {
            GridViewInfo info = new GridViewInfo();
            if (RowCount == 0 || ColumnCount == 0)
            {
                return info;
            }
            int first = Math.Max(0, FirstDisplayedScrollingRowIndex);
            int count = Math.Min(DisplayedRowCount(true), RowCount - first);
            for (int i = first; i < first + count; i++)
            {
                info.RowsInfo.Add(new GridRowInfo(i));
            }
            info.RowsLoadInfo.ResultRowCount = count;
            info.RowsLoadInfo.ResultRowsHeight = count * RowTemplate.Height;
            info.RowsLoadInfo.MaxRowsHeight = ClientSize.Height - (ColumnHeadersVisible ? ColumnHeadersHeight : 0) - (HorizontalScrollBar.Visible ? HorizontalScrollBar.Height : 0);
            return info;
        }

        private DXMouseEventArgs ToView(MouseEventArgs e)
        {
            return new DXMouseEventArgs(e.Button, e.Clicks, e.X + Left, e.Y + Top, e.Delta);
        }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            e.Value = View?.GetCellValue(e.RowIndex, Columns[e.ColumnIndex]);
            base.OnCellValueNeeded(e);
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            View?.FormatCell(e.RowIndex, e.CellStyle);
            base.OnCellFormatting(e);
        }

        /// <summary>The row indicator shows the text the view's handlers give it, else the focus mark.</summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.ColumnIndex >= 0 || e.RowIndex < 0 || View == null)
            {
                return;
            }
            IndicatorObjectInfoArgs info = View.DrawRowIndicator(e.RowIndex);
            e.PaintBackground(e.ClipBounds, false);
            if (info.DisplayText != null)
            {
                TextRenderer.DrawText(e.Graphics, info.DisplayText, e.CellStyle.Font ?? Font, e.CellBounds, e.CellStyle.ForeColor);
            }
            else if (info.ImageIndex >= 0)
            {
                Rectangle r = e.CellBounds;
                int x = r.Left + r.Width / 2 - 3, y = r.Top + r.Height / 2;
                e.Graphics.FillPolygon(Brushes.Black, new[] { new Point(x, y - 4), new Point(x + 5, y), new Point(x, y + 4) });
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            DXMouseEventArgs args = ToView(e);
            View?.RaiseMouseDown(args);
            if (!args.Handled)
            {
                View?.DefaultMouseDown(args);
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            DXMouseEventArgs args = ToView(e);
            View?.RaiseMouseUp(args);
            if (!args.Handled)
            {
                base.OnMouseUp(e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            View?.RaiseMouseMove(ToView(e));
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            View?.RaiseMouseLeave(e);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            DXMouseEventArgs args = ToView(e);
            View?.RaiseDoubleClick(args);
            if (!args.Handled)
            {
                base.OnMouseDoubleClick(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            View?.RaiseKeyDown(e);
            if (!e.Handled)
            {
                View?.DefaultKeyDown(e);
            }
            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                View?.OnTopRowChanged();
            }
        }
    }
}
