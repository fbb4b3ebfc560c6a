using System;
using Seagull.Framework.Win32;

namespace Seagull.Integrations
{
    /// <summary>
    /// Wraps a raw token handle so that it is closed through CloseHandle when released; 0 and -1
    /// count as invalid and are never closed.
    /// </summary>
    internal sealed class SafeTokenHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            this.handle = handle;
        }

        protected override bool ReleaseHandle()
        {
            return ImpersonatationNativeMethods.CloseHandle(handle);
        }
    }
}
