/*
 * Decides whether the current Windows user may read a directory by evaluating its access control
 * list. The single-argument overload resolves the user identity and principal, and the
 * three-argument overload scans each access rule that applies to that user or to one of its
 * groups. Read is granted only when some applicable rule allows it and no applicable rule denies
 * it.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Threading;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// Contains methods with which perform directory operations.
    /// </summary>
    public class DirectoryHelper
    {
        public static bool HasReadAccess(string directory)
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            DirectoryInfo info = new DirectoryInfo(directory);
            // Uses the thread's Windows principal if one is set, otherwise builds one from the
            // process identity so group membership can still be checked.
            WindowsPrincipal principal = Thread.CurrentPrincipal as WindowsPrincipal ?? new WindowsPrincipal(user);
            return HasReadAccess(user, principal,info);
        }
        /// <summary>
        /// Rule order is ignored: any applicable deny of full Read wins over any allow. Example:
        /// Users allowed ReadAndExecute plus the user denied Read gives false. A rule granting only
        /// part of Read, such as ReadData alone, counts neither way.
        /// </summary>
        public static bool HasReadAccess(WindowsIdentity user, WindowsPrincipal principal, DirectoryInfo directory)
        {
            DirectorySecurity sec = directory.GetAccessControl();
            // Explicit and inherited rules are both included, and identities are returned as SIDs,
            // which makes the SecurityIdentifier cast below valid.
            AuthorizationRuleCollection acl = sec.GetAccessRules(true, true, typeof(SecurityIdentifier));

            bool allow = false;
            bool deny = false;
            for (int i = 0; i < acl.Count; i++)
            {
                FileSystemAccessRule currentRule =((FileSystemAccessRule)acl[i]);

                // If the current rule applies to the current user
                if (user.User.Equals(currentRule.IdentityReference)
                    || principal.IsInRole((SecurityIdentifier)currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        // FileSystemRights.Read is a combination of bits; the rule counts only if
                        // it holds all of them.
                        if ((currentRule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                        {
                            deny = true;
                        }
                    }
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                        {
                            allow = true;
                        }
                    }
                }
            }

            if (allow == true && deny == false)
            {
                return true;
            }
            return false;
        }
    }
}
