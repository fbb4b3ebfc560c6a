using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
	/// <summary>
	/// Interaction logic for PageView.xaml
	/// </summary>
	public partial class PageView : UserControl
	{
		/// <summary>
		/// Builds the view defined in PageView.xaml.
		/// </summary>
		public PageView()
		{
			this.InitializeComponent();
		}
	}
}
