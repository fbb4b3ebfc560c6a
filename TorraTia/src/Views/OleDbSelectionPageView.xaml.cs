/*
 * Code-behind for the OLE DB selection page; when the control loads, keyboard focus moves to the
 * provider list.
 */
using System;
using System.Windows;
using TorraTia.ViewModels;
using TorraTia.Properties;
using Seagull.Wpf.ExtensionMethods;

namespace TorraTia.Views
{
	public partial class OleDbSelectionPageView
	{
		public OleDbSelectionPageView()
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

		#region Event Handlers

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			ProviderList.Focus();
		}

		#endregion
	}
}
