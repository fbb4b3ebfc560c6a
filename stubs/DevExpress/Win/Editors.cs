// Stand-in for DevExpress.XtraEditors (DevExpress WinForms editors, not served): the spin editor the grid opens in a
// cell, on a plain NumericUpDown, and its repository item (the settings and events a column's editors share).
using System;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>An in-place editor: its value is EditValue.</summary>
    public abstract class BaseEdit : Control
    {
        public abstract object EditValue { get; set; }
    }

    /// <summary>
    /// EditValue is always a decimal; it may lie below MinValue (a cell showing 0), while the box shows the value
    /// clamped to the item's range. Each spin raises the item's Spin, then, unless handled, steps the value.
    /// </summary>
    public class SpinEdit : BaseEdit
    {
        private readonly UpDown _upDown;
        private decimal _value;

        public SpinEdit(RepositoryItemSpinEdit properties)
        {
            Properties = properties;
            _upDown = new UpDown(this) { Dock = DockStyle.Fill, Minimum = properties.MinValue, Maximum = properties.MaxValue };
            _upDown.TextAlign = properties.Appearance.TextOptions.HAlignment == HorzAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            _upDown.ValueChanged += (s, e) =>
            {
                _value = _upDown.Value;
                Properties.OnValueChanged(this);
            };
            Controls.Add(_upDown);
        }

        public RepositoryItemSpinEdit Properties { get; private set; }

        public decimal Value => _value;

        public override object EditValue
        {
            get { return _value; }
            set
            {
                _value = Convert.ToDecimal(value ?? 0m);
                _upDown.Value = Math.Max(_upDown.Minimum, Math.Min(_upDown.Maximum, _value));
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _upDown.Focus();
        }

        private class UpDown : NumericUpDown
        {
            private readonly SpinEdit _owner;

            public UpDown(SpinEdit owner)
            {
                _owner = owner;
            }

            public override void UpButton()
            {
                if (!_owner.Properties.OnSpin(_owner, true))
                {
                    base.UpButton();
                }
            }

            public override void DownButton()
            {
                if (!_owner.Properties.OnSpin(_owner, false))
                {
                    base.DownButton();
                }
            }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(bool isSpinUp)
        {
            IsSpinUp = isSpinUp;
        }

        public bool IsSpinUp { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void SpinEventHandler(object sender, SpinEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of a column's editor; its events are raised with the open editor as sender.</summary>
    public abstract class RepositoryItem
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public string EditMask { get; set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; } = 100m;

        public event EventHandler ValueChanged;

        public event SpinEventHandler Spin;

        internal void OnValueChanged(SpinEdit editor)
        {
            ValueChanged?.Invoke(editor, EventArgs.Empty);
        }

        /// <summary>Returns true when a handler took the spin over.</summary>
        internal bool OnSpin(SpinEdit editor, bool up)
        {
            SpinEventArgs e = new SpinEventArgs(up);
            Spin?.Invoke(editor, e);
            return e.Handled;
        }
    }
}
