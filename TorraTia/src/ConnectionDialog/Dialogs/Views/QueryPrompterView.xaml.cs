/*
 * Code-behind for the query prompt dialog window. Once its source is initialized, the window loses
 * its minimize and maximize buttons, and when the prompt list loads, the TextBox found inside it
 * receives keyboard focus.
 */
using System.Windows;
using Seagull.Wpf;
using Seagull.Wpf.ExtensionMethods;

namespace TorraTia.ConnectionDialog.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for QueryPrompterView.xaml
    /// </summary>
    public partial class QueryPrompterView
    {
        public QueryPrompterView()
        {
            InitializeComponent();
        }

        private void OnSourceInitialized(object sender, System.EventArgs e)
        {
            this.HideMinimizeAndMaximizeButtons();
        }

        private void QueryPromptList_Loaded(object sender, RoutedEventArgs e)
        {
            var firstEditor = WPFHelper.FindVisualChild<System.Windows.Controls.TextBox>(QueryPromptList);
            // If the list holds no TextBox, nothing is focused.
            if (firstEditor != null)
            {
                firstEditor.Focus();
            }            
        }
    }
}
