/*
 * Code-behind for the ODBC selection page; EndAutocompleteMode passes the request on to
 * FileNameControl.
 */
using System;
using System.Windows;
using TorraTia.Utility;
using TorraTia.ViewModels;

namespace TorraTia.Views
{
	public partial class ODBCSelectionPageView
	{
		public ODBCSelectionPageView()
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

		public void EndAutocompleteMode()
		{
			FileNameControl.EndAutocompleteMode();
		}
	}
}
