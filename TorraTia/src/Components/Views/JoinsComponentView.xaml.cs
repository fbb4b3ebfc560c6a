/*
 * Code-behind for the joins view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TorraTia.Components.Views
{
	public partial class JoinsComponentView
	{
		public JoinsComponentView()
		{
			InitializeComponent();
		}
	}
}
