using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Threading;

namespace PrintStation.Library.Helpers {

    /// <summary>
    /// Manage a file or directory
    /// </summary>
    public class DirectoryHelper {

        /// <summary>
        /// Checks whether the current user has read access to the directory
        /// </summary>
        /// <param name="directory">The directory to check read access for</param>
        /// <returns>True on read access, false otherwise</returns>
        public static bool HasReadAccess(string directory) {

            // Get our current user
            WindowsIdentity user = WindowsIdentity.GetCurrent();

            // Get the target directory handle
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);

            // Get our current user principal
            WindowsPrincipal principal = Thread.CurrentPrincipal as WindowsPrincipal ?? new WindowsPrincipal(user);

            // Check whether we have read permission to access the directory
            return HasReadAccess(user, principal, directoryInfo);

        }

        /// <summary>
        /// Checks whether the current user has read access to the directory
        /// </summary>
        /// <param name="user">The user to check read access for</param>
        /// <param name="principal">The user principal</param>
        /// <param name="directory">The directory handle for the directory
        /// to check permissions on</param>
        /// <returns>True on read access, false otherwise</returns>
        public static bool HasReadAccess(WindowsIdentity user, WindowsPrincipal principal, DirectoryInfo directory) {
            
            // Acquire our read flag
            bool hasRead = false;

            // This flag is used so that we can override lower level permissions, which
            // are higher integrity level than the current read state
            bool foundDeny = false;

            // Get current security information for this directory
            AuthorizationRuleCollection rules = directory.GetAccessControl().
                GetAccessRules(true, true, typeof(SecurityIdentifier));
            
            // Iterate collection rules
            for (int i = 0; i < rules.Count; i++) {

                // Grab current filesystem rule
                var currentRule = (FileSystemAccessRule)rules[i];

                // Check whether the security authorization rule is after our user
                // this can be either user or a group rule
                if (user.User.Equals(currentRule.IdentityReference) ||
                    principal.IsInRole(((SecurityIdentifier)currentRule.IdentityReference)))
                {

                    // Check whether current filesystem access rule is an access denial rule
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny)) {

                        // Disable read access, if we have been overridden
                        if ((currentRule.FileSystemRights & FileSystemRights.Read) ==
                            FileSystemRights.Read) 
                        {
                            // A single matching deny covering all Read bits wins over any number
                            // of allows, whatever the rule order.
                            foundDeny = true;
                        }

                    }

                    // Otherwise check whether we have an access rule
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow)) {

                        // Check whether the rule we found allows access, and
                        // whether we have reading permissions in the rule
                        if ((currentRule.FileSystemRights & FileSystemRights.Read) ==
                            FileSystemRights.Read) 
                        {
                            // Only rules granting every Read bit count; a rule with just part of
                            // Read is ignored both as allow and as deny.
                            hasRead = true;
                        }

                    }

                }

            }

            // Cascade read access through the validity check
            if (hasRead && !foundDeny) { return true; }

            // Otherwise return false
            return false;

        }

    }
}
