using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;

namespace Seagull.Framework.OS
{
    /// <summary>
    /// User Account Control: whether it is there and on, whether this process runs elevated, and
    /// starting a program elevated.
    /// </summary>
    public static class Elevation
    {
        /// <summary>
        /// Thrown when an elevated process could not be started because the user declined the UAC
        /// prompt.
        /// </summary>
        public class ElevationException : Exception
        {
            public ElevationException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// UAC came with Windows NT 6.0; earlier Windows and other systems (Mono on Unix) have none.
        /// </summary>
        public static bool UACSupported()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// UAC is on unless the EnableLUA policy is set to 0.
        /// </summary>
        public static bool UACEnabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                return key != null && Convert.ToInt32(key.GetValue("EnableLUA", 1)) != 0;
            }
        }

        /// <summary>
        /// Under UAC an administrator's token holds the Administrators group only once elevated.
        /// </summary>
        public static bool IsElevated()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Starts the program elevated through the UAC prompt. "/elevated" comes first on its command
        /// line, before the given arguments, so the new process knows not to elevate again.
        /// </summary>
        /// <exception cref="ElevationException">The user declined the prompt.</exception>
        public static Process RunElevatedProcess(string path, params string[] args)
        {
            var arguments = new[] { "/elevated" }.Concat(args ?? new string[0]).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a);
            var startInfo = new ProcessStartInfo(path, string.Join(" ", arguments)) { UseShellExecute = true, Verb = "runas" };
            try
            {
                return Process.Start(startInfo);
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223) // ERROR_CANCELLED
            {
                throw new ElevationException(ex.Message, ex);
            }
        }
    }
}
