using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using DevExpress.Xpf.Grid;
using Seagull.Performance.CounterDataSets;

namespace Seagull.IntegrationUI.Management.Views.IntegrationFile
{
    /// <summary>
    /// Interaction logic for DetailView.xaml
    /// </summary>
    public partial class DetailView : UserControl
    {
        #region constructor
        /// <summary>
        /// Initializes a new instance of the DetailView class.
        /// </summary>
        public DetailView()
        {
            // All behaviour comes from the XAML; the Start and Stop buttons bind by name to
            // methods of the view model.
            InitializeComponent();
        }
        #endregion
    }
}
