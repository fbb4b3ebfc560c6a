namespace Seagull.Framework.Win32
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    public enum LogonType
    {
        Interactive = 2
    }

    public static class ImpersonatationNativeMethods
    {
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        public const int ERROR_LOGON_FAILURE = 1326;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>
    /// Logs a Windows account on and impersonates it on the calling thread until Dispose.
    /// </summary>
    public class Impersonation : IDisposable
    {
        private IntPtr _token = IntPtr.Zero;
        private WindowsImpersonationContext _context;

        /// <summary>
        /// Returns 0 once the thread impersonates the account, else the Win32 error code. A user
        /// name such as "DOMAIN\user" given with no domain is split. Where the logon service
        /// is absent (Mono off Windows) the logon fails like a refused one.
        /// </summary>
        public int LogonUser(string domain, string userName, string password, LogonType logonType)
        {
            int separator = userName.IndexOf('\\');
            if (domain == null && separator >= 0)
            {
                domain = userName.Substring(0, separator);
                userName = userName.Substring(separator + 1);
            }

            try
            {
                if (!ImpersonatationNativeMethods.LogonUser(userName, domain, password, (int)logonType,
                        ImpersonatationNativeMethods.LOGON32_PROVIDER_DEFAULT, out _token))
                    return Marshal.GetLastWin32Error();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return ImpersonatationNativeMethods.ERROR_LOGON_FAILURE;
            }

            _context = WindowsIdentity.Impersonate(_token);
            return 0;
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context.Dispose();
                _context = null;
            }

            if (_token != IntPtr.Zero)
            {
                ImpersonatationNativeMethods.CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }
    }
}
