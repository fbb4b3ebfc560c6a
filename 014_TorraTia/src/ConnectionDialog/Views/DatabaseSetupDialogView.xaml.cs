using System;
using System.Windows;
using System.Windows.Input;
using TorraTia.ConnectionDialog.ViewModels;
using TorraTia.Properties;
using TorraTia.Utility;
using Seagull.Wpf.ExtensionMethods;

namespace TorraTia.ConnectionDialog.Views
{
	public partial class DatabaseSetupDialogView
	{
		public DatabaseSetupDialogView()
		{
			InitializeComponent();
		}

		private void OnSourceInitialized(object sender, EventArgs e)
		{
			this.HideMinimizeAndMaximizeButtons();
			// The wait cursor set while this window was being created is cleared once the native
			// window exists; any other override cursor is left as it is.
			if (Mouse.OverrideCursor == Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}
	}
}
