/*
 * Code-behind for the security encryption view; it only loads its XAML-defined components.
 */
using System.Windows.Controls;

namespace Seagull.Administration.Module.Security.Views
{
    public partial class SecurityEncryptionView : UserControl
    {
        public SecurityEncryptionView()
        {
            InitializeComponent();
        }
    }
}
