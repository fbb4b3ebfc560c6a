/*
 * Code-behind for the add-deployment dialog. The OK handler checks the form in a fixed order: the
 * source path is non-blank, the file resolves and exists, its extension is accepted, at least one
 * target server is listed, and retry values are positive when retrying is on. Each failed check
 * shows an error box, moves focus to the offending control and returns, leaving the dialog open.
 * Only when every check passes is DialogResult set to true. Adding a target server is handed to
 * the AddDeploymentViewModel held in DataContext.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.Repository;

namespace Seagull.IntegrationUI.Management.Views
{
    /// <summary>
    /// Interaction logic for AddDeploymentView.xaml
    /// </summary>
    public partial class AddDeploymentView : Window
    {
        public AddDeploymentView()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            //verify the integration file is valid
            if (string.IsNullOrWhiteSpace(SourcePath.Text))
            {
                MessageBox.Show(Properties.Resources.Deployment_IntegrationFile_Empty, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                SourcePath.Focus();
                return;
            }

            try
            {
                RepositorySettings integrationFileRepositorySettings = new RepositorySettings()
                {
                    Librarian = new LibrarianSettings()
                    {
                        AllowUnpublishedFiles = true //it does not matter whether the integration integrationFile is published to the Librarian or not
                    }
                };
                // Any exception from resolving or checking the file lands in the catch below,
                // which shows the entered path together with the exception message.
                RepositoryFile integrationFile = RepositoryFile.FromPath(SourcePath.Text, integrationFileRepositorySettings);

                // A null result and a file that does not exist get the same not-found message.
                if (integrationFile == null || !integrationFile.Exists())
                {
                    string errorMessage = string.Format(Properties.Resources.IntegrationFile_NotFound, SourcePath.Text);
                    MessageBox.Show(errorMessage, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                    SourcePath.Focus();
                    return;
                }

                // EndsWith without a comparison argument is case-sensitive, so "plan.btin" and
                // "plan.tl" pass while "plan.BTIN" is refused.
                if (!integrationFile.FullName.EndsWith(".btin") && !integrationFile.FullName.EndsWith(".tl"))
                {
                    string errorMessage = string.Format(Properties.Resources.IntegrationFile_ExtNotValid, SourcePath.Text);
                    MessageBox.Show(errorMessage, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                    SourcePath.Focus();
                    return;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Properties.Resources.IntegrationFile_NotFoundWithDetails, SourcePath.Text, ex.Message);
                MessageBox.Show(errorMessage, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                SourcePath.Focus();
                return;
            }

            //verify all targetservers are filled
            if (TargetServers.Items.Count == 0)
            {                
                MessageBox.Show(Properties.Resources.Deployment_TargetServer_Invalid, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                AddTargetServerButton.Focus();
                return;
            }

            //verify schedule
            if (RetryDeploymentCheckBox.IsChecked ?? false)
            {
                // A null IsChecked counts as unchecked. Both retry values are checked only when
                // retrying is on, and a value of 0 or less is refused; with the box unchecked,
                // either spinner may hold any value.
                if (DeploymentRetriesSpinEdit.Value <= 0)
                {
                    MessageBox.Show(Properties.Resources.Deployment_DeploymentRetries_Invalid, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                    DeploymentRetriesSpinEdit.Focus();
                    return;
                }
            }
            if (RetryDeploymentCheckBox.IsChecked ?? false)
            {
                if (TimeBetweenRetriesSpinEdit.Value <= 0)
                {
                    MessageBox.Show(Properties.Resources.Deployment_TimeBetweenRetries_Invalid, Properties.Resources.MessageHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                    TimeBetweenRetriesSpinEdit.Focus();
                    return;
                }
                
            }

            // Setting DialogResult to true closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// The cast requires the DataContext to be an AddDeploymentViewModel; any other object
        /// makes the click throw InvalidCastException.
        /// </summary>
        private void AddTargetServerButton_Click(object sender, RoutedEventArgs e)
        {
            ((AddDeploymentViewModel)DataContext).AddTargetServer();
        }
    }
}
