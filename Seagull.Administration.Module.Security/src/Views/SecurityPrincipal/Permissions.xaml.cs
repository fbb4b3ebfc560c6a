/*
 * Code-behind for a principal's permissions panel. The click handlers read the DataContext as a
 * SecurityPrincipalViewModel and call its bulk AllowAll, DenyAll or ResetToDefaults. When the
 * DataContext is missing or of another type, the null-conditional calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Seagull.Administration.Module.Security.ViewModels;

namespace Seagull.Administration.Module.Security.Views.SecurityPrincipal
{
    /// <summary>
    /// Interaction logic for Permissions.xaml
    /// </summary>
    public partial class Permissions : UserControl
    {
        public Permissions()
        {
            InitializeComponent();
        }

        private SecurityPrincipalViewModel Principal
        {
            get { return DataContext as SecurityPrincipalViewModel; }
        }

        private void AllowAll_Click(object sender, RoutedEventArgs e)
        {
            Principal?.AllowAll();
        }

        private void DenyAll_Click(object sender, RoutedEventArgs e)
        {
            Principal?.DenyAll();
        }

        private void ResetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            Principal?.ResetToDefaults();
        }
    }
}
