/*
 * Code-behind for the daily schedule view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views.DeploymentScheduleOptions
{
    public partial class DailyView : UserControl
    {
        public DailyView()
        {
            InitializeComponent();
        }
    }
}
