/*
 * Code-behind for the integration dashboard view; its constructor only loads the XAML-defined
 * content through InitializeComponent and adds no other logic.
 */
namespace Seagull.IntegrationUI.Management.Views
{
    using System.Windows.Controls;

    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.RangeControl;
    
    /// <summary>
    /// Interaction logic for MainIntegrationDashboardView.xaml
    /// </summary>
    public partial class MainIntegrationDashboardView : UserControl
    {
        #region Constructors

        public MainIntegrationDashboardView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
