using System.Windows.Controls;

namespace TorraTia.ConnectionDialog.Views
{
	/// <summary>
	/// Interaction logic for SqlPageView.xaml
	/// </summary>
	public partial class SqlPageView : UserControl
	{
		/// <summary>
		/// Loads the layout with the custom SQL check box and the SQL text box.
		/// </summary>
		public SqlPageView()
		{
			InitializeComponent();
		}
	}
}
