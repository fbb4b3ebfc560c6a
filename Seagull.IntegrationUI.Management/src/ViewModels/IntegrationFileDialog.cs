/*
 * Wraps one lazily built file dialog for opening and saving integration files, preset for .btin
 * files, with a filter from resources and a start folder from the location manager. Open and Save
 * each load the saved view and path settings, show the dialog and, only on OK, save those settings
 * again and pass the chosen file name to the caller's callback. Any failure is reported to the
 * user through the notification service instead of being thrown. Both methods share the same
 * dialog instance and settings name.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using Ninject;
using Seagull.Librarian.Core;
using Seagull.Librarian.LocationSetup;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Librarian;
using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    public class IntegrationFileDialog
    {
        #region Fields

        /// <summary>
        /// Resolved from the Caliburn IoC container in the constructor and used only to report
        /// failures.
        /// </summary>
        private readonly INotification _notification;
        /// <summary>
        /// Created on first use through the FileDialog property; every wrapper property reads or
        /// writes this one instance.
        /// </summary>
        private FileDialog _fileDialog;
        private DotNetLocationManager _folderLocationManager = new DotNetLocationManager();
        /// <summary>
        /// Key under which view and path settings are loaded and saved, shared by Open and Save so
        /// each sees the other's last folder and layout.
        /// </summary>
        private string _dialogSettingsName = @"Integration Management";

        #endregion

        #region Constructors

        [Inject]
        public IntegrationFileDialog()
        {
            _notification = IoC.Get<INotification>();
            // Assigning Filter goes through the FileDialog property, so this first assignment also
            // creates the dialog.
            Filter = Resources.IntegrationFileDialog_FilterDescription;
            InitialDirectory = _folderLocationManager.GetLocation("BarTender", "Integrations");
        }

        #endregion
        #region Properties
        
        private FileDialog FileDialog
        {
            get
            {
                if (_fileDialog == null)
                {
                    // The field is set before Filter and InitialDirectory are read below; those
                    // getters then see a non-null dialog and just copy its own current values back
                    // instead of recursing.
                    _fileDialog = new FileDialog();
                    _fileDialog.DefaultExt = ".btin";
                    _fileDialog.Filter = Filter;
                    _fileDialog.ShowVault = true;
                    _fileDialog.CheckFileExists = true;
                    _fileDialog.CheckPathExists = true;
                    _fileDialog.InitialDirectory = InitialDirectory;
                }
                return _fileDialog;
            }
        }

        public string InitialDirectory
        {
            get { return FileDialog.InitialDirectory; }
            set { FileDialog.InitialDirectory = value; }
        }

        public string Filter
        {
            get { return FileDialog.Filter; }
            set { FileDialog.Filter = value; }
        }

        public bool ShowVault
        {
            get { return FileDialog.ShowVault; }
            set { FileDialog.ShowVault = value; }
        }

        public string DefaultExt
        {
            get { return FileDialog.DefaultExt; }
            set { FileDialog.DefaultExt = value; }
        }

        #endregion
        #region API

        public void Open(Action<string> selectedFileAction)
        {
            // The dialog work runs inside a ScopedSecurityContext that is disposed when the method
            // leaves, even after an error.
            using (var scope = new ScopedSecurityContext())
            {

                String filename = String.Empty;
                try
                {
                    FileDialog.LoadViewSettings(_dialogSettingsName);
                    FileDialog.LoadPathSettings(_dialogSettingsName);

                    // Reset on every call because Save on the same shared instance turns this
                    // check off.
                    FileDialog.CheckFileExists = true;
                    var result = FileDialog.Open();

                    // Read before the result check; the catch block below puts this name into its
                    // error message.
                    filename = FileDialog.FileName;

                    // Cancelling the dialog neither saves settings nor calls the callback.
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        FileDialog.SaveViewSettings(_dialogSettingsName);
                        FileDialog.SavePathSettings(_dialogSettingsName);
                        if (selectedFileAction != null)
                        {
                            selectedFileAction(filename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown by the callback, ends here; filename is
                    // still empty if the failure came before the dialog returned.
                    var message = String.Format(Resources.IntegrationFileDialog_UnableToOpen, filename, ex.Message);
                    _notification.Notify(message, Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Error, NotificationResult.Ok);
                }
            }
        }

        public void Save(Action<string> selectedFileAction)
        {
            using (var scope = new ScopedSecurityContext())
            {
                String filename = String.Empty;
                try
                {
                    FileDialog.LoadViewSettings(_dialogSettingsName);
                    FileDialog.LoadPathSettings(_dialogSettingsName);

                    // Turned off so a new, not yet existing file name can be chosen for saving.
                    FileDialog.CheckFileExists = false;
                    var result = FileDialog.Save();

                    filename = FileDialog.FileName;

                    // As in Open, settings are saved and the callback runs only on OK.
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        FileDialog.SaveViewSettings(_dialogSettingsName);
                        FileDialog.SavePathSettings(_dialogSettingsName);
                        if (selectedFileAction != null)
                        {
                            selectedFileAction(filename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = String.Format(Resources.IntegrationFileDialog_UnableToSave, filename, ex.Message);
                    _notification.Notify(message, Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Error, NotificationResult.Ok);
                }
            }
        }

        #endregion
    }
}
