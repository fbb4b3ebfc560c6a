using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Maestro.Application
{
    /// <summary>
    /// The program's message boxes, owned by the main window.
    /// </summary>
    public static class MessageUtility
    {
        public static bool Confirm(string message, MessageID messageID)
        {
            return MessageBox.Show(MainForm.Instance, message, Identity.Product.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void Error(string message)
        {
            MessageBox.Show(MainForm.Instance, message, Identity.Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a notice once per run for each message ID; later notices of the same ID go to the status bar.
        /// </summary>
        public static void Notify(string message, MessageID messageID)
        {
            MainForm mainForm = MainForm.Instance;
            if (mainForm == null || mainForm.IsDisposed)
                return;
            mainForm.BeginInvoke((MethodInvoker)(() => mainForm.ShowNotice(message, messageID)));
        }
    }

    /// <summary>
    /// The name and address of this computer (the cluster node itself, not a cluster identity).
    /// </summary>
    public static class ComputerUtility
    {
        public static string NodeComputerName
        {
            get { return Dns.GetHostName().ToUpperInvariant(); }
        }

        /// <summary>
        /// The first IPv4 address of this computer, or the loopback address where it has none.
        /// </summary>
        public static string NodeComputerIpAddress
        {
            get
            {
                try
                {
                    foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                            return address.ToString();
                }
                catch (SocketException)
                {
                }
                return IPAddress.Loopback.ToString();
            }
        }
    }

    /// <summary>
    /// Tidies a context menu before it opens: a submenu with no visible item is hidden, and so are
    /// separators at the ends or next to another separator.
    /// </summary>
    public static class MenuUtility
    {
        public static void UpdateSubMenuVisibility(ToolStrip menu)
        {
            foreach (ToolStripItem item in menu.Items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null || !menuItem.HasDropDownItems)
                    continue;
                bool anyVisible = false;
                foreach (ToolStripItem subItem in menuItem.DropDownItems)
                    anyVisible |= subItem.Available && !(subItem is ToolStripSeparator);
                if (!anyVisible)
                    menuItem.Available = false;
            }
        }

        public static void UpdateSeparatorVisibility(ToolStrip menu)
        {
            ToolStripItem previous = null;
            foreach (ToolStripItem item in menu.Items)
            {
                if (item is ToolStripSeparator)
                {
                    item.Available = previous != null && !(previous is ToolStripSeparator);
                    if (item.Available)
                        previous = item;
                }
                else if (item.Available)
                    previous = item;
            }
            if (previous is ToolStripSeparator)
                previous.Available = false;
        }
    }

    public static class LogUtility
    {
        /// <summary>
        /// A new log file name in the folder: the prefix, the start time and the process ID
        /// ("Application_20240131_142501_1234.log").
        /// </summary>
        public static string GenerateLogFileName(string prefix, string folder)
        {
            string name = string.Format("{0}_{1:yyyyMMdd_HHmmss}_{2}.log", prefix, DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id);
            return Path.Combine(folder, name);
        }
    }
}
