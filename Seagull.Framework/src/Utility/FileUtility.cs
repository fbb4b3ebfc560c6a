using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Seagull.Framework.Win32;

namespace Seagull.Framework.Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// Copies a file; an existing destination fails unless overwrite is set. A cancelled token stops
        /// the copy before it starts and leaves the destination untouched.
        /// </summary>
        public static bool CopyFileEx(string source, string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue)
                cancelToken.Value.ThrowIfCancellationRequested();
            File.Copy(source, destination, overwrite);
            return true;
        }

        /// <summary>
        /// Moves a file, across volumes too; with overwrite an existing destination is replaced.
        /// </summary>
        public static bool MoveFileEx(string source, string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue)
                cancelToken.Value.ThrowIfCancellationRequested();
            if (overwrite && File.Exists(destination) && !string.Equals(Path.GetFullPath(source), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
                File.Delete(destination);
            File.Move(source, destination);
            return true;
        }

        /// <summary>
        /// The shell's icon for a file name (the file need not exist); null where the shell gives none.
        /// </summary>
        public static Icon GetFileIcon(string fileName, bool largeIcon, bool linkOverlay)
        {
            const uint SHGFI_ICON = 0x100, SHGFI_SMALLICON = 0x1, SHGFI_LINKOVERLAY = 0x8000, SHGFI_USEFILEATTRIBUTES = 0x10;
            const uint FILE_ATTRIBUTE_NORMAL = 0x80;
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (largeIcon ? 0 : SHGFI_SMALLICON) | (linkOverlay ? SHGFI_LINKOVERLAY : 0);
            try
            {
                Shell32.SHFILEINFO info;
                Shell32.SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, out info, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Shell32.SHFILEINFO)), flags);
                return info.hIcon == IntPtr.Zero ? null : (Icon)Icon.FromHandle(info.hIcon).Clone();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return null;
            }
        }
    }
}
