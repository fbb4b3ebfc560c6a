using DevExpress.Xpf.Core.DataSources;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
    /// <summary>
    /// Interaction logic for MainDeploymentView.xaml
    /// </summary>
    public partial class MainDeploymentView : UserControl
    {
        public MainDeploymentView()
        {
            InitializeComponent();
        }

        private void MenuFlyoutItem_AddDeployment_Click(object sender, EventArgs e)
        {
            // This direct cast throws if DataContext is some other type. The null check only
            // covers a missing DataContext.
            var vm = (MainDeploymentViewModel)DataContext;
            vm?.AddDeploymentPlan();
        }

        // A plan's tile buttons: the plan is the data context of the tile they sit on.
        private void MenuFlyoutItem_EditPlan_Click(object sender, EventArgs e)
        {
            ((MainDeploymentViewModel)DataContext).EditDeploymentPlan(((FrameworkElement)sender).DataContext);
        }

        private void MenuFlyoutItem_DuplicatePlan_Click(object sender, EventArgs e)
        {
            ((MainDeploymentViewModel)DataContext).CreateNewDeploymentPlan(((FrameworkElement)sender).DataContext);
        }

        private void MenuFlyoutItem_RemovePlan_Click(object sender, EventArgs e)
        {
            ((MainDeploymentViewModel)DataContext).RemoveDeploymentPlan(((FrameworkElement)sender).DataContext);
        }

        private void MenuFlyoutItem_SubmitPlan_Click(object sender, EventArgs e)
        {
            ((MainDeploymentViewModel)DataContext).SubmitDeploymentPlan(((FrameworkElement)sender).DataContext);
        }

        // A grid's Add to plan button: the grid's selected row is the button's Tag.
        private void AddToDeploymentPlan_Click(object sender, EventArgs e)
        {
            ((MainDeploymentViewModel)DataContext).AddToDeploymentPlan(((FrameworkElement)sender).Tag);
        }
    }
}
