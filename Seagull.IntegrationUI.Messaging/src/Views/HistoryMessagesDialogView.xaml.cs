/*
 * Code-behind for the message history window, which remembers its size and position per user in
 * the registry. The constructor restores the saved bounds, or applies a default size centred on
 * the owner. It hooks Closed so the bounds are saved however the window closes, including through
 * the Close button or Escape, which both set DialogResult to false.
 */
using Microsoft.Win32;
using Seagull.Framework.Utility;
using System;
using System.Windows;
using System.Windows.Input;

namespace Seagull.IntegrationUI.Messaging.Views
{
    public partial class HistoryMessagesDialogView : Window
    {
        NaturalStringComparer comparer = new NaturalStringComparer();
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER holding Height, Width, X and Y as integers.
        /// </summary>
        const string _dialogKeyString = @"Software\Seagull Scientific\Common\Dialogs\Integration\History Messages Dialog";
        const double _defaultWidth = 657.0;
        const double _defaultHeight = 450.0;

        public HistoryMessagesDialogView()
        {
            this.InitializeComponent();

            this.Title = Properties.Resources.Title_MessageHistory;

            this.RestoreLocationFromRegistry();

            Closed += Window_Closed;
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            SaveLocationToRegistry();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which triggers the save in Window_Closed.
            // Setting it is only valid while the window is shown as a dialog.
            this.DialogResult = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
            base.OnKeyDown(e);
        }

    
        /// <summary>
        /// Opens the key for writing and creates it if absent. Sizes come from ActualWidth and
        /// ActualHeight truncated to int, so 657.6 is stored as 657. Any registry error is
        /// swallowed.
        /// </summary>
        private void SaveLocationToRegistry()
        {
            RegistryKey key = null;
            RegistryKey root = null;

            try
            {
                root = Registry.CurrentUser;
                key = root.OpenSubKey(_dialogKeyString, true);
                if (key == null)
                    key = root.CreateSubKey(_dialogKeyString);

                if (key != null)
                {
                    key.SetValue("Height", (int)this.ActualHeight);
                    key.SetValue("Width", (int)this.ActualWidth);
                    key.SetValue("X", (int)this.Left);
                    key.SetValue("Y", (int)this.Top);
                }
            }
            catch { }
            finally
            {
                //
                // Cleanup.
                //
                if (key != null)
                    key.Close();
                if (root != null)
                    root.Close();
            }
        }

        /// <summary>
        /// All four values must exist as integers. A missing or wrongly typed value throws, the
        /// exception is swallowed, and control falls through to the defaults, which overwrite any
        /// value already applied. The return skips the defaults only when all four values were
        /// read, and finally still closes the keys.
        /// </summary>
        private void RestoreLocationFromRegistry()
        {
            RegistryKey key = null;
            RegistryKey root = null;

            try
            {
                root = Registry.CurrentUser;
                key = root.OpenSubKey(_dialogKeyString, false);
                if (key != null)
                {
                    this.Width = (int)key.GetValue("Width");
                    this.Height = (int)key.GetValue("Height");
                    this.Left = (int)key.GetValue("X");
                    this.Top = (int)key.GetValue("Y");
                    return;
                }
            }
            catch { }
            finally
            {
                //
                // Cleanup.
                //
                if (key != null)
                    key.Close();
                if (root != null)
                    root.Close();
            }

            this.Width = _defaultWidth;
            this.Height = _defaultHeight;
            // Centring on the owner applies only on the default path; restored windows keep their
            // saved Left and Top.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
