using System;
using System.Drawing;
using System.Windows.Forms;
using AboutStrings = Seagull.Framework.Resources.About;

namespace Seagull.Framework.About.Presentation
{
    /// <summary>
    /// Borderless splash window: title, version and copyright, a separator and the loading text.
    /// It closes after ShowSplashForXMilliseconds (0: stays), and on click or deactivation when
    /// asked to; with FadeEnable it fades in.
    /// </summary>
    public class SplashRtfForm : RtfFormBase
    {
        private readonly Label _title = new Label { Dock = DockStyle.Top, Height = 70, Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold), BackColor = Color.Transparent };
        private readonly Panel _separator = new Panel { Dock = DockStyle.Top, Height = 2 };
        private readonly Label _text = new Label { Dock = DockStyle.Fill, BackColor = Color.Transparent };
        private readonly Label _progress = new Label { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.Transparent };
        private readonly Timer _closeTimer = new Timer();
        private readonly Timer _fadeTimer = new Timer { Interval = 30 };

        public SplashRtfForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(420, 240);
            Padding = new Padding(16);
            BackgroundImage = Properties.Resources.Splash;
            BackgroundImageLayout = ImageLayout.Stretch;
            Controls.Add(_text);
            Controls.Add(_separator);
            Controls.Add(_title);
            Controls.Add(_progress);

            _closeTimer.Tick += (s, e) => Close();
            _fadeTimer.Tick += (s, e) =>
            {
                Opacity = Math.Min(1.0, Opacity + 0.1);
                if (Opacity >= 1.0) { _fadeTimer.Stop(); }
            };
            Shown += (s, e) =>
            {
                if (Get("FadeEnable", false)) { Opacity = 0; _fadeTimer.Start(); }
                int milliseconds = Get("ShowSplashForXMilliseconds", 0);
                if (milliseconds > 0) { _closeTimer.Interval = milliseconds; _closeTimer.Start(); }
            };
            Deactivate += (s, e) => { if (Get("CloseOnDeactivate", false)) { Close(); } };
            EventHandler clicked = (s, e) => { if (Get("CloseOnClick", false)) { Close(); } };
            foreach (Control control in new Control[] { this, _title, _text, _progress })
            {
                control.Click += clicked;
            }
        }

        protected override void ApplyProperties()
        {
            Color transparent = Get("TransparentColor", Color.Empty);
            if (!transparent.IsEmpty)
            {
                TransparencyKey = transparent;
            }
            _title.ForeColor = Get("TitleForeColor", Color.Black);
            _text.ForeColor = _progress.ForeColor = Get("TextForeColor", Color.DimGray);
            _title.Text = string.Format(Get("TitleTemplateSplash", AboutStrings.IdsSplashTitleTemplate) ?? string.Empty,
                Get("Edition", string.Empty), Get("Version", string.Empty));
            _separator.Visible = Get("ShowSeparator", false);
            _separator.BackColor = Get("SeparatorColor", Color.DarkGray);
            _text.Text = Get("ProductName", string.Empty) + Environment.NewLine + AboutStrings.IdsVersionSmall + Get("Version", string.Empty)
                + (Get("ShowCopyright", false) ? Environment.NewLine + Get("Copyright", string.Empty) : string.Empty);
            _progress.Text = Get("LoadingProgressText", string.Empty);
        }
    }
}
