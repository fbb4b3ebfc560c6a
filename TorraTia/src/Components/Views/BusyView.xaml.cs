using System;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace TorraTia.Components.Views
{
	/// <summary>
	/// Interaction logic for BusyView.xaml
	/// </summary>
	public partial class BusyView : UserControl
	{
		/// <summary>
		/// Any exception from InitializeComponent is swallowed, so the view can appear without its
		/// Message label.
		/// </summary>
		public BusyView()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				// This is bad.
				string error = ex.Message;
			}
		}
	}
}
