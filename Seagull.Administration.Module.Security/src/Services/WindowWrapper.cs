using System;
using System.Windows.Forms;

namespace Seagull.Administration.Module.Security.Services
{
    /// <summary>
    /// A WPF window's handle as the owner of a Windows Forms dialog.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
