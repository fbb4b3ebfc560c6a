using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.Messaging;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// Installs the integration service as an automatic Windows service of the local system account,
    /// named "Integration Service (instance)" as the console mode looks it up.
    /// </summary>
    public class IntegrationServiceInstaller : Installer
    {
        public const string ServiceName = "Integration Service";

        public IntegrationServiceInstaller(string instanceName)
        {
            string serviceName = string.IsNullOrEmpty(instanceName) ? ServiceName : string.Format("{0} ({1})", ServiceName, instanceName);
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = serviceName, DisplayName = serviceName, StartType = ServiceStartMode.Automatic });
        }
    }

    /// <summary>
    /// Sets the Net.Tcp Port Sharing service, which the integration services share their port
    /// through, to start automatically, and starts it.
    /// </summary>
    public class NetTcpPortSharingInstaller : Installer
    {
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\NetTcpPortSharing";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
                key.SetValue("Start", 2, RegistryValueKind.DWord);
            using (var controller = new ServiceController("NetTcpPortSharing"))
            {
                if (controller.Status != ServiceControllerStatus.Running)
                    controller.Start();
            }
        }
    }

    /// <summary>
    /// Associates integration files (.btin) with the integration builder beside this service.
    /// </summary>
    public class IntegrationBuilderFileAssociationInstaller : Installer
    {
        private const string Extension = ".btin", ProgId = "Seagull.IntegrationFile";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            string builder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "Integration.Builder.exe");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Extension))
                key.SetValue(string.Empty, ProgId);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ProgId + @"\shell\open\command"))
                key.SetValue(string.Empty, "\"" + builder + "\" \"%1\"");
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Registry.ClassesRoot.DeleteSubKeyTree(Extension, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ProgId, false);
        }
    }

    /// <summary>
    /// Creates the transactional MSMQ queues of the app settings MessageQueue.Messaging, .Logging and
    /// .Routing (uninstall deletes them).
    /// </summary>
    public class IntegrationMessageQueueInstaller : Installer
    {
        private static readonly string[] QueueSettings = { "MessageQueue.Messaging", "MessageQueue.Logging", "MessageQueue.Routing" };
        private readonly string _instanceName;

        public IntegrationMessageQueueInstaller(string instanceName)
        {
            _instanceName = instanceName;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            foreach (string setting in QueueSettings)
            {
                string path = ConfigurationManager.AppSettings[setting];
                if (!string.IsNullOrWhiteSpace(path) && !MessageQueue.Exists(path))
                    MessageQueue.Create(path, true);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            foreach (string setting in QueueSettings)
            {
                string path = ConfigurationManager.AppSettings[setting];
                if (!string.IsNullOrWhiteSpace(path) && MessageQueue.Exists(path))
                    MessageQueue.Delete(path);
            }
        }
    }
}
