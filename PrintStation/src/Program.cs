using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrintStation.Commands;
using PrintStation.Controls.BreadCrumbControl;
using PrintStation.Controls.FolderNavigator;
using PrintStation.Controls.HistoryNavigator;
using PrintStation.Controls.LabelBrowser;
using PrintStation.DocumentLibrary;
using PrintStation.DocumentLibrary.FileTypes;
using PrintStation.Support;
using Seagull.Repository;

namespace PrintStation
{
    /// <summary>
    /// The program's start: opens the document library at the folder named on the command line (else the current
    /// folder), shows its folders and command files (a folder chosen opens; the navigator goes back, forward and
    /// home), and runs a double-clicked command file through the print wizard.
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

            var home = new LocationData(appData.Site, appData.Site.Data.Path, appData.Site.Data.RootFolder);
            var history = new HistoryNavigator { HomeHistoryItemTemplate = home };
            var breadCrumb = new BreadCrumbControl { Margin = new Thickness(4) };
            var folderNavigator = new FolderNavigator { Width = 160 };
            var labelBrowser = new LabelBrowser();
            // a location shows its folders, its command files and its path
            Action<LocationData> show = location =>
            {
                var library = location.Open(new CommandFileFilter());
                folderNavigator.ItemsSource = library.Folders;
                labelBrowser.ItemsSource = library.Files;
                breadCrumb.Text = location.Path;
            };
            history.AddHistoryItem(home);
            show(home);
            folderNavigator.SelectionChanged += (sender, e) =>
            {
                var folder = folderNavigator.SelectedItem as RepositoryFolder;
                if (folder != null)
                {
                    var location = new LocationData(appData.Site, folder.FullName, folder);
                    history.AddHistoryItem(location);
                    show(location);
                }
            };
            history.Navigating += (sender, e) => show((LocationData)e.CurrentNavigationItem);
            var command = new CommandRunCommandFile_PrintWizard(CommandRunCommandFile_PrintWizard.WizardMode.Full, appData, this, labelBrowser, folderNavigator, breadCrumb);
            labelBrowser.MouseDoubleClick += (sender, e) =>
            {
                if (labelBrowser.SelectedItem != null)
                {
                    command.Execute(new CommandItem(labelBrowser.SelectedItem));
                }
            };

            var top = new DockPanel();
            top.Children.Add(history);
            top.Children.Add(breadCrumb);
            var panel = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(folderNavigator, Dock.Left);
            panel.Children.Add(top);
            panel.Children.Add(folderNavigator);
            panel.Children.Add(labelBrowser);
            Content = panel;
        }
    }
}
