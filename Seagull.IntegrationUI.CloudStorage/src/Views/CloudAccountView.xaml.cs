/*
 * Code-behind for the CloudAccountView user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Seagull.IntegrationUI.CloudStorage.ViewModels;
using Caliburn.Micro;
using Seagull.Framework;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    public partial class CloudAccountView : UserControl
    {
        public CloudAccountView()
        {
            InitializeComponent();
        }
    }
}
