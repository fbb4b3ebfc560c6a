/*
 * Code-behind for the integration collection summary view; it only loads the XAML-defined content
 * through InitializeComponent and has no handlers of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Seagull.Framework.Services;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.ViewModels;

namespace Seagull.IntegrationUI.Management.Views.IntegrationCollection
{
    /// <summary>
    /// Interaction logic for IntegrationCollection.SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
