/*
 * WPF user control code-behind that only loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
    public partial class IntegrationsPageView : UserControl
    {
        public IntegrationsPageView()
        {
            InitializeComponent();
        }
    }
}
