/*
 * Code-behind for the effective permissions view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Seagull.Administration.Module.Security.Views
{
    /// <summary>
    /// Interaction logic for EffectivePermissionsView.xaml
    /// </summary>
    public partial class EffectivePermissionsView : UserControl
    {
        public EffectivePermissionsView()
        {
            InitializeComponent();
        }
    }
}
