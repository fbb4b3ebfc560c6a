using System;
using System.Windows;
using System.Windows.Data;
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
			DataContextChanged += OnDataContextChanged;
		}

		/// <summary>
		/// The record set tree moves to another node only when the page shown may be left (the dialog checks it).
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var validation = new Behaviors.TreeViewSelectionValidationBehavior { PageValidator = e.NewValue as TorraTia.Interfaces.IValidatePropertyPage };
			BindingOperations.SetBinding(validation, Behaviors.TreeViewSelectionValidationBehavior.SelectionIsValidProperty, new Binding("CurrentPageDataValid") { Source = e.NewValue });
			Seagull.Wpf.Interactivity.Behaviors.BehaviorBase.SetBehavior(TVRecordSets, validation);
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

		/// <summary>
		/// The node chosen in the record set tree shows its page.
		/// </summary>
		private void OnRecordSetNodeSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			((DatabaseSetupDialogViewModel)DataContext).SelectedRecordSetItem = e.NewValue as Components.ViewModels.TreeViewItemViewModel;
		}
	}
}
