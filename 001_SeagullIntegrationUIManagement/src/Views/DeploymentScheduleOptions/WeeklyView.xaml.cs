using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Seagull.Framework.Services;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.Services.Deployment;

namespace Seagull.IntegrationUI.Management.Views.DeploymentScheduleOptions
{
    /// <summary>
    /// Interaction logic for WeeklyView.xaml
    /// </summary>
    public partial class WeeklyView : UserControl
    {
        /// <summary>
        /// Builds the weekly schedule options panel.
        /// </summary>
        public WeeklyView()
        {
            InitializeComponent();
        }
    }
}
