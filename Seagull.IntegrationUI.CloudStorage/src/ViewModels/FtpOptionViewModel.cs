using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Caliburn.Micro;
using Seagull.Framework.Services;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Wpf.Mvvm;
using Seagull.IntegrationUI.CloudStorage.Properties;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    /// <summary>
    /// View model for the FTP content controls
    /// </summary>
    public class FtpOptionViewModel : ScreenWithValidation<FtpOptionViewModel>
    {
        /// <summary>
        /// The view model edits this account directly; there is no copy, so every change is applied
        /// at once.
        /// </summary>
        private FtpStorageAccount _account = null;

        /// <summary>
        /// FtpOptionViewModel constructor
        /// </summary>
        /// <param name="ftpAccount"></param>
        public FtpOptionViewModel(FtpStorageAccount ftpAccount)
        {
            _account = ftpAccount;
        }

        /// <summary>
        /// Gets/sets the account user name
        /// </summary>
        public string UserName
        {
            get { return _account.UserName; }
            set
            {
                // Trim throws on a null value, so the bound view must always pass a string.
                _account.UserName = value.Trim();
                NotifyOfPropertyChange(() => UserName);
            }
        }

        /// <summary>
        /// Gets/sets the account password
        /// </summary>
        public string Password
        {
            get { return _account.Password.Value; }
            set
            {
                // Stored trimmed, so leading or trailing spaces in a password are lost.
                _account.Password.Value = value.Trim();
                NotifyOfPropertyChange(() => Password);
            }
        }

        /// <summary>
        /// Account"anonymous enable" property
        /// </summary>
        public bool UseAuthentication
        {
            // Inverse of AnonymousEnabled: anonymous access means authentication is off.
            get { return !_account.AnonymousEnabled; }
            set
            {
                _account.AnonymousEnabled = !value;
                NotifyOfPropertyChange(() => UseAuthentication);
            }
        }
        /// <summary>
        /// Set view in the case where account was being edited
        /// </summary>
        protected override void OnActivate()
        {
            // Setting the property to its own value raises change notification, so the view shows
            // the stored state of an edited account.
            UseAuthentication = !_account.AnonymousEnabled;
            base.OnActivate();
        }
        /// <summary>
        /// Gets the underlying account
        /// </summary>
        public FtpStorageAccount Account
        {
            get { return _account; }
        }

        /// <summary>
        /// Validate username entry
        /// </summary>
        /// <returns></returns>
        private ValidationResult ValidateUserName()
        {
            string testValue = UserName;

            // An empty or whitespace-only user name fails validation.
            if (string.IsNullOrWhiteSpace(testValue))
            {
                return new ValidationResult(Resources.ValidationError_EmptyUserName);
            }
            return ValidationResult.Success;
        }
    }
}
