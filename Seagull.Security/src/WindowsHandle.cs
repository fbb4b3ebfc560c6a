/*
 * Wraps a raw window handle as an IWin32Window; IsValidWindow treats a null wrapper or a zero
 * handle as no window.
 */
using System;
using System.Windows.Forms;

namespace Seagull.Security
{
    class WindowsHandle : IWin32Window
    {
        IntPtr _hwnd;
        public WindowsHandle(IntPtr handle)
        {
            _hwnd = handle;
        }
        public IntPtr Handle
        {
            get {return _hwnd;}
        }
        static public bool IsValidWindow(IWin32Window window)
        {
            return (window != null) && (window.Handle != IntPtr.Zero);
        }
    }
}
