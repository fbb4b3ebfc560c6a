using System.Collections.Generic;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Interfaces;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.Security;

namespace Seagull.Administration.Module.IntegrationService.ViewModels
{
    /// <summary>
    /// The console page of the integration service: 001's dashboard, connected to the integration service the
    /// console manages (this machine's, as the app settings ServiceSettings.DefaultServerName, DefaultPort and
    /// DefaultInstanceName name it), and 001's deployment screen on a second tab, which also takes the dashboard's
    /// "new deployment" requests.
    /// </summary>
    public class MainViewModel : AdministrationModuleScreen<MainViewModel>
    {
        [Inject]
        public MainViewModel(MainIntegrationDashboardViewModel dashboard, MainDeploymentViewModel deployment)
        {
            Dashboard = dashboard;
            Deployment = deployment;
            Dashboard.ConductWith(this);
            Deployment.ConductWith(this);
            // The deployment screen's "View deployed integrations" shows the dashboard's tab.
            Deployment.OnViewDeployedIntegrations = () => SelectedTabIndex = 0;

            DisplayName = IntegrationUI.Management.Properties.Resources.Integrations;
            Category = AdministrationModuleCategories.IntegrationServiceCategory;
            PageId = "IntegrationService";
            SortKey = "000 IntegrationService";
            IsRoot = true;
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.FundamentalPrintFunctions);
        }

        public MainIntegrationDashboardViewModel Dashboard { get; private set; }

        public MainDeploymentViewModel Deployment { get; private set; }

        private int _selectedTabIndex;

        /// <summary>The tab shown: the dashboard (0) or the deployment screen (1).</summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyOfPropertyChange(() => SelectedTabIndex);
            }
        }

        protected override void OnInitModule()
        {
            Dashboard.InitializeForAdminConsole(new List<IntegrationServiceConnectionInfo> { new IntegrationServiceConnectionInfo() });
        }
    }
}
