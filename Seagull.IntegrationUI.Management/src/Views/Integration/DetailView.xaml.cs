/*
 * Code-behind for the integration detail view; its constructor only loads the layout defined in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.Views.IntegrationAction;

namespace Seagull.IntegrationUI.Management.Views.Integration
{
    public partial class DetailView : UserControl
    {
        public DetailView()
        {
            InitializeComponent();
        }
    }
}
