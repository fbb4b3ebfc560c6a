namespace Seagull.IntegrationUI.CloudStorage.Views.Controls
{
    /// <summary>
    /// Interaction logic for AddLocationComboBoxView.xaml
    /// </summary>
    public partial class AddLocationComboBoxView
    {
        /// <summary>
        /// The combo box binds Locations and SelectedLocation explicitly; choosing an item starts
        /// adding an account rather than keeping a selection.
        /// </summary>
        public AddLocationComboBoxView()
        {
            InitializeComponent();
        }
    }
}
