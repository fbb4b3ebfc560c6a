// Stand-in for the LEADTOOLS Multimedia capture ActiveX (ltmm) and its Windows Forms wrapper: a capture control
// with its list of video devices. Camera drivers are a Windows host service; here the device list is empty.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Leadtools.Multimedia
{
    public enum CaptureMode { Still }

    public class VideoDevice
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
    }

    public class VideoDevices
    {
        private readonly List<VideoDevice> _devices = new List<VideoDevice>();

        public int Count { get { return _devices.Count; } }

        public VideoDevice this[int index] { get { return _devices[index]; } }

        /// <summary>The selected device's index, -1 for none.</summary>
        public int Selection { get; set; } = -1;
    }

    public class CaptureCtrl
    {
        public Color BackColor { get; set; }
        public VideoDevices VideoDevices { get; } = new VideoDevices();
        public bool Preview { get; set; }
        private bool _capturing;

        public void StartCapture(CaptureMode mode)
        {
            if (VideoDevices.Selection < 0)
                throw new InvalidOperationException("No video device is selected.");
            _capturing = true;
        }

        public Image CaptureImage()
        {
            if (!_capturing)
                throw new InvalidOperationException("Capture has not been started.");
            return new Bitmap(1, 1);
        }
    }

    public class AxVideoCapture : UserControl
    {
        public CaptureCtrl AxCaptureCtrl { get; } = new CaptureCtrl();
    }
}
