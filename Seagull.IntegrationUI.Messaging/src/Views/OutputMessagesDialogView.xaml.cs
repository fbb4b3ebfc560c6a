/*
 * Code-behind for the output messages dialog window. Its size and position are restored from a
 * current-user registry key at construction and written back when it closes. Escape or the Close
 * button ends the dialog with a false result. Registry errors are swallowed, and a failed restore
 * falls back to a default size centered on the owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Microsoft.Win32;
using Seagull.Framework.Extensions;
using Seagull.IntegrationUI.Messaging.ViewModels;
using Seagull.Framework.Collections;
using Seagull.Framework.Utility;

namespace Seagull.IntegrationUI.Messaging.Views
{
	/// <summary>
	/// Interaction logic for OutputMessagesDialogView.xaml
	/// </summary>
	public partial class OutputMessagesDialogView
	{
		private NaturalStringComparer _comparer = new NaturalStringComparer();
		private const string _dialogKeyString = @"Software\Seagull Scientific\Common\Dialogs\Integration\Output Messages Dialog";
		private const double _defaultWidth = 657;
		private const double _defaultHeight = 450;


		public OutputMessagesDialogView()
		{
			InitializeComponent();

			Title = Properties.Resources.Title_OutputMessages;
			RestoreLocationFromRegistry();
			Closed += Window_Closed;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			SaveLocationToRegistry();
		}		

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Setting DialogResult closes a window shown with ShowDialog.
				DialogResult = false;
			}
			base.OnKeyDown(e);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#region Save/Restore Window Size

		private void SaveLocationToRegistry()
		{
			RegistryKey keyWrite = null;
			RegistryKey mbKey = null;
			try
			{
				mbKey = Registry.CurrentUser;
				// Opened writable and created when missing, so the first close stores values.
				keyWrite = mbKey.OpenSubKey(_dialogKeyString, true);
				if (keyWrite == null)
				{
					keyWrite = mbKey.CreateSubKey(_dialogKeyString);
				}
				if (keyWrite != null)
				{
					// Stored as whole numbers, so fractions are truncated: an ActualWidth of 657.6
					// is saved as 657.
					keyWrite.SetValue("Height", (int)ActualHeight);
					keyWrite.SetValue("Width", (int)ActualWidth);
					keyWrite.SetValue("X", (int)Left);
					keyWrite.SetValue("Y", (int)Top);
				}
			}
			catch
			{
				// Ignore all errors
			}
			finally
            {
                // ensure the keys are closed
				if (keyWrite != null) keyWrite.Close();
                if (mbKey != null) mbKey.Close();
            }
		}

		private void RestoreLocationFromRegistry()
		{
			RegistryKey keyRead = null;
			RegistryKey mbKey = null;
			try
			{
				mbKey = Registry.CurrentUser;
				keyRead = mbKey.OpenSubKey(_dialogKeyString, false);
				if (keyRead != null)
				{
					// Each value is cast straight to int; a missing or non-integer value throws,
					// is caught, and the defaults below apply. The return skips them only when all
					// four values were read.
					Width = (int)keyRead.GetValue("Width");
					Height = (int)keyRead.GetValue("Height");
					Left = (int)keyRead.GetValue("X");
					Top = (int)keyRead.GetValue("Y");
					return;
				}
			}
			catch
			{
				// Ignore all errors
			}
			finally
			{
                // ensure the keys are closed
				if (keyRead != null) keyRead.Close();				
				if (mbKey != null) mbKey.Close();
			}
			// Reached on first use, when the key does not exist, or after any read error.
			Width = _defaultWidth;
			Height = _defaultHeight;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		#endregion
	}
}
