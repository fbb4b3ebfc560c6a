using System;
using System.Drawing;
using System.Windows.Forms;
using AboutStrings = Seagull.Framework.Resources.About;

namespace Seagull.Framework.About.Presentation
{
    /// <summary>
    /// About dialog: the program's version information in a rich text box, with a button that
    /// copies it to the clipboard.
    /// </summary>
    public class AboutRtfForm : RtfFormBase
    {
        private readonly RichTextBox _info = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None };
        private readonly PictureBox _picture = new PictureBox { Dock = DockStyle.Left, Width = 96, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };

        public AboutRtfForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(480, 300);
            _picture.Image = Properties.Resources.About;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (s, e) => Close();
            var copy = new Button { Text = AboutStrings.IdsCopy, AutoSize = true, Image = Properties.Resources.Copy, TextImageRelation = TextImageRelation.ImageBeforeText };
            copy.Click += (s, e) =>
            {
                Clipboard.SetText(_info.Text);
                MessageBox.Show(this, AboutStrings.IdsCopiedToClipboardMessage, AboutStrings.IdsCopiedToClipboardTitle);
            };
            _buttons.Controls.Add(ok);
            _buttons.Controls.Add(copy);
            AcceptButton = ok;
            Controls.Add(_info);
            Controls.Add(_picture);
            Controls.Add(_buttons);
        }

        protected override void ApplyProperties()
        {
            Text = Get("ProductName", string.Empty);
            _info.ForeColor = Get("TextForeColor", SystemColors.ControlText);
            OperatingSystem os = Environment.OSVersion;
            _info.Text = string.Join(Environment.NewLine, new[]
            {
                AboutStrings.IdsProgram + " " + Get("ProductName", string.Empty),
                AboutStrings.IdsVersion + " " + Get("Version", string.Empty),
                string.Format(AboutStrings.IdsOperatingSystem, os.Platform, os.Version, (int)os.Platform, os.ServicePack),
                Get("Copyright", string.Empty),
                string.Empty,
                AboutStrings.IdsLicenseWarning
            });
        }
    }
}
