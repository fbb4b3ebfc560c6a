/*
 * Captures still images from a video device through the LEADTOOLS multimedia capture control. It
 * shows a live preview first, then the captured still in a picture box. One toolbar button toggles
 * between capture and redo, and its text serves as the state. The adjust button opens a dialog on
 * the raw frame. After each capture, adjustment or redo, the current image is written to a
 * temporary BMP and ImageCaptured is raised with its path; the file is deleted once the handlers
 * return. In design view only the picture box is shown, and the device control is not created
 * until design view is left. Failures are stored in _lastException, which drives IsInErrorState.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using Seagull.Drawing.Scanning;
using Seagull.Forms.Controls.Properties;
using Leadtools.Multimedia;

namespace Seagull.Forms.Controls
{
    public partial class VideoCapture : UserControl, IImageCapture
    {
        public VideoCapture()
        {
            this.InitializeComponent();

            this.captureToolStripButton.Dock = DockStyle.Fill;
            this.captureToolStripButton.Text = Resources.IdsCapture;

            // The adjust button stays hidden until an image has been captured.
            this.adjustToolStripSeparator.Available = false;
            this.adjustToolStripButton.Available = false;

            // Starting in design view puts the picture box in the layout without creating the
            // device control.
            this.DesignView = true;
        }

        private ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();
        /// <summary>
        /// This is the image that is shown and handed out. Without face detection it is the same
        /// object as _originalImage.
        /// </summary>
        private Image _capturedImage = null;
        /// <summary>
        /// This is the raw captured frame that the adjust dialog works on.
        /// </summary>
        private Image _originalImage = null;
        private PictureBox _pictureCapture = new PictureBox();
        private ImageAdjustmentData _imageAdjustmentData = new ImageAdjustmentData();
        private bool _designView = false;
        private AxVideoCapture _axVideoCapture = null;
        /// <summary>
        /// Set by failures while creating the control, selecting a device or capturing. It is
        /// cleared only when new settings are assigned.
        /// </summary>
        private Exception _lastException = null;

        #region IImageCapture Members

        /// <summary>
        /// Builds the capture control at most once. Any exception is recorded in _lastException and
        /// traced, which may leave _axVideoCapture null. Callers such as the DesignView setter check for it.
        /// </summary>
        private void CreateAxVideoCapture()
        {
            if (_axVideoCapture == null)
            {
                try
                {
                    _axVideoCapture = new AxVideoCapture();
                    _axVideoCapture.Dock = DockStyle.Fill;
                    _axVideoCapture.TabIndex = 1;
                    _axVideoCapture.Name = "_axVideoCapture";

                    // Settings are applied now because these setters skip their work while no
                    // device control exists. The device is looked up by DeviceId as its name, with
                    // no friendly-name fallback.
                    SetAxVideoCaptureBackColor(_imageCaptureSettings.PreviewBackColor);
                    SetAxVideoCaptureBorderStyle(BorderStyle.None);
                    SetAxVideoCaptureVideoSource(_imageCaptureSettings.DeviceId, null);
                }
                catch (Exception exception)
                {
                    _lastException = exception;
                    Trace.WriteLine(exception.Message);
                }
            }
        }

        private void DisposeImages()
        {
            // When the two fields share one image, the original reference is dropped after the
            // first Dispose, so that image is not disposed twice.
            if (_capturedImage != null)
            {
                _capturedImage.Dispose();
                if (_capturedImage == _originalImage)
                {
                    _originalImage = null;
                }
                _capturedImage = null;
            }

            if (_originalImage != null)
            {
                _originalImage.Dispose();
                _originalImage = null;
            }
        }

        /// <summary>
        /// Event raised when a picture image has been captured.
        /// </summary>
        [Description("Event raised when a picture image has been captured.")]
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;

        private void OnImageCaptured()
        {
            // With no subscribers, no file is written at all.
            if (this.ImageCaptured != null)
            {
                string imagePath = null;
                try
                {
                    if (_capturedImage != null)
                    {
                        // The random name goes in the system temp folder, so repeated captures do
                        // not overwrite each other's files.
                        string fileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".bmp"; // allow only up to 11 characters (8+3)
                        imagePath = Path.Combine(Path.GetTempPath(), fileName);
                        _capturedImage.Save(imagePath, System.Drawing.Imaging.ImageFormat.Bmp);
                    }

                    // A null path tells handlers that the image was cleared.
                    ImageCapturedEventArgs e = new ImageCapturedEventArgs(imagePath);
                    this.ImageCaptured(this, e);
                }
                finally
                {
                    // Deleting runs even if a handler throws, and a failed delete is ignored, so
                    // the cleanup itself never raises an error.
                    try
                    {
                        if (imagePath != null)
                        {
                            File.Delete(imagePath);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        [Browsable(false)]
        public bool DesignView
        {
            get
            {
                return _designView;
            }

            set
            {
                // The value is stored first because SetAxVideoCaptureVideoSource, reached through
                // CreateAxVideoCapture, reads DesignView to decide whether to start the preview.
                _designView = value;

                if (value)
                {
                    this.mainTableLayoutPanel.SuspendLayout();
                    this.mainTableLayoutPanel.Controls.Remove(_axVideoCapture);
                    this.mainTableLayoutPanel.Controls.Add(_pictureCapture);
                    _pictureCapture.Dock = DockStyle.Fill;
                    this.captureToolStripButton.Enabled = true;
                    this.mainTableLayoutPanel.ResumeLayout();
                }
                else
                {
                    this.mainTableLayoutPanel.SuspendLayout();
                    this.CreateAxVideoCapture();
                    // If creation failed, the picture box stays in place and the failure shows
                    // through IsInErrorState.
                    if (_axVideoCapture != null)
                    {
                        this.mainTableLayoutPanel.Controls.Remove(_pictureCapture);
                        this.mainTableLayoutPanel.Controls.Add(_axVideoCapture, 0, 0);
                        _axVideoCapture.Dock = DockStyle.Fill;
                    }
                    this.mainTableLayoutPanel.ResumeLayout();

                }
            }
        }         

        [Browsable(false)]
        public ImageCaptureSettings ImageCaptureSettings
        {
            get
            {
                return _imageCaptureSettings;
            }

            set
            {
                // Cleared first, so IsInErrorState reflects only failures under the new settings;
                // the device selection below may record a new one.
                _lastException = null;
                _imageCaptureSettings = value;
                // This reselects the device by DeviceId. It does nothing while no device control
                // exists.
                SetAxVideoCaptureVideoSource(_imageCaptureSettings.DeviceId, null);
                _pictureCapture.BackColor = _imageCaptureSettings.PreviewBackColor;
                SetAxVideoCaptureBackColor(_imageCaptureSettings.PreviewBackColor);
                _pictureCapture.BorderStyle = _imageCaptureSettings.PreviewBorderStyle;
                SetAxVideoCaptureBorderStyle(_imageCaptureSettings.PreviewBorderStyle);
            }
        }

        [Browsable(false)]
        public string DefaultFilePath
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool IsInErrorState
        {
            get
            {
                return this.LastException != null;
            }
        }

        [Browsable(false)]
        public Exception LastException
        {
            get
            {
                return _lastException;
            }
        }

        #endregion

        #region New Properties

        [Category("Appearance")]
        [Description("The border style of the preview area.")]
        [DefaultValue(BorderStyle.Fixed3D)]
        public BorderStyle PreviewBorderStyle
        {
            get
            {
                return _imageCaptureSettings.PreviewBorderStyle;
            }
            set
            {
                _imageCaptureSettings.PreviewBorderStyle = value;
                SetAxVideoCaptureBorderStyle(value);
                _pictureCapture.BorderStyle = value;
            }
        }

        #endregion

        #region New Methods
        public void ClearCapturedImage()
        {
            // Any button text other than the capture text means a still image is shown. The
            // simulated click runs the redo branch, which discards the image and raises
            // ImageCaptured with a null path. Otherwise the method does nothing.
            if (this.captureToolStripButton.Text != Resources.IdsCapture)
            {
                this.captureToolStripButton_Click(null, null);
            }
        }

        private void SetAxVideoCaptureBackColor(Color color)
        {
            if (_axVideoCapture != null)
            {
                _axVideoCapture.AxCaptureCtrl.BackColor = color;
            }
        }

        private void SetAxVideoCaptureBorderStyle(BorderStyle borderStyle)
        {
            if (_axVideoCapture != null)
            {
                _axVideoCapture.BorderStyle = borderStyle;
            }
        }

        private void SetAxVideoCaptureVideoSource(int videoSource)
        {
            if (_axVideoCapture != null)
            {
                try
                {
                    // Accepts values from -1 to Count-1. For example, with two devices, 1 selects
                    // the second and starts the preview, -1 selects none and disables the capture
                    // button, and 2 is ignored.
                    if (videoSource >= -1 && videoSource < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count)
                    {
                        // The preview is stopped before the selection changes.
                        _axVideoCapture.AxCaptureCtrl.Preview = false;
                        _axVideoCapture.AxCaptureCtrl.VideoDevices.Selection = videoSource;
                        // In design view only the selection changes; no preview is started and the
                        // button state is left as it is.
                        if (!this.DesignView)
                        {
                            if (videoSource > -1)
                            {
                                _axVideoCapture.AxCaptureCtrl.Preview = true;
                                _axVideoCapture.AxCaptureCtrl.StartCapture(CaptureMode.Still);
                                this.captureToolStripButton.Enabled = true;
                            }
                            else
                            {
                                this.captureToolStripButton.Enabled = false;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    _lastException = exception;
                    Trace.WriteLine(exception.Message);
                }
            }
        }

        private void SetAxVideoCaptureVideoSource(string videoSourceName, string friendlyName)
        {
            if (_axVideoCapture != null)
            {
                int deviceId = -1;

                if (videoSourceName != null)
                {
                    // The loop has no break, so the last device whose name matches, ignoring case,
                    // is the one used.
                    for (int i = 0; i < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count; i++)
                    {
                        if (string.Compare(_axVideoCapture.AxCaptureCtrl.VideoDevices[i].Name, videoSourceName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            deviceId = i;
                        }
                    }
                }

                // The friendly name is tried only when no name matched. If neither matched, -1 is
                // passed on and deselects the device.
                if (deviceId == -1 && friendlyName != null)
                {
                    for (int i = 0; i < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count; i++)
                    {
                        if (string.Compare(_axVideoCapture.AxCaptureCtrl.VideoDevices[i].FriendlyName, friendlyName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            deviceId = i;
                        }
                    }
                }

                this.SetAxVideoCaptureVideoSource(deviceId);
            }
        }

        #endregion

        #region Event Handlers

        private void captureToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs before both branches, so detection uses the configured margins and no crop
                // or tone values carry over from the previous image.
                _imageAdjustmentData.Reset(_imageCaptureSettings.FaceDetectionOptions);

                if (this.captureToolStripButton.Text == Resources.IdsCapture)
                {
                    _originalImage = _axVideoCapture.AxCaptureCtrl.CaptureImage();

                    if (this.ImageCaptureSettings.EnableFaceDetection)
                    {
                        Rectangle rectangle;
                        // Detection works on a Bitmap copy. If no face is found, _capturedImage
                        // receives that uncropped copy and the rectangle is empty, so on this path
                        // the captured image is never the same object as the original.
                        ControlUtility.DetectFace(new Bitmap(_originalImage),
                                 _imageAdjustmentData.FaceDetectionLeftMargin,
                                _imageAdjustmentData.FaceDetectionRightMargin,
                                _imageAdjustmentData.FaceDetectionTopMargin,
                                _imageAdjustmentData.FaceDetectionBottomMargin,
                           out rectangle,
                            out _capturedImage);
                        _imageAdjustmentData.CropRectangle = rectangle;
                    }
                    else
                    {
                        // Here both fields share one image, which DisposeImages and the adjust
                        // handler take into account.
                        _capturedImage = _originalImage;
                    }
                    _pictureCapture.Image = _capturedImage;
                    _pictureCapture.SizeMode = PictureBoxSizeMode.Zoom;

                    this.mainTableLayoutPanel.SuspendLayout();
                    this.mainTableLayoutPanel.Controls.Remove(_axVideoCapture);
                    this.mainTableLayoutPanel.Controls.Add(_pictureCapture);
                    _pictureCapture.Dock = DockStyle.Fill;
                    this.mainTableLayoutPanel.ResumeLayout();

                    // The redo text marks the state that the next click and ClearCapturedImage
                    // check.
                    this.captureToolStripButton.Text = Resources.IdsRedo;
                    this.adjustToolStripSeparator.Available = true;
                    this.adjustToolStripButton.Available = true;

                    // The preview is stopped while the still image is shown.
                    _axVideoCapture.AxCaptureCtrl.Preview = false;

                    OnImageCaptured();
                }
                else
                {
                    _axVideoCapture.AxCaptureCtrl.Preview = true;
                    
                    this.mainTableLayoutPanel.SuspendLayout();
                    this.mainTableLayoutPanel.Controls.Remove(_pictureCapture);
                    this.mainTableLayoutPanel.Controls.Add(_axVideoCapture);
                    _axVideoCapture.Dock = DockStyle.Fill;
                    this.captureToolStripButton.Text = Resources.IdsCapture;
                    this.adjustToolStripSeparator.Available = false;
                    this.adjustToolStripButton.Available = false;
                    this.mainTableLayoutPanel.ResumeLayout();
                    
                    // The picture box lets go of the image before the images are disposed.
                    _pictureCapture.Image = null;
                    DisposeImages();

                    // The images are gone at this point, so handlers receive a null path.
                    OnImageCaptured();
                }
            }
            catch (Exception exception)
            {
                // Recorded so that IsInErrorState reports the failure after the message box
                // closes.
                _lastException = exception;
                MessageBox.Show(Resources.IdsImageCaptureFailed, Resources.IdsImageCapture, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Trace.WriteLine(exception.Message);
            }
        }

        private void adjustToolStripButton_Click(object sender, EventArgs e)
        {
            AdjustImageForm form = new AdjustImageForm();
            // The dialog starts from the unadjusted frame and gets a clone of the adjustment data,
            // so cancelling leaves the stored data unchanged.
            form.Image = _originalImage;
            form.SetAdjustmentData((ImageAdjustmentData)_imageAdjustmentData.Clone());
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // The old adjusted image is disposed unless it is the original, which is still
                // needed.
                if (_capturedImage != null && _capturedImage != _originalImage)
                {
                    _capturedImage.Dispose();
                }
                _capturedImage = form.GetAdjustedImage();
                // The original is replaced only when the dialog reports that it changed it;
                // otherwise the same frame is kept for the next adjustment.
                if (form.OriginalImageModified)
                {
                    _originalImage = form.Image;
                }
                _pictureCapture.Image = _capturedImage;
                // Raising the event writes the adjusted image to a temporary file, so the host's
                // stored value follows the adjustment.
                OnImageCaptured();
                _imageAdjustmentData = form.GetAdjustmentData();
            }
        }

        #endregion
    }
}
