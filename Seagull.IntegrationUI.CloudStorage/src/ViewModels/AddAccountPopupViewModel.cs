/*
 * Offers five account types as conductor items, each holding a fresh account object of the
 * matching kind: FTP and FTPS both use FtpStorageAccount and differ only in UseSecuredFTP, while
 * SFTP, WebDAV and Dropbox have their own types. Activating an item passes its account to the
 * StorageAccountManagerViewModel given at construction and closes the popup with a true result.
 */
using Caliburn.Micro;
using Seagull.IntegrationUI.CloudStorage.Messages;
using Seagull.IntegrationUI.CloudStorage.Model;
using Seagull.Services.StorageSite.Accounts;
using Seagull.IntegrationUI.CloudStorage.Properties;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class AddAccountPopupViewModel : Conductor<AddAccountPopupViewModel.AddAccountItem>.Collection.OneActive
    {
        StorageAccountManagerViewModel _storageViewModel;

        public AddAccountPopupViewModel(StorageAccountManagerViewModel storageViewModel)
        {
            _storageViewModel = storageViewModel;
            AddAccountItem ftp = new AddAccountItem() {
                Name = Resources.CloudAccountType_FTP,
                Description = Resources.CloudAccountType_FTP_Description,
                Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTP_32x32.png",
                Account = new FtpStorageAccount() { UseSecuredFTP = false}
            };
           

            AddAccountItem ftps = new AddAccountItem() {
                Name = Resources.CloudAccountType_FTPS,
                Description = Resources.CloudAccountType_FTPS_Description,
                Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSecure_32x32.png",
                Account = new FtpStorageAccount() { UseSecuredFTP = true}
            };
          
            // SFTP uses the FTPSSL icon, the same one HostedAccountViewModel shows for SFTP
            // accounts.
            AddAccountItem sftp = new AddAccountItem() {
                Name = Resources.CloudAccountType_SFTP,
                Description = Resources.CloudAccountType_SFTP_Description,
                Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSSL_32x32.png",
                Account = new SFtpStorageAccount()
            };
            AddAccountItem webdav = new AddAccountItem
            {
                Name = Resources.CloudAccountType_WebDav,
                Description = Resources.CloudAccountType_WebDav_Description,
                Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/WebDav_32x32.png",
                Account = new WebDavStorageAccount()
            };
            // Dropbox is a generic CloudStorageAccount tagged with its type rather than a class of
            // its own.
            AddAccountItem dropbox = new AddAccountItem
            {
                Name = Resources.Dropbox,
                Description = Resources.CloudAccountType_Dropbox_Description,
                Image = "pack://application:,,,/Seagull.Framework;component/Images/Repository/Dropbox_48x48.png",
                Account = new CloudStorageAccount(CloudStorageAccountType.Dropbox),
            };

         
            // The items keep this insertion order: FTP, FTPS, SFTP, WebDAV, Dropbox.
            Items.Add(ftp);
            Items.Add(ftps);
            Items.Add(sftp);
            Items.Add(webdav);
            Items.Add(dropbox);
        }

        /// <summary>
        /// The base call runs first so the conductor records the choice. A null item only reaches
        /// that call and leaves the popup open; without a manager the chosen account is dropped,
        /// but the popup still closes.
        /// </summary>
        public override void ActivateItem(AddAccountItem item)
        {
            base.ActivateItem(item);
            if (!object.ReferenceEquals(item, null))
            {
                if (!object.ReferenceEquals(_storageViewModel, null))
                {
                    _storageViewModel.AddNewStorageAccount(item.Account);
                }
                TryClose(true);
            }
        }
        /// <summary>
        /// Display data for one entry: Image holds a pack URI string into the Seagull.Framework
        /// assembly's resources, and Account is the object handed on when the entry is picked.
        /// </summary>
        public class AddAccountItem
        {
            public string Image { get; set;}
            public string Name { get; set;}
            public string Description {get; set;}
            public StorageAccount Account { get; set; }

        }
    }
}
