/*
 * Code-behind for the security storage view; its constructor only loads the content defined in the
 * matching XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.Administration.Module.Security.Views
{
    /// <summary>
    /// Interaction logic for SecurityStorageView.xaml
    /// </summary>
    public partial class SecurityStorageView : UserControl
    {
        public SecurityStorageView()
        {
            InitializeComponent();
        }
    }
}
