/*
 * Code-behind whose constructor only calls InitializeComponent to load its markup; the generated
 * half of this partial class comes from XAML whose x:Class names PerformanceView.
 */
namespace Seagull.IntegrationUI.Management.Views.Integration
{
    using System.Windows.Controls;
    using DevExpress.Xpf.Charts;
    using Seagull.Performance;
    using DevExpress.Xpf.Core;

    /// <summary>
    /// Interaction logic for IntegrationPerformanceView.xaml
    /// </summary>
    public partial class PerformanceView : UserControl
    {
        #region Constructors

        public PerformanceView()
        {
            InitializeComponent(); 
        }

        #endregion // Constructors
    }
}
