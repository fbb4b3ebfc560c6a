using System;
using System.Windows;
using System.Windows.Input;

namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for DbConnectionWizardView.xaml
    /// </summary>
    /// <description>Code-behind handles SourceInitialized event.</description>
    public partial class DbConnectionWizardView : Window
    {
        /// <summary>
        /// Constructor of DbConnectionWizardView.
        /// </summary>
        public DbConnectionWizardView()
        {
            // Any failure while loading the XAML is swallowed, so the window can still be
            // constructed, just without its content.
            try
            {
                InitializeComponent();
            }
            catch(Exception ex)
            {
                var message = ex.Message;
                return;
            }
            
        }
        /// <summary>
        /// Event triggered when source is initialized.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Clears a wait cursor set elsewhere before the window opened, once the window has a
            // native handle.
            Mouse.OverrideCursor = null;
        }
    }
}
