using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrintStation.Commands;
using PrintStation.Controls.BreadCrumbControl;
using PrintStation.Controls.FolderNavigator;
using PrintStation.Controls.LabelBrowser;
using PrintStation.DocumentLibrary;
using PrintStation.DocumentLibrary.FileTypes;
using PrintStation.Support;

namespace PrintStation
{
    /// <summary>
    /// The program's start: opens the document library at the folder named on the command line (else the current
    /// folder), shows its folders and command files, and runs a double-clicked command file through the print wizard.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            var application = new Application();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            var appData = new AppData(new Site(System.IO.Path.GetFileName(path), path));
            return application.Run(new MainWindow(appData));
        }
    }

    public class MainWindow : Window
    {
        public MainWindow(AppData appData)
        {
            Title = Properties.Resources.Control_PrintStation;
            Width = 640;
            Height = 420;

            var library = new FilteredSiteData(appData.Site.Data, new CommandFileFilter());
            var breadCrumb = new BreadCrumbControl { Text = library.Path ?? appData.Site.Data.Path, Margin = new Thickness(4) };
            var folderNavigator = new FolderNavigator { ItemsSource = library.Folders, Width = 160 };
            var labelBrowser = new LabelBrowser { ItemsSource = library.Files };
            var command = new CommandRunCommandFile_PrintWizard(CommandRunCommandFile_PrintWizard.WizardMode.Full, appData, this, labelBrowser, folderNavigator, breadCrumb);
            labelBrowser.MouseDoubleClick += (sender, e) =>
            {
                if (labelBrowser.SelectedItem != null)
                {
                    command.Execute(new CommandItem(labelBrowser.SelectedItem));
                }
            };

            var panel = new DockPanel();
            DockPanel.SetDock(breadCrumb, Dock.Top);
            DockPanel.SetDock(folderNavigator, Dock.Left);
            panel.Children.Add(breadCrumb);
            panel.Children.Add(folderNavigator);
            panel.Children.Add(labelBrowser);
            Content = panel;
        }
    }
}
