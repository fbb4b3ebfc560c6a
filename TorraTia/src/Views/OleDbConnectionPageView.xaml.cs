/*
 * Code-behind for the OLE DB connection page; once the control has loaded, an
 * OleDbConnectionPageViewModel data context is asked to set up its connection if needed.
 */
using System;
using System.Windows;
using TorraTia.ViewModels;

namespace TorraTia.Views
{
	/// <summary>
	/// Interaction logic for OleDbConnectionPageView.xaml
	/// </summary>
	public partial class OleDbConnectionPageView
	{
		public OleDbConnectionPageView()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				string error = ex.Message;
			}
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			var pageViewModel = DataContext as OleDbConnectionPageViewModel;
			if (pageViewModel != null)
				pageViewModel.SetupConnectionIfNeeded();
		}
	}
}
