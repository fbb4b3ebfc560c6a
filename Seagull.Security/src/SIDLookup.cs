/*
 * Converts between account names and string SIDs through the Win32 imports declared on this class.
 * FindSID calls LookupAccountName twice: first without buffers to learn the sizes, then with
 * buffers of those sizes. Find turns a string SID into binary form, resolves it to a name and
 * domain, and classifies the account. Lookup failures give null or a partly filled account rather
 * than an exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Seagull.Security
{
    public partial class SIDLookup
    {
        // Find SID by user or group name
        public static string FindSID(string userName)
        {
            byte[] sid = null;
            uint cchSID = 0;
            SID_NAME_USE sidNameUse;
            uint cchDomainName = 0;
            int err = NO_ERROR;

            // get required buffer size
            if (!LookupAccountName(null, userName, null, ref cchSID, null, ref cchDomainName, out sidNameUse))
            {
                err = Marshal.GetLastWin32Error();
                // Only these two errors lead to the sized retry; any other error leaves err
                // non-zero, and the method returns null.
                if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
                {
                    sid = new Byte[cchSID];
                    err = 0;

                    StringBuilder domainName = new System.Text.StringBuilder((int)cchDomainName);

                    // lookup the SID for the account
                    if (!LookupAccountName(null, userName, sid, ref cchSID, domainName, ref cchDomainName, out sidNameUse))
                    {
                        err = Marshal.GetLastWin32Error();
                    }
                }
            }
            else
            {
                return null;
            }

            IntPtr ptrSID;
            // ConvertSidToStringSid allocates the returned string, so it is copied into managed
            // memory and then released with LocalFree.
            if ((err == 0) && ConvertSidToStringSid(sid, out ptrSID))
            {
                string strSID = Marshal.PtrToStringAuto(ptrSID);
                LocalFree(ptrSID);

                return strSID;
            }

            return null;
        }

        // Find username and domain associated with SID (RID) value
        public static UserAccount Find(String sid)
        {
            UserAccount user = new UserAccount();
            user.SID = sid;

            // Buffers start at the default StringBuilder capacity. If the first lookup reports
            // ERROR_INSUFFICIENT_BUFFER, the lengths it wrote back are used to grow them for one
            // more try.
            StringBuilder name = new StringBuilder();
            uint nameLength = (uint)name.Capacity;
            StringBuilder domain = new StringBuilder();
            uint domainLength = (uint)domain.Capacity;
            SID_NAME_USE sidNameUse;
            int nError = 0;
            IntPtr sidBytesPtr = new System.IntPtr(0);

            // On a malformed SID, the result carries only the SID; the name, domain and logon name
            // stay empty.
            if (!ConvertStringSidToSid(sid, out sidBytesPtr) || sidBytesPtr == IntPtr.Zero)
            {
                return user;
            }
            int size = (int)GetLengthSid(sidBytesPtr);

            Byte[] sidBytes = new Byte[size];
            Marshal.Copy(sidBytesPtr, sidBytes, 0, size);
            Marshal.FreeHGlobal(sidBytesPtr);

            // lookup the SID for the account
            if (!LookupAccountSid(null, sidBytes, name, ref nameLength, domain, ref domainLength, out sidNameUse))
            {
                nError = Marshal.GetLastWin32Error();

                // if the error was that the buffer wasn't large 
                // enough, try again with a more sutable amount of memory
                if (nError == ERROR_INSUFFICIENT_BUFFER)
                {
                    name.EnsureCapacity((Int32)nameLength);
                    domain.EnsureCapacity((Int32)domainLength);
                    nError = 0;
                    if (!LookupAccountSid(null, sidBytes, name, ref nameLength, domain, ref domainLength, out sidNameUse))
                    {
                        nError = Marshal.GetLastWin32Error();
                    }
                }
            }

            if (nError != 0)
            {
                return user;
            }

            // Users and aliases count as users, and groups and well-known groups count as groups.
            // Any other type returns with only the SID filled in.
            switch (sidNameUse)
            {
                case SID_NAME_USE.SidTypeUser:
                case SID_NAME_USE.SidTypeAlias:
                    user.AccountType = AccountType.User;
                    break;

                case SID_NAME_USE.SidTypeGroup:
                case SID_NAME_USE.SidTypeWellKnownGroup:
                    user.AccountType = AccountType.Group;
                    break;

                default:
                    return user;
            }

            user.Name = name.ToString();
            user.Domain = domain.ToString();

            // The logon name is "DOMAIN\name" when a domain came back, and just the name
            // otherwise.
            if (user.Domain.Length > 0)
            {
                user.LogonName = user.Domain + '\\' + user.Name;
            }
            else
            {
                user.LogonName = user.Name;
            }

            return user;
        }
    }
}
