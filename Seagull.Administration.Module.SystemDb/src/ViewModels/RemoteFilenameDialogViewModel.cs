using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.Framework;
using Seagull.Framework.Utility;
using Seagull.IO;
using Seagull.Wpf.Mvvm;


namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    /// <summary>
    /// This class is the view model that presents a remote file name dialog that accepts a path
    /// on the local file system but is flexible for remote file system paths.
    /// </summary>
    public class RemoteFilenameDialogViewModel : ScreenWithValidation<RemoteFilenameDialogViewModel>
    {
        /// <summary>
        /// File and path validator.
        /// </summary>
        private readonly FileAndPathValidator _fileAndPathValidator;
        /// <summary>
        /// This is the window manager that will actually be the calling application's window manager.
        /// </summary>
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// File name.
        /// </summary>
        private readonly AutoNotifyProperty<string> _fileName;
        /// <summary>
        /// Can accept.
        /// </summary>
        private readonly AutoNotifyProperty<bool> _canAccept;

        /// <summary>
        /// Accessor for the file name.
        /// </summary>
        [Ninject.Inject]
        public RemoteFilenameDialogViewModel(FileAndPathValidator fileAndPathValidator, IWindowManager windowManager)
        {
            _fileAndPathValidator = fileAndPathValidator;
            _windowManager = windowManager;
            _fileName = new AutoNotifyProperty<string>(() => FileName, NotifyOfPropertyChange, true);
            _canAccept = new AutoNotifyProperty<bool>(() => CanAccept, NotifyOfPropertyChange, true);
        }

        public string FileName
        {
            get { return _fileName.Value; }
            set { _fileName.Value = value; }
        }

        /// <summary>
        /// Accessor for the can accept property.
        /// </summary>
        public bool CanAccept
        {
            get { return _canAccept.Value; }
            private set { _canAccept.Value = value; }
        }

        /// <summary>
        /// Validates the file name.
        /// </summary>
        private ValidationResult ValidateFileName()
        {
            // Each failing check sets CanAccept to false before it returns. This keeps the Accept
            // button in step with the last validation result.
            string value = FileName;

            // RequiredAttribute rejects null, empty and whitespace-only strings by default, so
            // those never reach the path validator.
            var requiredValidator = new RequiredAttribute { ErrorMessage = Resources.FileNameIsRequired };
            if (!requiredValidator.IsValid(value))
            {
                CanAccept = false;
                return new ValidationResult(requiredValidator.ErrorMessage);
            }

            // The path check runs in this process, while the file lives on the database server. It
            // can test syntax but cannot show that the path exists.
            if (!_fileAndPathValidator.ValidateFilePathAndName(value))
            {
                CanAccept = false;
                return new ValidationResult(Resources.InvalidPathOrFileName);
            }

            CanAccept = true;
            return ValidationResult.Success;
        }

        /// <summary>
        /// Closes the dialog with a result of true.
        /// </summary>
        public void Accept()
        {
            // Caliburn.Micro passes true as the dialog result, so ShowDialog returns true only
            // when the user accepts.
            TryClose(true);
        }

        /// <summary>
        /// Closes the dialog with a result of false.
        /// </summary>
        public void Cancel()
        {
            TryClose(false);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        [Localizable(false)]
        public bool? ShowDialog()
        {
            // settings for showing the dialog
            var settings = new System.Collections.Generic.Dictionary<string, object>();
            // The window manager applies these keys to the created window as property names and
            // values, so each key must match a Window property exactly.
            settings.Add("ShowInTaskbar", false);
            settings.Add("WindowStyle", System.Windows.WindowStyle.ToolWindow);
            settings.Add("SizeToContent", System.Windows.SizeToContent.WidthAndHeight);
            // FindResource throws if the style is not present in the application resources, so the
            // dialog cannot open without it.
            settings.Add("Style", System.Windows.Application.Current.FindResource("NoVerticalResizeDialogWindowStyle"));

            // The return value is null if the window closes with no result, for example from its
            // close box. Callers treat null the same as cancel.
            return _windowManager.ShowDialog(this, null, settings);
        }
    }
}
