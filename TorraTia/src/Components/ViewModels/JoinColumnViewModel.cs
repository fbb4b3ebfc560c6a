/*
 * Wraps a ColumnDescriptor for binding, exposing its name, a display name that prefers the alias,
 * and a Selected flag that raises change notification through SetProperty.
 */
using System;
using System.Windows;
using TorraTia.Model;
using Seagull.Wpf.Mvvm;

namespace TorraTia.Components.ViewModels
{
	internal class JoinColumnViewModel : PropertyNotifierBase
	{
		public ColumnDescriptor Column { get; private set; }

		public string Name
		{
			get
			{
				if (Column == null)
				{
					return String.Empty;
				}

				return Column.Name;
			}
		}

		public string DisplayName
		{
			get
			{
				if (Column == null)
				{
					return String.Empty;
				}

				// A blank or whitespace-only alias such as "  " falls back to Name.
				if (!String.IsNullOrWhiteSpace(Column.Alias))
				{
					return Column.Alias;
				}

				return Column.Name;
			}
		}

		private bool _isSelected;
		public bool Selected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetProperty(ref _isSelected, value, () => Selected);
			}
		}

		public JoinColumnViewModel(ColumnDescriptor column)
		{
			this.Column = column;
		}

		/// <summary>
		/// Setting Handled stops the routed event from reaching further ordinary handlers.
		/// </summary>
		public void SelectAction(RoutedEventArgs e)
		{
			Selected = true;
			e.Handled = true;
		}
	}
}
