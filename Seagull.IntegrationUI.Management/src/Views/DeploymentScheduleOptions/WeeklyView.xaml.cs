using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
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

        // The days picker's list is validated by the schedule options' model (an empty one is refused).
        private void DaysOfWeek_Validate(object sender, ValidationEventArgs e)
        {
            ((DeploymentScheduleOptionsViewModel)DataContext).ValidateMultiSelect(e);
        }
    }
}
