using System.Windows;
using System.Windows.Controls;
using Seagull.Data.Core;
using Seagull.Wpf.Mvvm;
using TorraTia.ViewModels;

namespace TorraTia.Views
{
    /// <summary>
    /// Define the view controls for IBM,Oracle,Informix and DB2 Connection Type Page.
    /// </summary>
    public partial class DbConnectionTypePageView : UserControl
    {
        /// <summary>
        /// Define the constructor and initialize the component.
        /// </summary>
        public DbConnectionTypePageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event triggered when the control is loaded.
        /// </summary>
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            // Moves keyboard focus to the connection type list as soon as the page is shown, so
            // arrow keys work without a click.
            ConnectionTypeList.Focus();
        }

        /// <summary>
        /// The option chosen is selected in the model before the one left is unselected, so that the model, which
        /// keeps its choice, moves to the new one.
        /// </summary>
        private void OnConnectionTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (OptionViewModel<ConnectionType> option in e.AddedItems)
                option.IsSelected = true;
            foreach (OptionViewModel<ConnectionType> option in e.RemovedItems)
                option.IsSelected = false;
        }

        /// <summary>
        /// A double-click on the list acts on the type chosen, as Next does.
        /// </summary>
        private void OnConnectionTypeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var model = DataContext as DbConnectionTypePageViewModel;
            if (model != null)
                model.OnOptionDoubleClick(model.SelectedConnectionType);
        }
    }
}
