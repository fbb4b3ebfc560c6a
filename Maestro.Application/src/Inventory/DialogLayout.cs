using System.Windows.Forms;
using Seagull.Framework.Controls;

namespace Maestro.Application.Inventory
{
    /// <summary>
    /// The plain layout of the small inventory and setup dialogs: labelled rows, then OK and Cancel.
    /// </summary>
    public class DialogLayout
    {
        private readonly TableLayoutPanel _table = new TableLayoutPanel();

        public DialogLayout(FrameworkForm form, string title)
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.Padding = new Padding(8);
            _table.ColumnCount = 2;
            _table.AutoSize = true;
            _table.Dock = DockStyle.Fill;
            form.Controls.Add(_table);
            OK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            form.AcceptButton = OK;
            form.CancelButton = Cancel;
        }

        public Button OK { get; private set; }
        public Button Cancel { get; private set; }

        public T Add<T>(string label, T control) where T : Control
        {
            _table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Width = 220;
            _table.Controls.Add(control);
            return control;
        }

        public void AddButtons()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(Cancel);
            buttons.Controls.Add(OK);
            _table.Controls.Add(buttons);
            _table.SetColumnSpan(buttons, 2);
        }
    }
}
