using System;
using Caliburn.Micro;
using System.Windows.Forms;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    /// <summary>
    /// Data model for the open/save file dialog associated with saving and loading messages to a file.
    /// </summary>
    public class MessagesFileDialog
    {
        private readonly INotification _notification;
        private Librarian.FileDialog _fileDialog;
        private Seagull.Librarian.LocationSetup.DotNetLocationManager _folderLocationManager = new Seagull.Librarian.LocationSetup.DotNetLocationManager();

        /// <summary>
        /// INotification must be registered with the IoC container before this is created.
        /// </summary>
        public MessagesFileDialog()
        {
            _notification = IoC.Get<INotification>();
        }

        /// <summary>
        /// Prompts the user for a file from which to load and show the messages.
        /// </summary>
        /// <param name="selectedFileAction">The enclosing actions method.</param>
        public void Open(System.Action<string> selectedFileAction)
        {
            // The security scope covers both the dialog and the callback, so the chosen file is
            // accessed inside it.
            using (new Librarian.Core.ScopedSecurityContext())
            {
                var path = String.Empty;
                try
                {
                    FileDialog.CheckFileExists = true;
                    var result = FileDialog.Open();
                    // The file name is read before the result check, so an error message can
                    // include it.
                    path = FileDialog.FileName;
                    if (result == DialogResult.OK && selectedFileAction != null)
                    {
                        // The callback runs only when the user confirms and a callback is
                        // supplied; its exceptions are reported through the notification below.
                        selectedFileAction(path);
                    }
                }
                catch (Exception ex)
                {
                    // Notify that there were issues retrieving the file specified
                    string message = String.Format(Properties.Resources.MessagesFileDialog_UnableToOpen,
                        path, ex.Message);
                    _notification.Notify(message, Properties.Resources.MessageHeader);
                }
            }
        }

        /// <summary>
        /// Prompts user for a file to which to save the output messages.
        /// </summary>
        /// <param name="selectedFileAction">The enclosing actions method.</param>
        public void Save(System.Action<string> selectedFileAction)
        {
            using (new Librarian.Core.ScopedSecurityContext())
            {
                var fileName = String.Empty;
                try
                {
                    // The shared lazily created dialog must not require an existing file when
                    // saving, so CheckFileExists is turned off for this use.
                    FileDialog.CheckFileExists = false;
                    var result = FileDialog.Save();
                    fileName = FileDialog.FileName;
                    if (result == DialogResult.OK && selectedFileAction != null)
                    {
                        selectedFileAction(fileName);
                    }
                }
                catch (Exception ex)
                {
                    // Notify that there were issues with saving to the file specified
                    string message = String.Format(Properties.Resources.MessagesFileDialog_UnableToSave,
                        fileName, ex.Message);
                    _notification.Notify(message, Properties.Resources.MessageHeader);
                }
            }
        }

        /// <summary>
        /// Created once and reused, so later calls keep the last folder and file name chosen.
        /// </summary>
        private Librarian.FileDialog FileDialog
        {
            get
            {
                if (_fileDialog == null)
                {
                    _fileDialog = new Seagull.Librarian.FileDialog();
                    _fileDialog.DefaultExt = "xml";
                    _fileDialog.Filter = Properties.Resources.MessagesFileDialog_FilterDescription;
                    _fileDialog.ShowVault = true;
                    _fileDialog.CheckFileExists = true;
                    _fileDialog.CheckPathExists = true;
                    // Default the initial directory to the current logging directory
                    var path = _folderLocationManager.GetLocation("BarTender", "Integrations");
                    _fileDialog.InitialDirectory = path;
                }

                return _fileDialog;
            }
        }
    }
}
