/*
 * Code-behind for SelectedNamedConnectionPageView, a UserControl that builds its XAML content in
 * the constructor and declares OnUserControlLoaded as a routed-event handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for SelectedNamedConnectionPageView.xaml
    /// </summary>
    public partial class SelectedNamedConnectionPageView : UserControl
    {
        public SelectedNamedConnectionPageView()
        {
            InitializeComponent();
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
