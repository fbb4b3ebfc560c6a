/*
 * Code-behind for the setup view's user control; its constructor only loads the XAML content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seagull.Administration.Module.SystemDb.Views
{
    /// <summary>
    /// Interaction logic for SystemDbSetupView.xaml
    /// </summary>
    public partial class SystemDbSetupView : UserControl
    {
        public SystemDbSetupView()
        {
            InitializeComponent();
        }
    }
}
