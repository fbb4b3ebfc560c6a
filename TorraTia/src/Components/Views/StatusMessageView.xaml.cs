/*
 * Code-behind for the status message control; it only loads its layout.
 */
namespace TorraTia.Components.Views
{
	using System.Windows.Controls;

	public partial class StatusMessageView : UserControl
	{
		public StatusMessageView()
		{
			this.InitializeComponent();
		}
	}
}
