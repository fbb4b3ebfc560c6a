/*
 * Code-behind for the OracleConnectionPageView UserControl; its constructor only builds the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for OracleConnectionPageView.xaml
    /// </summary>
    public partial class OracleConnectionPageView : UserControl
    {
        public OracleConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
