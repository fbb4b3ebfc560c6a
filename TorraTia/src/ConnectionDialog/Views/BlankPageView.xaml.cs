using System.Windows.Controls;

namespace TorraTia.ConnectionDialog.Views
{
	/// <summary>
	/// Interaction logic for BlankPageView.xaml
	/// </summary>
	public partial class BlankPageView : UserControl
	{
		/// <summary>
		/// Loads the layout that holds only the Add Record Set button.
		/// </summary>
		public BlankPageView()
		{
			InitializeComponent();
		}
	}
}
