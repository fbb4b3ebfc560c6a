namespace Seagull.Framework.Win32
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// shell32.dll calls. Where the DLL is absent (Mono off Windows) each call throws
    /// DllNotFoundException.
    /// </summary>
    public static class Shell32
    {
        public const uint SHGFI_EXETYPE = 0x000002000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// Returns a value above 32 on success; lpResult (260 characters) gets the program path.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "FindExecutableW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindExecutable32(string lpFile, string lpDirectory, StringBuilder lpResult);

        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        public static int HiWord(int value)
        {
            return (value >> 16) & 0xFFFF;
        }

        public static int LoWord(int value)
        {
            return value & 0xFFFF;
        }
    }
}
