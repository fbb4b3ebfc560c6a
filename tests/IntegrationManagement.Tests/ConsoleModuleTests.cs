using System.Linq;
using Ninject;
using Seagull.Administration;
using Seagull.Administration.Console;
using Seagull.Administration.Interfaces;
using Seagull.IntegrationUI.Management.ViewModels;
using Xunit;
using IntegrationPage = Seagull.Administration.Module.IntegrationService.ViewModels.MainViewModel;

namespace IntegrationManagement.Tests
{
    public class ConsoleModuleTests
    {
        [Fact]
        public void TheConsoleLoadsTheIntegrationServiceModuleWithTheDashboard()
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(new string[0]);
            var kernel = bootstrapper.Kernel;

            Assert.Contains("Seagull.Administration.Module.IntegrationService", kernel.Get<PluginLocator>().Plugins.Select(a => a.GetName().Name));
            Assert.Contains(kernel.GetBindings(typeof(IAdministrationModule)), b => b.BindingConfiguration.Implementation == typeof(IntegrationPage));
            // The module brings the dashboard's own bindings: one dashboard for the console's life.
            Assert.Single(kernel.GetBindings(typeof(MainIntegrationDashboardViewModel)));
        }

        [Fact]
        public void TheDeploymentTabsViewDeployedIntegrationsShowsTheDashboardTab()
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(new string[0]);
            var page = bootstrapper.Kernel.Get<IntegrationPage>();
            page.SelectedTabIndex = 1;

            // The button's guard, then what ViewDeployedIntegrations calls (after its wait cursor, which needs WPF).
            Assert.True(page.Deployment.CanViewDeployedIntegrations);
            page.Deployment.OnViewDeployedIntegrations();
            Assert.Equal(0, page.SelectedTabIndex);
        }
    }
}
