namespace Seagull.Wpf.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	/// <summary>
	/// A button with a drop-down menu (its ContextMenu). In Split mode the arrow part (PART_DropDown) opens the menu and the
	/// rest clicks; in Dropdown mode the whole button opens it; in Button mode it is a plain button.
	/// </summary>
	public class SplitButton : Button
	{
		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode",
			typeof(SplitButtonMode), typeof(SplitButton), new PropertyMetadata(SplitButtonMode.Split));

		public static readonly DependencyProperty IsSplitMenuOpenProperty = DependencyProperty.Register("IsSplitMenuOpen",
			typeof(bool), typeof(SplitButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSplitMenuOpenChanged));

		static SplitButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
		}

		public SplitButtonMode Mode
		{
			get { return (SplitButtonMode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		public bool IsSplitMenuOpen
		{
			get { return (bool)GetValue(IsSplitMenuOpenProperty); }
			set { SetValue(IsSplitMenuOpenProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var dropDown = GetTemplateChild("PART_DropDown") as ButtonBase;
			if (dropDown != null)
				dropDown.Click += (s, e) =>
				{
					if (Mode != SplitButtonMode.Button)
						IsSplitMenuOpen = !IsSplitMenuOpen;
					e.Handled = true;
				};
		}

		protected override void OnClick()
		{
			if (Mode == SplitButtonMode.Dropdown)
				IsSplitMenuOpen = !IsSplitMenuOpen;
			else
				base.OnClick();
		}

		private static void OnIsSplitMenuOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = (SplitButton)d;
			var menu = button.ContextMenu;
			if (menu == null)
				return;
			if ((bool)e.NewValue)
			{
				menu.PlacementTarget = button;
				menu.Placement = PlacementMode.Bottom;
				menu.Closed += button.OnMenuClosed;
			}
			menu.IsOpen = (bool)e.NewValue;
		}

		private void OnMenuClosed(object sender, RoutedEventArgs e)
		{
			((ContextMenu)sender).Closed -= OnMenuClosed;
			IsSplitMenuOpen = false;
		}
	}
}
