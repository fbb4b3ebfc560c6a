using System.CodeDom.Compiler;
using System;
using System.Windows;
using Seagull.Wpf.ExtensionMethods;

namespace TorraTia.ConnectionDialog.Dialogs.Views
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class TableSelectionDialogView : Window
    {
        public TableSelectionDialogView()
        {
            this.InitializeComponent();
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Get rid of the minimize and maximize buttons
            this.HideMinimizeAndMaximizeButtons();
        }
    }
}
