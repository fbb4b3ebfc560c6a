using System;
using System.Windows;
using System.Windows.Controls;
using Seagull.IntegrationUI.Messaging.Properties;

namespace Seagull.IntegrationUI.Messaging.Views
{
    /// <summary>
    /// Interaction logic for MessagesOptionsView.xaml
    /// </summary>
    public partial class MessagesOptionsView : Window
    {
        #region ConstructionAndDisposal

        /// <summary>
        /// Initializes a new instance of the <see cref="MessagesOptionsView"/> class.
        /// </summary>
        public MessagesOptionsView()
        {
            // The check box and spin edit get their values from Settings.Default through OneTime
            // bindings. They reflect the settings only as they were when the window opened.
            InitializeComponent();          
        }

        #endregion ConstructionAndDisposal

        #region Event handlers

        /// <summary>
        /// Handles OK click event, setting Default Settings fields on form.
        /// </summary>
        /// <param name="sender">Object that fires the event.</param>
        /// <param name="e">A System.Windows.RoutedEventArgs that contains event data.</param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Save the settings
            Settings.Default.MessagesOptions_RemoveOldMessagesFlag = _removeOldMessages.IsChecked.Value;
            // Convert.ToInt32 turns a null EditValue into 0.
            Settings.Default.MessagesOptions_NumberOfDays = Convert.ToInt32(_spinEdit.EditValue);
            // Without Save, the new values last only for the current session.
            Settings.Default.Save();

            // Close dialog
            this.DialogResult = true;
            this.Close();            
        }

        /// <summary>
        /// Handle edit value change on spin control.
        /// </summary>
        /// <param name="sender">Object that fires the event.</param>
        /// <param name="e">Contains event data.</param>
        private void SpinEdit_EditValueChanging(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // Verify it is a valid number
            int numberOfDays = Convert.ToInt32(e.NewValue);

            // Ignore greater than max value
            if (numberOfDays > _spinEdit.MaxValue)
            {
                // A value above MaxValue (365) is replaced with the previous value. Values at or
                // below it are left as entered.
                _spinEdit.EditValue = e.OldValue;
                e.IsCancel = true;
            }
        }

        #endregion Event handlers
    }
}
