/*
 * Code-behind for a window that restores and saves its position and size through application
 * settings, and removes its minimize and maximize buttons once loaded.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Interop;
using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.Views
{
    /// <summary>
    /// Interaction logic for ErrorMessagesView.xaml
    /// </summary>
    public partial class ErrorMessagesView : Window
    {
        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        /// <summary>
        /// Each mask has every bit set except WS_MAXIMIZEBOX (0x10000) and WS_MINIMIZEBOX (0x20000)
        /// respectively, so ANDing the style with both clears those two bits.
        /// </summary>
        const int MaximizeIcon = -65537;
        const int MinimizeIcon = -131073;
        /// <summary>
        /// The GWL_STYLE index, which selects the window style.
        /// </summary>
        const int style = -16;
        public ErrorMessagesView()
        {
            InitializeComponent();

            // Applied after InitializeComponent so the saved values override any position or size
            // set in XAML.
            this.Top = Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Top;
            this.Left = Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Left;
            this.Height = Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Height;
            this.Width = Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Width;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Top = this.Top;
            Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Left = this.Left;
            Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Height = this.Height;
            Seagull.IntegrationUI.Management.Properties.Settings.Default.ErrorMessagesDialog_Width = this.Width;
            // Persists the values so the next instance of this window opens where this one closed.
            Seagull.IntegrationUI.Management.Properties.Settings.Default.Save();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists by the time Loaded fires, so the style change happens here
            // rather than in the constructor.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            long value = GetWindowLong(hwnd, style);
            // The style is widened to long and narrowed back to int; only the two button bits
            // change.
            SetWindowLong(hwnd, style, (int)(value & MaximizeIcon & MinimizeIcon));
        }
    }
}
