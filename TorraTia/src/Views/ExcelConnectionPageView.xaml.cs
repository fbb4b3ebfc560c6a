/*
 * Code-behind for the Excel connection page. When the control loads it focuses the file name
 * control's inner input, and EndAutocompleteMode passes straight through to that control.
 */
namespace TorraTia.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ExcelConnectionPageView.xaml
    /// </summary>
    public partial class ExcelConnectionPageView
    {
        public ExcelConnectionPageView()
        {
            InitializeComponent();
            
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            FileNameControl.FocusInternalControl();
        }

        public void EndAutocompleteMode()
        {
            FileNameControl.EndAutocompleteMode();
        }
    }
}
