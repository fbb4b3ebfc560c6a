// Stand-in for DevExpress.XtraGrid.Views.Base (DevExpress WinForms grid, not served): the base of grid views, with
// the input events a view raises for the mouse and keys over its rows, and the event argument types of its views.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode
    {
        Default,
        ShowAlways,
        Never
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>Asks for (IsGetData) or hands over (IsSetData) the value of an unbound column for one data row.</summary>
    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object value, bool isGetData)
        {
            ListSourceRowIndex = listSourceRowIndex;
            Value = value;
            IsGetData = isGetData;
        }

        public int ListSourceRowIndex { get; private set; }
        public object Value { get; set; }
        public bool IsGetData { get; private set; }
        public bool IsSetData => !IsGetData;
    }

    /// <summary>Between BeginInit and EndInit the view is not laid out on each change.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        protected bool Initializing { get; private set; }

        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                _gridControl = value;
                if (value != null && value.MainView != this)
                {
                    value.MainView = this;
                }
            }
        }

        public event KeyEventHandler KeyDown;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseUp;
        public event EventHandler MouseLeave;
        public event EventHandler DoubleClick;

        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        internal void RaiseMouseMove(MouseEventArgs e) => MouseMove?.Invoke(this, e);
        internal void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        internal void RaiseMouseLeave(EventArgs e) => MouseLeave?.Invoke(this, e);
        internal void RaiseDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);

        public void BeginInit()
        {
            Initializing = true;
        }

        public void EndInit()
        {
            Initializing = false;
            LayoutChanged();
        }

        internal abstract void LayoutChanged();
    }
}
