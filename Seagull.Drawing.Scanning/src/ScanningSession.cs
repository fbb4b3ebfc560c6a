// Stand-in for the scanner and camera devices (TWAIN, WIA, web cameras), a device host not rebuilt here: the machine
// reports no devices, and acquiring from one gives a cancelled result holding InvalidDeviceException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Seagull.Drawing.Scanning
{
    /// <summary>
    /// A picture source: a TWAIN or WIA scanner or a web camera.
    /// </summary>
    public class ScannerInfo
    {
        public enum ScannerInterface
        {
            Twain,
            Wia,
            WebCamera
        }

        public string Name { get; set; }
        public string UniqueId { get; set; }
        public ScannerInterface Interface { get; set; }

        /// <summary>The capture devices the machine reports. TWAIN and WIA are Windows drivers; where they are absent the list is empty.</summary>
        public static List<ScannerInfo> GetDevices()
        {
            return new List<ScannerInfo>();
        }

        public static ScannerInfo GetDefault()
        {
            List<ScannerInfo> devices = GetDevices();
            return devices.Count > 0 ? devices[0] : null;
        }
    }

    public class InvalidDeviceException : Exception
    {
        public InvalidDeviceException(string deviceUniqueId)
            : base("The capture device '" + deviceUniqueId + "' is not available.")
        {
        }
    }

    public class ScanResult
    {
        public ScanResult()
        {
            Files = new List<string>();
            DialogResult = DialogResult.Cancel;
        }

        public DialogResult DialogResult { get; set; }
        public List<string> Files { get; private set; }
        public Exception Exception { get; set; }

        public void DeleteFiles()
        {
            foreach (string file in Files)
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            Files.Clear();
        }
    }

    public static class ScanningSession
    {
        /// <summary>
        /// Acquires pictures from the device; the files are the scanned pages. A device that the machine
        /// does not report gives a cancelled result holding InvalidDeviceException.
        /// </summary>
        public static ScanResult Acquire(IWin32Window owner, string deviceUniqueId)
        {
            ScanResult result = new ScanResult();
            if (ScannerInfo.GetDevices().Find(d => d.UniqueId == deviceUniqueId) == null)
                result.Exception = new InvalidDeviceException(deviceUniqueId);
            return result;
        }
    }
}
