using System;
using System.Windows;
using Seagull.IntegrationUI.Messaging.Properties;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Seagull.IntegrationUI.Messaging.Views
{
    /// <summary>
    /// Interaction logic for ErrorMessagesView.xaml
    /// </summary>
    public partial class ErrorMessagesView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessagesView"/> class.
        /// </summary>
        public ErrorMessagesView()
        {
            // Position and size are restored from user settings after InitializeComponent, so they
            // override any sizes set in XAML.
            this.InitializeComponent();
            Top = Settings.Default.ErrorMessagesDialog_Top;
            Left = Settings.Default.ErrorMessagesDialog_Left;
            Height = Settings.Default.ErrorMessagesDialog_Height;
            Width = Settings.Default.ErrorMessagesDialog_Width;
        }

        /// <summary>
        /// Called when [closing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Saved on Closing, while the window still has its final bounds, and persisted at once
            // with Save.
            Settings.Default.ErrorMessagesDialog_Top = Top;
            Settings.Default.ErrorMessagesDialog_Left = Left;
            Settings.Default.ErrorMessagesDialog_Height = Height;
            Settings.Default.ErrorMessagesDialog_Width = Width;
            Settings.Default.Save();
        }


        #region FixMaximizeButtonLoaded

        /// <summary>
        /// These masks are already inverted, so ANDing them with the style clears the maximize and
        /// minimize bits and leaves the rest unchanged.
        /// </summary>
        private const int style = -16; // (Win32 GWL_STYLE value)
        private const int MaximizeIcon = ~0x10000;  //(Win32 WS_MAXIMIZEBOX value)
        private const int MinimizeIcon = ~0x20000;  //(Win32 WS_MINIMIZEBOX value)

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because the window handle exists only after the window has been
            // created; the style is rewritten once per load.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            long WindowStyle = GetWindowLong(hWnd, style);
            // Keeps the maximize and minimize boxes out of the caption while the dialog stays
            // resizable.
            SetWindowLong(hWnd, style, (int)(WindowStyle & MaximizeIcon & MinimizeIcon));
        }

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
        #endregion FixMaximizeButtonLoaded
    }
}
