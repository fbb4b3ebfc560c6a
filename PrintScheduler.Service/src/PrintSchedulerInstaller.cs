using System.Configuration.Install;
using System.ServiceProcess;
using Seagull.Services.Hosts.PrintScheduler.WindowsService.Properties;

namespace Seagull.Services.Hosts.PrintScheduler.WindowsService
{
    /// <summary>
    /// Installs the print scheduler as an automatic Windows service of the local system account, named
    /// "PrintScheduler (instance)" as the console mode looks it up.
    /// </summary>
    public class PrintSchedulerInstaller : Installer
    {
        public PrintSchedulerInstaller(string instanceName)
        {
            string serviceName = string.IsNullOrEmpty(instanceName) ? Resource.IDS_ServiceName : string.Format("{0} ({1})", Resource.IDS_ServiceName, instanceName);
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = serviceName, DisplayName = serviceName, StartType = ServiceStartMode.Automatic });
        }
    }
}
