using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Seagull.Security
{
    /// <summary>
    /// Runs the code of a using block as another account (LogonUser, then impersonation of its
    /// token). When the logon is refused, or the host has no LogonUser, the block runs as the
    /// current account.
    /// </summary>
    public class CLRImpersonate : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private WindowsImpersonationContext _context;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                             int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public CLRImpersonate(string name, string password, string domain)
        {
            IntPtr token;
            try
            {
                if (!LogonUser(name, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    return;
                }
            }
            catch (DllNotFoundException)
            {
                return;
            }
            catch (EntryPointNotFoundException)
            {
                return;
            }

            try
            {
                _context = WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context = null;
            }
        }

        /// <summary>
        /// True when this thread already runs as an impersonated account, whose token may not
        /// log on and impersonate again.
        /// </summary>
        public static bool WillFailToDoubleImpersonate()
        {
            try
            {
                return WindowsIdentity.GetCurrent(true) != null;
            }
            catch (NotImplementedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the thread's impersonation, so it runs as the process account.
        /// </summary>
        public static void ForceDiscardExternalImpersonation()
        {
            WindowsIdentity.Impersonate(IntPtr.Zero);
        }
    }
}
