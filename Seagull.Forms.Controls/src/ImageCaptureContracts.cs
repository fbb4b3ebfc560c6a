using System;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Drawing.Scanning;

namespace Seagull.Forms.Controls
{
    public enum ImageCaptureType
    {
        Device,
        FileBrowser
    }

    /// <summary>
    /// A control that captures a picture (ImageCapture from a file or scanner, VideoCapture from a web camera).
    /// </summary>
    public interface IImageCapture
    {
        event EventHandler<ImageCapturedEventArgs> ImageCaptured;
        ImageCaptureSettings ImageCaptureSettings { get; set; }
        bool DesignView { get; set; }
        string DefaultFilePath { get; set; }
        bool IsInErrorState { get; }
        void ClearCapturedImage();
    }

    public class ImageCapturedEventArgs : EventArgs
    {
        public ImageCapturedEventArgs(string imagePath)
        {
            ImagePath = imagePath;
        }

        /// <summary>The captured image file, or null when the image was cleared.</summary>
        public string ImagePath { get; private set; }
    }

    /// <summary>Face crop margins, in percent of the face width.</summary>
    public class FaceDetectionOptions
    {
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
    }

    public class ImageCaptureSettings
    {
        public ImageCaptureSettings()
        {
            ImageCaptureType = ImageCaptureType.FileBrowser;
            DeviceInterface = ScannerInfo.ScannerInterface.Twain;
            FaceDetectionOptions = new FaceDetectionOptions();
            PreviewBackColor = SystemColors.Control;
            PreviewBorderStyle = BorderStyle.FixedSingle;
        }

        public ImageCaptureType ImageCaptureType { get; set; }
        public ScannerInfo.ScannerInterface DeviceInterface { get; set; }
        public string DeviceName { get; set; }
        public string DeviceUniqueId { get; set; }
        public string DeviceId { get; set; }
        public string FilePath { get; set; }
        public bool EnableFaceDetection { get; set; }
        public FaceDetectionOptions FaceDetectionOptions { get; set; }
        public Color PreviewBackColor { get; set; }
        public BorderStyle PreviewBorderStyle { get; set; }

        /// <summary>Takes the machine's default capture device (the first one the scanning layer finds).</summary>
        public void LoadDefault()
        {
            ScannerInfo device = ScannerInfo.GetDefault();
            if (device != null)
            {
                DeviceName = device.Name;
                DeviceUniqueId = device.UniqueId;
                DeviceInterface = device.Interface;
            }
        }
    }

    public interface IDataEntrySingleBinding
    {
        event EventHandler BoundValueChanged;
        string BoundValue { get; set; }
    }

    public interface IDataEntryIOControl
    {
        void Connect();
        void Disconnect();
    }

    public interface IAutoSizableDataEntryControl
    {
        void UpdateSize();
    }

    public static class DataEntryControlUtility
    {
        public static int GetDisplayDPI()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)graphics.DpiX;
            }
        }

        /// <summary>Paints the part of the form's background that lies behind a transparent control.</summary>
        public static void PaintFormBackground(Control control, PaintEventArgs e)
        {
            Form form = control.FindForm();
            Color color = form != null ? form.BackColor : SystemColors.Control;
            using (Brush brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, control.ClientRectangle);
            }
        }

        /// <summary>Draws the siblings below the control that overlap it, so the control shows them through.</summary>
        public static void DrawSiblingsOnBackground(Control control, Graphics graphics)
        {
            Control parent = control.Parent;
            if (parent == null)
                return;
            for (int i = parent.Controls.Count - 1; i > parent.Controls.GetChildIndex(control); i--)
            {
                Control sibling = parent.Controls[i];
                if (!sibling.Visible || !sibling.Bounds.IntersectsWith(control.Bounds))
                    continue;
                using (Bitmap bitmap = new Bitmap(sibling.Width, sibling.Height))
                {
                    sibling.DrawToBitmap(bitmap, new Rectangle(Point.Empty, sibling.Size));
                    graphics.DrawImage(bitmap, sibling.Left - control.Left, sibling.Top - control.Top);
                }
            }
        }
    }
}
