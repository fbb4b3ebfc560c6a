using System;
using System.IO;
using System.Windows.Forms;

namespace Seagull.Librarian
{
    /// <summary>
    /// The suite's open/save dialog over the standard file dialogs. Named settings keep the last folder (path
    /// settings) and the chosen file type (view settings) between uses, in the user's application data.
    /// </summary>
    public class FileDialog
    {
        private const string ImageFilter = "Image Files|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff|All Files|*.*";

        public FileDialog()
        {
            FileName = string.Empty;
            Filter = string.Empty;
            FilterIndex = 1;
        }

        public string FileName { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultExt { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }

        /// <summary>Whether library (lib://) paths may be chosen; the standard dialogs browse the file system.</summary>
        public bool ShowVault { get; set; }

        public void UseOpenImageFilter()
        {
            Filter = ImageFilter;
        }

        /// <summary>Starts in the user's Pictures folder unless a folder is given.</summary>
        public void AddPicturesShortcut()
        {
            if (string.IsNullOrEmpty(InitialDirectory))
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
        }

        public DialogResult Open()
        {
            return Show(new OpenFileDialog { CheckFileExists = CheckFileExists });
        }

        public DialogResult Save()
        {
            return Show(new SaveFileDialog());
        }

        private DialogResult Show(System.Windows.Forms.FileDialog dialog)
        {
            using (dialog)
            {
                dialog.FileName = FileName;
                dialog.Filter = Filter;
                dialog.FilterIndex = FilterIndex;
                dialog.InitialDirectory = InitialDirectory;
                dialog.DefaultExt = DefaultExt;
                dialog.CheckPathExists = CheckPathExists;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    FileName = dialog.FileName;
                    FilterIndex = dialog.FilterIndex;
                    InitialDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                }
                return result;
            }
        }

        private static string SettingsFile(string name, string kind)
        {
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Seagull", "FileDialog");
            Directory.CreateDirectory(folder);
            return System.IO.Path.Combine(folder, name + "." + kind);
        }

        public void LoadPathSettings(string name)
        {
            string file = SettingsFile(name, "path");
            if (File.Exists(file) && string.IsNullOrEmpty(InitialDirectory))
            {
                InitialDirectory = File.ReadAllText(file);
            }
        }

        public void SavePathSettings(string name)
        {
            File.WriteAllText(SettingsFile(name, "path"), InitialDirectory ?? string.Empty);
        }

        public void LoadViewSettings(string name)
        {
            int index;
            string file = SettingsFile(name, "view");
            if (File.Exists(file) && int.TryParse(File.ReadAllText(file), out index))
            {
                FilterIndex = index;
            }
        }

        public void SaveViewSettings(string name)
        {
            File.WriteAllText(SettingsFile(name, "view"), FilterIndex.ToString());
        }
    }
}
