/*
 * Code-behind for the add-deployment-plan window; it validates the form before handing off to its
 * view model. OK_Click checks, in order, the plan name and the source path. It then checks that
 * the path resolves to an existing repository file ending in .btin, that at least one target
 * server is listed, and that the retry count and interval are positive when retry is enabled. The
 * first failure shows a message, focuses the offending control and returns with the window still
 * open. After the deploy permission check, it calls AddDeploymentPlan on the
 * AddDeploymentPlanViewModel data context and closes only on a true result.
 */
namespace Seagull.IntegrationUI.Management.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Mvvm.UI.Interactivity;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.LayoutControl;
    using Seagull.IntegrationUI.Management.ViewModels;
    using Seagull.IntegrationUI.Management.Properties;
    using Seagull.IntegrationUI.Management.Utilities;
    using Seagull.IntegrationUI.Management.Views.Controls;
    using DevExpress.Xpf.Editors;
    using Seagull.Repository;

    public partial class AddDeploymentPlanView : Window
    {
        public AddDeploymentPlanView()
        {
            this.InitializeComponent();

            // Height is set in code after the markup loads, overriding any height given there.
            this.Height = 250;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.PlanName.Text))
            {
                MessageBox.Show(
                    Properties.Resources.Deployment_PlanName_Empty,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.PlanName.Focus();
                return;
            }

           
            if (string.IsNullOrWhiteSpace(this.SourcePath.Text))
            {
                MessageBox.Show(
                    Properties.Resources.Deployment_Plan_IntegrationFile_Empty,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.SourcePath.Focus();
                return;
            }

            try
            {
                RepositorySettings reposSetting = new RepositorySettings();
                // The repository lookup accepts unpublished files as well as published ones.
                reposSetting.Librarian = new LibrarianSettings { AllowUnpublishedFiles = true };
                var repositoryFile = RepositoryFile.FromPath(this.SourcePath.Text, reposSetting);
                if (repositoryFile == null || !repositoryFile.Exists())
                {
                    string validationMessage = string.Format(Properties.Resources.IntegrationFile_NotFound, this.SourcePath.Text);
                    MessageBox.Show(validationMessage,
                        Properties.Resources.MessageHeader,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);

                    this.SourcePath.Focus();
                    return;
                }

                // The extension check is case-sensitive, so a name ending in .BTIN is rejected.
                if (!repositoryFile.FullName.EndsWith(".btin"))
                {
                    string validationMessage = string.Format(Properties.Resources.IntegrationFile_ExtNotValid, this.SourcePath.Text);
                    MessageBox.Show(validationMessage,
                        Properties.Resources.MessageHeader,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);

                    this.SourcePath.Focus();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from resolving or checking the file is shown with its message, and
                // the source field regains focus.
                string validationMessage = string.Format(Properties.Resources.IntegrationFile_NotFoundWithDetails, this.SourcePath.Text, ex.Message);
                MessageBox.Show(validationMessage,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.SourcePath.Focus();
                return;
            }


            if (this.TargetServers.Items.Count == 0)
            {
                MessageBox.Show(
                    Properties.Resources.Deployment_TargetServer_Invalid,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.AddTargetServerButton.Focus();
                return;
            }

                   
            // Retry count and interval are checked only when retry is enabled; otherwise a zero
            // value passes.
            if (this.RetryDeploymentCheckBox.IsChecked == true &&
                this.DeploymentRetriesSpinEdit.Value <= 0)
            {
                MessageBox.Show(
                    Properties.Resources.Deployment_DeploymentRetries_Invalid,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.DeploymentRetriesSpinEdit.Focus();
                return;
            }
                
            if (this.RetryDeploymentCheckBox.IsChecked == true && 
                this.TimeBetweenRetriesSpinEdit.Value <= 0)
            {
                MessageBox.Show(
                    Properties.Resources.Deployment_TimeBetweenRetries_Invalid,
                    Properties.Resources.MessageHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                this.TimeBetweenRetriesSpinEdit.Focus();
                return;
            }

            // Without deploy permission, the window closes with a true result and
            // AddDeploymentPlan is not called.
            if (!Utility.HasPermissionToDeploy(this.SourcePath.Text))
            {
                this.DialogResult = true;
                return;
            }

            Wpf.BusyCursor.Wait();

            // A DataContext of another type makes this cast throw; a null one leaves the window
            // open with nothing added.
            AddDeploymentPlanViewModel viewModel = (AddDeploymentPlanViewModel)this.DataContext;

            if (viewModel != null)
            {
                bool? doDeploymentResult = viewModel.AddDeploymentPlan();
                // A false or null result keeps the window open.
                if (doDeploymentResult.HasValue && doDeploymentResult.Value == true)
                {
                    this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Delegates to the view model, so DataContext must be an AddDeploymentPlanViewModel or the
        /// cast throws.
        /// </summary>
        private void AddTargetServerButton_Click(object sender, RoutedEventArgs e)
        {
            ((AddDeploymentPlanViewModel)this.DataContext).AddTargetServer();
        }
    }
}
