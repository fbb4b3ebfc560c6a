/*
 * Decides whether an account belongs to this machine by comparing its account-domain SID with the
 * machine's. The machine SID is found once through the WinNT directory provider and then cached.
 */
using System;
using System.Security.Principal;
using System.DirectoryServices;

namespace Seagull.Security
{
    class Utility
    {
        static SecurityIdentifier _machineSid;
        public static SecurityIdentifier MachineSid
        {
            get
            {
                // Retried on every access while still null, because a failed lookup leaves the
                // field unset.
                if (_machineSid == null)
                {

                    try
                    {
                        // Determine local machine SID to determine whether user is local or domain
                        DirectoryEntry local = new DirectoryEntry(String.Format("WinNT://{0},Computer",Environment.MachineName));

                        DirectoryEntry localMachine = null;
                        // Uses the first child object's SID and keeps only its account-domain
                        // part, which for local accounts is the machine SID.
                        foreach (DirectoryEntry child in local.Children)
                        {
                            localMachine = child;
                            break;
                        }
                        if (localMachine != null)
                        {
                            SecurityIdentifier sid = new SecurityIdentifier((byte[])localMachine.InvokeGet("objectSID"), 0);
                            _machineSid = sid.AccountDomainSid;
                        }
                    }
                    catch { }

                }
                return _machineSid;
            }
        }

        internal static bool IsUserLocal(string user)
        {
            SecurityIdentifier userSid = null;
            try
            {
                // Resolve sid for user
                NTAccount objUser = new NTAccount(user);
                // A name that cannot be translated gives false rather than an exception.
                userSid = objUser.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch { }
            if (userSid == null)
                return false;
            return IsUserLocal(userSid);
        }

        internal static bool IsUserLocal(SecurityIdentifier user)
        {
            SecurityIdentifier userDomainSid = user.AccountDomainSid;
            // SIDs with no account domain, such as well-known ones, are never local, and an
            // unknown machine SID also gives false.
            if (userDomainSid == null)
                return false;

            SecurityIdentifier machineSid = MachineSid;
            if (machineSid == null)
                return false;

            return (userDomainSid.CompareTo(machineSid) == 0);
        }
    }

}
