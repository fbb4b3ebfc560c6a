namespace Seagull.Wpf.Mvvm.Services
{
    using System.Windows;
    using Microsoft.Win32;

    /// <summary>Asks the user for one file name to open or to save; null when cancelled.</summary>
    public interface IFileNameService
    {
        string GetSingleFileNameForOpen(string title, string fileName, bool checkFileExists, string defaultExtension,
            string filter, string initialDirectory, bool addExtension);

        string GetSingleFileNameForSave(string title, string fileName, bool checkFileExists, string defaultExtension,
            string filter, string initialDirectory, bool addExtension, bool createPrompt, bool overwritePrompt);
    }

    /// <summary>The file-name service as the common open and save dialogs, owned by the application's main window.</summary>
    public class FileNameService : IFileNameService
    {
        public string GetSingleFileNameForOpen(string title, string fileName, bool checkFileExists, string defaultExtension,
            string filter, string initialDirectory, bool addExtension)
        {
            var dialog = new OpenFileDialog { Multiselect = false };
            return Show(dialog, title, fileName, checkFileExists, defaultExtension, filter, initialDirectory, addExtension);
        }

        public string GetSingleFileNameForSave(string title, string fileName, bool checkFileExists, string defaultExtension,
            string filter, string initialDirectory, bool addExtension, bool createPrompt, bool overwritePrompt)
        {
            var dialog = new SaveFileDialog { CreatePrompt = createPrompt, OverwritePrompt = overwritePrompt };
            return Show(dialog, title, fileName, checkFileExists, defaultExtension, filter, initialDirectory, addExtension);
        }

        private static string Show(FileDialog dialog, string title, string fileName, bool checkFileExists, string defaultExtension,
            string filter, string initialDirectory, bool addExtension)
        {
            dialog.Title = title;
            dialog.FileName = System.IO.Path.GetFileName(fileName ?? string.Empty);
            dialog.CheckFileExists = checkFileExists;
            dialog.DefaultExt = defaultExtension;
            dialog.Filter = filter;
            dialog.InitialDirectory = initialDirectory;
            dialog.AddExtension = addExtension;
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            return dialog.ShowDialog(owner) == true ? dialog.FileName : null;
        }
    }
}
