namespace TorraTia.Views
{
    /// <summary>
    /// Interaction logic for DriverNotFoundPageView.xaml
    /// </summary>
    public partial class DriverNotFoundPageView
    {
        public DriverNotFoundPageView()
        {
            // Page text comes from the bound message and driver warning blocks.
            InitializeComponent();
        }
    }
}
