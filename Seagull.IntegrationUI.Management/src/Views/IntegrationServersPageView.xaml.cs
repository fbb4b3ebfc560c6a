using System.Windows.Controls;

namespace Seagull.IntegrationUI.Management.Views
{
	/// <summary>
	/// Interaction logic for IntegrationServersPageView.xaml
	/// </summary>
	public partial class IntegrationServersPageView : UserControl
	{
		/// <summary>
		/// Builds the view defined in IntegrationServersPageView.xaml.
		/// </summary>
		public IntegrationServersPageView()
		{
			this.InitializeComponent();
		}
	}
}
