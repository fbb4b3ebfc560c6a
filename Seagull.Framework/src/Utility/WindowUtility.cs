using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Seagull.Framework.Interop;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Utility functions for working with Control-derived objects
	/// </summary>
    public static class WindowUtility
    {
        /// <summary>
        /// Each form's values go under its own subkey of this path in HKEY_CURRENT_USER, named by
        /// the caller's registry key.
        /// </summary>
        private const string RegistryPath = @"Software\Seagull Scientific\Window Positions\";
        private const string LayoutWindowState = "WindowState";
        private const string LayoutHeight = "Height";
        private const string LayoutWidth = "Width";
        private const string LayoutLeft = "Left";
        private const string LayoutTop = "Top";
        private const Int32 WS_EX_CONTROLPARENT = 0x10000;

        private const int GW_HWNDFIRST = 0;
        private const int GW_HWNDLAST = 1;
        private const int GW_HWNDNEXT = 2;
        private const int GW_HWNDPREV = 3;
        private const int GW_OWNER = 4;
        private const int GW_CHILD = 5;
        private const int GW_ENABLEDPOPUP = 6;

        private const int GWL_EXSTYLE = -20;
        private const int GWL_STYLE = -16;
        private const int GWL_ID = -12;

        private const uint WS_CHILD = 0x40000000;

        private const uint WM_SETREDRAW = 0x000B;
        private const uint WM_CHANGEUISTATE = 0x0127;
        private const uint WM_UPDATEUISTATE = 0x0128;

        private const short UIS_SET = 1;
        private const short UIS_CLEAR = 2;

        private const short UISF_HIDEFOCUS = 0x1;
        private const short UISF_HIDEACCEL = 0x2;
        private const short UISF_ACTIVE = 0x4;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, int relationship);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern UInt32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        [DllImport("user32.dll")]
        public static extern Int32 SetWindowLong(IntPtr hwnd, int index, Int32 newStyle);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Saves a form's position as last used. You must call LoadPosition to retrieve
        /// the values. Handy for saving window positions when visible child windows need to
        /// stay open over the parent.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="registryKey"></param>
        public static void SavePosition(Form form, string registryKey)
        {
            try
            {
                string valueKey = RegistryPath + registryKey;
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(valueKey);

                key.SetValue(LayoutWindowState, (int)form.WindowState);
                if (form.WindowState == FormWindowState.Normal)
                {
                    key.SetValue(LayoutLeft, form.Left);
                    key.SetValue(LayoutTop, form.Top);
                    key.SetValue(LayoutWidth, form.Width);
                    key.SetValue(LayoutHeight, form.Height);
                }
                else
                {
                    key.SetValue(LayoutLeft, form.RestoreBounds.Left);
                    key.SetValue(LayoutTop, form.RestoreBounds.Top);
                    key.SetValue(LayoutWidth, form.RestoreBounds.Width);
                    key.SetValue(LayoutHeight, form.RestoreBounds.Height);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads window position. Call this method from your form's OnLoad event handler
        /// Pass in the form that you want to load settings for and a string key to
        /// retrieve values from.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="registryKey"></param>
        public static void LoadPosition(Form form, string registryKey)
        {
            try
            {
                string valueKey = RegistryPath + registryKey;
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(valueKey);

                var state = (FormWindowState)key.GetValue(LayoutWindowState);
                // A form saved as minimized comes back as Normal, so it does not reopen out of
                // sight.
                if (state == FormWindowState.Minimized)
                {
                    state = FormWindowState.Normal;
                }
                int left = (int)key.GetValue(LayoutLeft);
                int top = (int)key.GetValue(LayoutTop);
                int height = (int)key.GetValue(LayoutHeight);
                int width = (int)key.GetValue(LayoutWidth);

                // The form is put into Normal state before the bounds are set, so the bounds
                // become its normal bounds. The saved state (for example Maximized) is applied
                // afterwards.
                form.WindowState = FormWindowState.Normal;
                form.Left = left;
                form.Top = top;
                form.Height = height;
                form.Width = width;
                form.WindowState = state;
                // Manual start position stops Windows Forms from replacing the restored location
                // when the form is shown.
                form.StartPosition = FormStartPosition.Manual;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recursively searches for the control with focus.
        /// </summary>
        public static Control FindFocusedChildControl(Control control)
        {
            if (control.Focused)
                return control;
            foreach (Control childControl in control.Controls)
            {
                Control focusedControl = FindFocusedChildControl(childControl);
                if (focusedControl != null)
                    return focusedControl;
            }
            return null;
        }

        /// <summary>
        /// Calls the PreviewKeyDown event on the focused child control of the parent control
        ///   and its parent controls.
        /// </summary>
        /// <param name="parentControl">Parent control containing the focused child control.</param>
        /// <param name="keyData">Key to process.</param>
        /// <returns>
        ///     True if the PreviewKeyDown event handler determined that keyData to be an input key.  False 
        ///     if the key is not recognized.
        /// </returns>
        public static bool InvokePreviewKeyDown(Control parentControl, Keys keyData)
        {
            // Walks from the focused control up to the topmost parent. The first control whose
            // handler sets IsInputKey ends the walk.
            for (Control childControl = FindFocusedChildControl(parentControl);
                 childControl != null;
                 childControl = childControl.Parent)
            {
                // New args for each control, so IsInputKey set by one control is not carried to
                // the next.
                var pkdArgs = new PreviewKeyDownEventArgs(keyData);
                ReflectionUtility.FireEvent(childControl, "PreviewKeyDown", pkdArgs);
                if (pkdArgs.IsInputKey)
                    return true;
            }
            return false;
        }

        public static void EnableChildControlNavigation(this Control control)
        {
            // This overwrites the whole extended style value, so any other extended style bits on
            // the window are cleared.
            SetWindowLong(control.Handle, GWL_EXSTYLE, WS_EX_CONTROLPARENT);
        }

        /// <summary>
        /// Walks up the parent chain of the hWnd window, calling <see cref="GetParent"/>
        /// until a window without the WS_CHILD style is encountered, and returns that window.
        /// Returns a zero handle if no such window is found.
        /// </summary>
        public static IntPtr GetParentOwnerWindow(IntPtr hWnd)
        {
            IntPtr rv = IntPtr.Zero;

            while (hWnd != IntPtr.Zero)
            {
                hWnd = GetParent(hWnd);
                UInt32 style = GetWindowLong(hWnd, GWL_STYLE);
                if ((style & WS_CHILD) == 0)
                {
                    return hWnd;
                }
            }

            return rv;
        }

        /// <summary>Returns the window handle of the first window in a list of windows.</summary>
        public static IntPtr GetFirstWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_HWNDFIRST);
        }

        /// <summary>Returns the window handle of the last window in a list of windows.</summary>
        public static IntPtr GetLastWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_HWNDLAST);
        }

        /// <summary>Returns the window handle of the next window in a list of windows.</summary>
        public static IntPtr GetNextWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_HWNDNEXT);
        }

        /// <summary>Returns the window handle of the previous window in a list of windows.</summary>
        public static IntPtr GetPreviousWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_HWNDPREV);
        }

        /// <summary>Returns the window handle of the owner window.</summary>
        public static IntPtr GetOwnerWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_OWNER);
        }

        /// <summary>Returns the window handle of the first child window.</summary>
        public static IntPtr GetFirstChildWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_CHILD);
        }

        /// <summary>
        /// Packs two 16-bit values into one 32-bit value. The low part is cast to ushort so a
        /// negative value does not sign-extend into the high word. For example, MAKELONG(2, 2) =
        /// 0x00020002 and MAKELONG(-1, 0) = 0x0000FFFF.
        /// </summary>
        public static int MAKELONG(short lowPart, short highPart)
        {
            return (int)(((ushort)lowPart) | (uint)(highPart << 16));
        }

        /// <summary>
        /// Must be paired with ResumeDrawing. Until then the control does not repaint.
        /// </summary>
        public static void SuspendDrawing(this Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ResumeDrawing(this Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            // Re-enabling redraw does not repaint by itself, so Refresh forces a repaint of
            // changes made while drawing was suspended.
            control.Refresh();
        }


        public static void MakeAcceleratorsVisible(this Control control, bool show)
        {
            // show clears the hide-accelerators flag and !show sets it, so underlines appear or
            // vanish. The flag is the high word and the action is the low word.
            SendMessage(control.Handle, WM_UPDATEUISTATE, (IntPtr)MAKELONG(show ? UIS_CLEAR : UIS_SET, UISF_HIDEACCEL), IntPtr.Zero);
        }
    }
}
