using System.Collections.Generic;
using System.Linq.Expressions;
using Seagull.IntegrationUI.CloudStorage.Model;
using Seagull.Services.StorageSite.Accounts;
using Caliburn.Micro;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels.Controls
{
    /// <summary>
    /// Represents the add account combo box
    /// </summary>
    public class AddLocationComboBoxViewModel : Screen
    {
        private List<LocationComboBoxItem> _locationItems;
        private LocationComboBoxItem _selectedLocation;
        private StorageAccountManagerViewModel _storageViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="storageViewModel">A reference to the parent scroll viewer</param>
        public AddLocationComboBoxViewModel(StorageAccountManagerViewModel storageViewModel)
        {
            // The manager receives each chosen template account through AddNewStorageAccount.
            _storageViewModel = storageViewModel;
            _locationItems = new List<LocationComboBoxItem>();
            AddPossibleLocations();
        }

        /// <summary>
        /// Locations collection showing possible selections
        /// </summary>
        public List<LocationComboBoxItem> Locations
        {
            get
            {
                return _locationItems;
            }
        }
        /// <summary>
        /// Selected location
        /// </summary>
        public LocationComboBoxItem SelectedLocation
        {
            get {return _selectedLocation;}
            set
            {
                // Setting the selection starts the add; the null written later also passes through
                // here as value.
                _selectedLocation = value;
                if (value == null)
                    return;

                // DO NOT RESET THE SELECTION SYNCHRONIZLEY: THE COMBOBOX DOESN'T LIKE IT
                Execute.OnUIThreadAsync(() =>
                {
                    // Deferred to the UI dispatcher because resetting the selection inside the
                    // combo box's own selection change is not accepted. When the reset itself
                    // reaches this setter, value is null and no action is queued.
                    this._storageViewModel.AddNewStorageAccount(value.Account);
                    // The backing field is cleared without calling the setter, so the reset does
                    // not start a second add; the notification then clears the combo box.
                    _selectedLocation = null;
                    NotifyOfPropertyChange(() => SelectedLocation);
                }
                );
            }
        }
        /// <summary>
        /// Adds locationse that are possible storage stites
        /// </summary>
        private void AddPossibleLocations()
        {
            //
            // THESE ARE SUBSTITUTES FOR THE LOCATION EXTENSIONS
            //
            LocationComboBoxItem ftpLocation = new LocationComboBoxItem() { Name = Properties.Resources.CloudAccountType_FTP, Description = Properties.Resources.CloudAccountType_FTP_Description, Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTP_32x32.png", Account = new FtpStorageAccount() { UseSecuredFTP = false } };
            // Each entry owns one template account instance that is handed over on every
            // selection, so entries are not fresh copies.
            _locationItems.Add(ftpLocation);

            // Plain FTP and FTPS share FtpStorageAccount and differ only by UseSecuredFTP; SFTP
            // uses its own account type.
            LocationComboBoxItem sFtpLocation = new LocationComboBoxItem() { Name = Properties.Resources.CloudAccountType_FTPS, Description = Properties.Resources.CloudAccountType_FTPS_Description, Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSecure_32x32.png", Account = new FtpStorageAccount() { UseSecuredFTP = true } };
            _locationItems.Add(sFtpLocation);

            LocationComboBoxItem secureFtpLocation = new LocationComboBoxItem() { Name = Properties.Resources.CloudAccountType_SFTP, Description = Properties.Resources.CloudAccountType_SFTP_Description, Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSSL_32x32.png", Account = new SFtpStorageAccount() };
            _locationItems.Add(secureFtpLocation);

            LocationComboBoxItem webdavLocation = new LocationComboBoxItem() { Name = Properties.Resources.CloudAccountType_WebDav, Description = Properties.Resources.CloudAccountType_WebDav_Description, Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/WebDav_32x32.png", Account = new WebDavStorageAccount() };
            _locationItems.Add(webdavLocation);

            LocationComboBoxItem dropBoxLocation = new LocationComboBoxItem() { Name = Properties.Resources.Dropbox, Description = Properties.Resources.CloudAccountType_Dropbox_Description, Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/Dropbox_48x48.png", Account = new CloudStorageAccount(CloudStorageAccountType.Dropbox) };
             _locationItems.Add(dropBoxLocation);

        }

    }
}
