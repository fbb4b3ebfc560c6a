/*
 * Code-behind for the WebDAV options view that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Seagull.IntegrationUI.CloudStorage.Views
{
    public partial class WebDavOptionView : UserControl
    {
        public WebDavOptionView()
        {
            this.InitializeComponent();
        }


    }
}
