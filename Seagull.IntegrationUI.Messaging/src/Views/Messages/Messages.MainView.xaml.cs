/*
 * Code-behind for a user control that only loads its XAML; the constructor is marked for Ninject
 * injection.
 */
using System.Windows;
using System.Windows.Controls;
using Ninject;	

namespace Seagull.IntegrationUI.Messaging.Views.Messages
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        [Inject]
        public MainView()
        {
            InitializeComponent();
        }
    }
}
