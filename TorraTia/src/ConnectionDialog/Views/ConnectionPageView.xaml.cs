using System.Windows.Input;

namespace TorraTia.ConnectionDialog.Views
{
	/// <summary>
	/// Interaction logic for ConnectionPageView.xaml
	/// </summary>
	public partial class ConnectionPageView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionPageView"/> class.
		/// </summary>
		public ConnectionPageView()
		{
			InitializeComponent();
		}

		private void FileName_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only navigation keys and Tab pass through; every other key is swallowed, so the file
			// name cannot be typed and must come from ChooseFile.
			if (e.Key != Key.Down && e.Key != Key.Up && e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Home && e.Key != Key.End && e.Key != Key.Next && e.Key != Key.Prior && e.Key != Key.Tab)
				e.Handled = true;
		}
	}
}
