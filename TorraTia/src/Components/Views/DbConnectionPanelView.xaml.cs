/*
 * Code-behind for the connection panel that copies the password control's value into
 * DbConnectionPanelViewModel.Password. The copy happens when Return is released in that control or
 * when it loses focus.
 */
namespace TorraTia.Components.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Seagull.WizardFramework;
	using TorraTia.Components.ViewModels;

	public partial class DbConnectionPanelView : UserControl, IHavePassword
	{
		/// <summary>
		/// Reads and writes the control directly and does not update the view model; only
		/// PropagatePasswordChanged does that.
		/// </summary>
		public string Password
		{
			get { return PasswordControl.Password; }
			set { PasswordControl.Password = value; }
		}
		
		public DbConnectionPanelView()
		{
			InitializeComponent();
			
			PasswordControl.KeyUp += OnPasswordControlKeyUp;
			PasswordControl.LostFocus += OnPasswordControlLostFocus;
		}

		void OnPasswordControlKeyUp( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Return )
			{
	            PropagatePasswordChanged();
			}
		}

		void OnPasswordControlLostFocus( object sender, RoutedEventArgs e )
		{
            PropagatePasswordChanged();
		}

		void OnControlLoaded( object sender, RoutedEventArgs e )
		{
			// By default, the server name control starts input focus
			Keyboard.Focus( ServerNameControl );
		}
		
        public void ClearPassword()
        {
            PasswordControl.Clear();
        }

        /// <summary>
        /// Does nothing when DataContext is not a DbConnectionPanelViewModel.
        /// </summary>
        void PropagatePasswordChanged()
        {
			var viewModel = DataContext as DbConnectionPanelViewModel;

			if ( viewModel != null )
			{
				viewModel.Password = Password;
			}
        }
	}
}
