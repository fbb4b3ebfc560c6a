/*
 * Edits the SFTP credentials of an SFtpStorageAccount in place: each setter writes straight to the
 * wrapped account, and Account returns that same instance. UseAuthentication decides whether a
 * private key file is required, and OnActivate sets it from whether a key path is already stored.
 * Browse fills the key path from a file dialog.
 */
using System;

using Seagull.Librarian;
using System.Windows.Forms;
using Seagull.Services.StorageSite.Accounts;
using System.ComponentModel.DataAnnotations;
using Seagull.Wpf.Mvvm;
using Seagull.IntegrationUI.CloudStorage.Properties;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class SftpOptionViewModel : ScreenWithValidation<SftpOptionViewModel>
    {
        SFtpStorageAccount _sftpAccount;

        private bool _useAuthentication = true;



        public SftpOptionViewModel(SFtpStorageAccount account)
        {
            _sftpAccount = account;
        }


        public string PrivateKeyFile
        {
            get { return _sftpAccount.PrivateKeyFile; }
            set
            {
                _sftpAccount.PrivateKeyFile = value;
                NotifyOfPropertyChange(() => PrivateKeyFile);
            }
        }

        public string UserName
        {
            get { return _sftpAccount.UserName; }
            set
            {
                // The value is trimmed before it is stored, so assigning null throws instead of
                // clearing the name; Password behaves the same way.
                _sftpAccount.UserName = value.Trim();
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public string Password
        {
            get { return _sftpAccount.Password.Value; }
            set
            {
                _sftpAccount.Password.Value = value.Trim();
                NotifyOfPropertyChange(() => Password);
            }
        }

        public bool UseAuthentication
        {
            get { return _useAuthentication; }
            set 
            {
                _useAuthentication = value;
                NotifyOfPropertyChange(() => UseAuthentication);
            }
        }

        public SFtpStorageAccount Account
        {
            get
            {
                return _sftpAccount;
            }
        }

        /// <summary>
        /// Only an OK result replaces the path; cancelling keeps the current value.
        /// </summary>
        public void Browse()
        {

            Seagull.Librarian.FileDialog fileDialog = new Seagull.Librarian.FileDialog() { ShowVault = true };

            if (fileDialog.Open() == DialogResult.OK)
            {
                PrivateKeyFile = fileDialog.FileName;
            }
        }

        protected override void OnActivate()
        {
            // An account with a stored key path opens with UseAuthentication off, which makes the
            // key file required by ValidatePrivateKeyFile; an account without one opens with it
            // on.
            UseAuthentication = string.IsNullOrWhiteSpace(_sftpAccount.PrivateKeyFile);
            base.OnActivate();
        }


        #region Validation

        private ValidationResult ValidateUserName()
        {
            string username = UserName;
            if (string.IsNullOrWhiteSpace(username))
            {
                return new ValidationResult(Resources.ValidationError_EmptyUserName);
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// With UseAuthentication on, any key path passes, even a blank one; with it off, a blank
        /// or whitespace-only path is an error.
        /// </summary>
        private ValidationResult ValidatePrivateKeyFile()
        {
            if (UseAuthentication)
            {
                return ValidationResult.Success;
            }
            else
            {
                string privateKeyfile = PrivateKeyFile;
                if (string.IsNullOrWhiteSpace(privateKeyfile))
                {
                    return new ValidationResult(Resources.ValidationError_PrivateKey_NotValid);
                }
            }

            return ValidationResult.Success;
        }
        #endregion
    }
}
