using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
    /// <summary>
    /// The servers page while no server has integration files.
    /// </summary>
    public partial class NoIntegrationsView : UserControl
    {
        public NoIntegrationsView()
        {
            InitializeComponent();
        }
    }
}
