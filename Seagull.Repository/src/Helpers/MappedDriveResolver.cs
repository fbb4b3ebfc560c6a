using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// Turns a path on a mapped network drive into its UNC form, so that it stays valid for
    /// processes and services that do not see the user's drive mappings.
    /// </summary>
    public static class MappedDriveResolver
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// Z:\Labels\A.btw on a drive mapped to \\server\share gives \\server\share\Labels\A.btw.
        /// Any other path (a local drive, a UNC path, a relative or Unix path) comes back as it is.
        /// </summary>
        public static string ResolveToUNC(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
                return path;

            var remoteName = new StringBuilder(1024);
            int length = remoteName.Capacity;
            try
            {
                // 0 is NO_ERROR; a drive that is not a network connection gives ERROR_NOT_CONNECTED.
                if (WNetGetConnection(path.Substring(0, 2), remoteName, ref length) == 0)
                    return remoteName.ToString().TrimEnd('\\') + path.Substring(2);
            }
            catch (DllNotFoundException)
            {
                // No Windows networking here, so there are no mapped drives either.
            }
            return path;
        }
    }
}
