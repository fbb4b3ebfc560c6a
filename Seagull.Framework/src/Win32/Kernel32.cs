namespace Seagull.Framework.Win32
{
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// kernel32.dll calls. Where the DLL is absent (Mono off Windows) each call throws
    /// DllNotFoundException.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// Returns the length written, 0 on failure, or the size needed when the buffer is too
        /// small.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetLongPathName32(string lpszShortPath, StringBuilder lpszLongPath, int cchBuffer);
    }
}
