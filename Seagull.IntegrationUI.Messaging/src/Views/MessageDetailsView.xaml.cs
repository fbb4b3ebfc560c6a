using System;
using System.Windows;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using Seagull.Framework.Utility;

namespace Seagull.IntegrationUI.Messaging.Views
{
    /// <summary>
    /// Interaction logic for MessageDetailsView.xaml
    /// </summary>
    public partial class MessageDetailsView
    {
        /// <summary>
        /// Key string to store the size/location
        /// </summary>
        private const string _insertVariableDialogKeyString = @"Software\Seagull Scientific\Common\Dialogs\Message Details";

        // The width of the window.
        private const double _defaultWidth = 657;

        //  The height of the window.
        private const double _defaultHeight = 450;

        /// <summary>
        /// Natural order for variable names, used by the custom Key column sort.
        /// </summary>
        private NaturalStringComparer _comparer = new NaturalStringComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDetailsView"/> class.
        /// </summary>
        public MessageDetailsView()
        {
            // Required to initialize variables
            InitializeComponent();

            // Restored before the window is shown so saved bounds apply on first display.
            RestoreLocationFromRegistry();

            // Bounds are saved on Closed, after the window is gone, so ActualWidth and
            // ActualHeight are read from the closed window.
            this.Closed += new EventHandler(this.InsertVariableDialogView_Closed);
        }

        #region Private Members

        /// <summary>
        /// Called when the form is being closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void InsertVariableDialogView_Closed(object sender, EventArgs e)
        {
            SaveLocationToRegistry();
        }

        /// <summary>
        /// Called when [custom column sort].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DevExpress.Xpf.Grid.CustomColumnSortEventArgs">CustomColumnSortEventArgs</see> instance containing the event data.</param>
        private void VariableGridControl_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Any failure is swallowed and leaves e.Handled false, so the grid falls back to its
            // default sort.
            try
            {
                switch (e.Column.FieldName)
                {
                    case "Key":
                        // Natural sorting applies only when ItemsSource is a List of string pairs;
                        // any other source gets the default sort.
                        var src = this.VariableGridControl.ItemsSource as System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>;
                        if (src != null)
                        {
                            // The row indexes refer to the source list, not to the sorted grid
                            // order.
                            var val1 = src[e.ListSourceRowIndex1];
                            var val2 = src[e.ListSourceRowIndex2];
                            e.Handled = true;

                            e.Result = _comparer.Compare(val1.Key, val2.Key);
                        }
                        break;
                }

            }
            catch { }
        }

        /// <summary>
        /// Handles the Click event of the CloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Saves the dialog size information to the registry.
        /// </summary>
        private void SaveLocationToRegistry()
        {
            RegistryKey hkcuKey = null;
            RegistryKey softwareKey = null;

            try
            {
                softwareKey = Registry.CurrentUser;
                // Opens the key for writing and creates it on first use.
                hkcuKey = softwareKey.OpenSubKey(_insertVariableDialogKeyString, true);

                // If the key doesn't exist then add it now.
                if (hkcuKey == null)
                {
                    hkcuKey = softwareKey.CreateSubKey(_insertVariableDialogKeyString);
                }

                // Save the position information.
                if (hkcuKey != null)
                {
                    // Values are stored as whole numbers, so fractional sizes and positions are
                    // truncated.
                    hkcuKey.SetValue("Height", (int)ActualHeight);
                    hkcuKey.SetValue("Width", (int)ActualWidth);
                    hkcuKey.SetValue("X", (int)Left);
                    hkcuKey.SetValue("Y", (int)Top);
                }
            }
            catch
            {
            }
            finally
            {
                if (hkcuKey != null)
                {
                    hkcuKey.Close();
                }

                if (softwareKey != null)
                {
                    softwareKey.Close();
                }

            }
        }

        /// <summary>
        /// Gets the previous dialog size and position from the registry.
        /// </summary>
        private void RestoreLocationFromRegistry()
        {
            RegistryKey hkcuKey = null;
            RegistryKey softwareKey = null;

            try
            {
                softwareKey = Registry.CurrentUser;
                hkcuKey = softwareKey.OpenSubKey(_insertVariableDialogKeyString, false);
                if (hkcuKey != null)
                {
                    // Each value is unboxed as int; a missing or differently typed value throws,
                    // and the defaults below are then applied.
                    this.Width = (int)hkcuKey.GetValue("Width");
                    this.Height = (int)hkcuKey.GetValue("Height");
                    this.Left = (int)hkcuKey.GetValue("X");
                    this.Top = (int)hkcuKey.GetValue("Y");
                    // Returning here skips the defaults; the finally block still closes the keys.
                    return;
                }
            }
            catch
            {
            }
            finally
            {
                if (hkcuKey != null)
                {
                    hkcuKey.Close();
                }

                if (softwareKey != null)
                {
                    softwareKey.Close();
                }
            }

            // If we get to here is because an exception occurred or we couldn't open the registry, we just give default values.
            this.Width = _defaultWidth;
            this.Height = _defaultHeight;
            // Without saved bounds the dialog is centred on its owner at 657 by 450.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }


        #endregion
    }
}
