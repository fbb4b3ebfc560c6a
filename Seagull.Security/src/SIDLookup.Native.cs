using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Seagull.Security
{
    public partial class SIDLookup
    {
        enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// Win32 error codes returned by Marshal.GetLastWin32Error.
        /// </summary>
        const int NO_ERROR = 0;
        /// <summary>
        /// Expected from the first call with a null buffer. That call only reports the sizes.
        /// </summary>
        const int ERROR_INSUFFICIENT_BUFFER = 122;
        const int ERROR_INVALID_FLAGS = 1004;


        // <summary>
        // target computer
        // <paramref name="Sid"/> the account SID
        // <paramref name="lpName"/> address of static buffer
        // <paramref name="cbName"/> address of static buffer size
        // <paramref name="lpReferencedDomainName"/> address of static domain name buffer
        // <paramref name="cbReferencedDomainName"/> domain name buffer size
        // <paramref name="peUse"/> SID type
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern Boolean LookupAccountSid(String lpSystemName, [MarshalAs(UnmanagedType.LPArray)] Byte[] Sid, StringBuilder lpName,
          ref UInt32 cchName, StringBuilder ReferencedDomainName, ref UInt32 cchReferencedDomainName, out SID_NAME_USE peUse);
        // </summary>
        // <summary>
        // target computer
        // <paramref name="lpAccountName"/> address of account name string
        // <paramref name="Sid"/> address of static SID buffer
        // <paramref name="cbSid"/> address of static SID buffer size
        // <paramref name="ReferencedDomainName"/> static domain name buffer
        // <paramref name="cchReferencedDomainName"/> static domain name buffer size
        // <paramref name="peUse"/> SID type
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern Boolean LookupAccountName(
            String                  lpSystemName,
            String                  lpAccountName,
            [MarshalAs(UnmanagedType.LPArray)] Byte[] Sid,
            ref UInt32              cbSid,
            System.Text.StringBuilder ReferencedDomainName,
            ref UInt32              cchReferencedDomainName,
            out SID_NAME_USE        peUse
            );
        // </summary>
        [DllImport("advapi32.dll")]
        extern static UInt32 GetLengthSid(IntPtr pSid);
        /// <summary>
        /// The returned SID must be freed with LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        extern static bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);
        /// <summary>
        /// The returned string must be freed with LocalFree.
        /// </summary>
        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Auto)]
        extern static bool ConvertSidToStringSid(
            [MarshalAs(UnmanagedType.LPArray)] Byte[] pSID,
            out IntPtr ptrSid);
        // <summary>
        // <paramref name="hMem"/> memory handle
        [DllImport("kernel32.dll")]
        extern static IntPtr LocalFree(IntPtr hMem);
        // </summary>

    }
}
