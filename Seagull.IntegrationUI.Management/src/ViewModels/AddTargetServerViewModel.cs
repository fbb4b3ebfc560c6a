using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// The dialog that asks for a target server by host name or IP address (the view checks the entry).
    /// </summary>
    public class AddTargetServerViewModel : Screen
    {
        private readonly IWindowManager _windowManager;

        public AddTargetServerViewModel(bool isIntegrationDeploymentDialog)
        {
            _windowManager = IoC.Get<IWindowManager>();
            IsIntegrationDeploymentDialog = isIntegrationDeploymentDialog;
            DisplayName = Resources.Deployment_AddTargetServer;
        }

        public bool IsIntegrationDeploymentDialog { get; private set; }

        public string TargetServer { get; set; }

        public bool? ShowDialog()
        {
            var settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));
            return _windowManager.ShowDialog(this, null, settings);
        }
    }
}
