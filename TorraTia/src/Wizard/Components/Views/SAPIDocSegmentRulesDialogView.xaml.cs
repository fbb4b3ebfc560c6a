/*
 * Code-behind for a WPF window whose constructor loads its XAML-defined content; an exception
 * during loading is caught, so construction still completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seagull.Framework.Logging;
using Seagull.Wpf.Mvvm;



namespace TorraTia.Wizard.Components.Views
{
	/// <summary>
	/// Interaction logic for SAPIDocSegmentRulesDialogView.xaml
	/// </summary>
	public partial class SAPIDocSegmentRulesDialogView : Window
	{
		public SAPIDocSegmentRulesDialogView()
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
