using System;
using System.ComponentModel.DataAnnotations;
using Seagull.Security;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Security;

namespace Seagull.Web.BarTender
{
    public class AuthenticationTypeLogon
    {
        #region Properties

        [Required]
        [Display(Name = "UserName", ResourceType = typeof(Properties.Resources))]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password", ResourceType = typeof(Properties.Resources))]
        public string Password { get; set; }

        public bool Authenticated { get; set; }
        public Guid AuthenticationVerificationClientID { get; set; }

        #endregion

        // constructor
        public AuthenticationTypeLogon()
        {
            // nothing to do right now
        }

        /// <summary>
        /// Verifies that the given username and password can authenticate as a valid
        /// Windows user as well as has the printportal settings permission.  If the method
        /// returns true then the user has been validated.  If not, the method returns
        /// false and modelError is fill in with the user-friendly message why we can't verify.
        /// This can't be a property because it needs to return two pieces of information
        /// to its caller (the bool and the string)
        /// </summary>
        public bool CanAuthenticateAndHasPermission(out string modelError)
        {
            modelError = string.Empty;
            Authenticated = false;

            // convert the userName of either format "mydomain\myuserName" or
            // "mydomain/myuserName" or simply "myuserName" into a domainName and a
            // userName component
            string domainName = string.Empty;
            string userName = string.Empty;
            System.Security.Principal.WindowsIdentity accessUser = null;
            WindowsIdentityProvider windowsIdentityProvider = new WindowsIdentityProvider();

            // check the password
            if (windowsIdentityProvider.AuthenticateUser(UserName, Password))
            {
                // This can still return null after the password check passes, and that case is
                // reported to the user as a bad user name or password.
                accessUser = windowsIdentityProvider.CreateIdentity(UserName, Password);

                if (accessUser == null)
                {
                    modelError = Properties.Resources.BadUserNameOrPassword;
                    Log.Trace("Authentication verification user authenticated but identity could not be created for the user {0}.", UserName);
                    return false;
                }

                User.SplitUserAndDomainName(UserName, out userName, out domainName);

                // The Windows password check alone is not enough: the user must also hold the
                // permission to change Print Portal settings, checked while acting as that user.
                if (SecurityManager.Instance.ImpersonateUserHasEffectivePermission(
                                                                accessUser.User.ToString(),
                                                                userName,
                                                                Password,
                                                                domainName,
                                                                SecurityPermission.WebPrintPortalChangeSettings))
                {
                    Authenticated = true;
                }
                else
                {
                    modelError = Properties.Resources.SettingsAuthenticationCheckFailSecurityManager;
                }
            }
            else
            {
                modelError = Properties.Resources.BadUserNameOrPassword;
            }

            // Authenticated is reset to false at the start of each call, so a failed call
            // returns false even after an earlier success, and modelError is filled
            // in.
            return Authenticated;
        }
    }
}
