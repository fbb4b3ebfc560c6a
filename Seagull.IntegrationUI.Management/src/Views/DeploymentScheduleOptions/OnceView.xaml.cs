using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.ViewModels;

namespace Seagull.IntegrationUI.Management.Views.DeploymentScheduleOptions
{
    /// <summary>
    /// Interaction logic for OnceView.xaml.
    /// </summary>
    public partial class OnceView : UserControl
    {
        #region constructor
        /// <summary>
        /// Initializes a new instance of the OnceView class.
        /// </summary>
        public OnceView()
        {
            // The view holds only a date editor; it has no code-behind logic of its own.
            InitializeComponent();
        }
        #endregion
    }
}
