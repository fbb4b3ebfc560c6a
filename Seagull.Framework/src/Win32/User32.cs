namespace Seagull.Framework.Win32
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// user32.dll calls. Where the DLL is absent (Mono off Windows) each call throws
    /// DllNotFoundException.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
