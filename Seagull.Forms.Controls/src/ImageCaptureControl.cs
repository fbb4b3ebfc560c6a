/*
 * Hosts one inner capture control that fills its area: a video control for web-camera capture, or
 * an image control otherwise. It forwards settings and design-view mode to that control. It turns
 * each captured image file into a Base64 string, which serves as the bound value, and raises
 * BoundValueChanged. The inner control is built on load and rebuilt when the settings or capture
 * type require a different kind. It is disposed when the window is destroyed or the control is
 * disposed. The control also paints its own border and emulates a transparent background.
 */
using System;
using System.Windows.Forms;
using Seagull.Drawing.Scanning;
using System.Drawing;
using System.IO;

namespace Seagull.Forms.Controls
{
    public partial class ImageCaptureControl : UserControl, IDataEntrySingleBinding, IDataEntryIOControl, IAutoSizableDataEntryControl
    {
        #region Constructors

        public ImageCaptureControl()
        {
            this.InitializeComponent();
            // Starts as a file browser, so the first CreateCaptureControl picks the image control
            // unless other settings are assigned before loading.
            _imageCaptureSettings.ImageCaptureType = ImageCaptureType.FileBrowser;
        }

        #endregion

        #region Instance Variables

        protected override void WndProc(ref Message m)
        {
            //If the capture control is disposed from a worker thread, the UI may hang, so it is disposed on WM_DESTROY.
            const int WM_DESTROY = 0x0002;
            if (m.Msg == WM_DESTROY)
            {
                DisposeCurrentControl();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The handler is detached before disposal, so the old control can no longer call back into
        /// this one. Setting the field to null makes a second call, such as WM_DESTROY followed by
        /// Dispose, do nothing.
        /// </summary>
        private void DisposeCurrentControl()
        {
            if (_iImageCapture != null)
            {
                _iImageCapture.ImageCaptured -= _iImageCapture_ImageCaptured;
                // The field only ever holds a control created in CreateCaptureControl, all of
                // which are UserControls, so the cast holds.
                this.Controls.Remove((UserControl)_iImageCapture);
                ((UserControl)_iImageCapture).Dispose();
                _iImageCapture = null;
            }
        }
        
        /// <summary>
        /// Chooses VideoCapture only for a non-file-browser capture type on a web camera, and
        /// ImageCapture otherwise. A new control is created only when the required type differs
        /// from the current one, which keeps repeated calls cheap.
        /// </summary>
        private void CreateCaptureControl()
        {
            UserControl captureControl = null;
            if (_imageCaptureSettings.ImageCaptureType != ImageCaptureType.FileBrowser && _imageCaptureSettings.DeviceInterface == ScannerInfo.ScannerInterface.WebCamera)
            {                
                if (!(_iImageCapture is VideoCapture))
                {
                    captureControl = new VideoCapture();
                }
            }
            else
            {
                if (!(_iImageCapture is ImageCapture))
                {
                    captureControl = new ImageCapture();
                }
            }

            if (captureControl != null)
            {
                this.SuspendLayout();
                // The old control is removed before the new one is added, so only one docked child
                // fills the area.
                DisposeCurrentControl();
                captureControl.Dock = DockStyle.Fill;
                captureControl.TabIndex = 0;
                captureControl.Name = "captureControl";
                this.Controls.Add(captureControl);

                _iImageCapture = (IImageCapture)captureControl;
                // The new control gets the current design mode and settings, so it behaves like
                // the one it replaces.
                _iImageCapture.DesignView = _designView;
                _iImageCapture.ImageCaptureSettings = _imageCaptureSettings;
                _iImageCapture.ImageCaptured += new EventHandler<ImageCapturedEventArgs>(_iImageCapture_ImageCaptured);

                this.ResumeLayout();
            }
        }

        private string _imageBase64;

        private IImageCapture _iImageCapture;

        private ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();

        private bool _designView = true;

        #endregion

        #region Functions

        public void ClearCapturedImage()
        {
            this._iImageCapture.ClearCapturedImage();
        }

        public void SetImageCaptureType(ImageCaptureType imageCaptureType, string deviceName, string deviceUniqueId)
        {
            // These values are copied before the assignments below, so the check compares against
            // the state the call started with.
            ScannerInfo.ScannerInterface initialScannerInterface = _imageCaptureSettings.DeviceInterface;
            ImageCaptureType initialCaptureType = _imageCaptureSettings.ImageCaptureType;
            _imageCaptureSettings.DeviceName = deviceName;
            _imageCaptureSettings.DeviceUniqueId = deviceUniqueId;
            _imageCaptureSettings.ImageCaptureType = imageCaptureType;
           // The inner control is rebuilt only when the device switches into or out of web camera
           // mode or the capture type changes. Other changes keep the existing control.
           if(  (_imageCaptureSettings.DeviceInterface == ScannerInfo.ScannerInterface.WebCamera) != (initialScannerInterface== ScannerInfo.ScannerInterface.WebCamera)
               || _imageCaptureSettings.ImageCaptureType != initialCaptureType)
           {
               CreateCaptureControl();    
           }
        }

        #endregion

        #region New Properties

        public BorderStyle BorderStyle
        {
            get
            {
                return _imageCaptureSettings.PreviewBorderStyle;
            }
            set
            {
                _imageCaptureSettings.PreviewBorderStyle = value;
                // The padding leaves room for the border drawn in OnPaintBackground, so the docked
                // inner control does not paint over it.
                this.Padding = this.BorderPadding;
              
            }
        }
        public Padding BorderPadding
        {
            get
            {
                // The padding matches the drawn border width: 1 pixel for a single line, 2 for the
                // sunken 3D border, and 0 for no border.
                switch (this.BorderStyle)
                {
                    case BorderStyle.FixedSingle:
                        return new Padding(1);

                    case BorderStyle.Fixed3D:
                        return new Padding(2);

                    default:
                        return new Padding(0);
                }
            }
        }
        #endregion

        #region New Properties

        public bool DesignView
        {
            get
            {
                return _designView;
            }

            set
            {
                _designView = value;
                // An inner control must already exist, which happens in OnLoad or in the
                // ImageCaptureSettings setter.
                _iImageCapture.DesignView = value;
            }
        }

        public ImageCaptureSettings ImageCaptureSettings
        {
            get
            {
                return _imageCaptureSettings;
            }

            set
            {
                _imageCaptureSettings = value;
                // CreateCaptureControl passes settings only to a newly created control, so the
                // settings are assigned again here for the case where the existing control is
                // kept.
                CreateCaptureControl();
                _iImageCapture.ImageCaptureSettings = value;
                // The inner control's default path is taken from the settings each time new
                // settings arrive.
                _iImageCapture.DefaultFilePath = this._imageCaptureSettings.FilePath;
                this.Padding = this.BorderPadding;
            }
        }

        public string ImageBase64
        {
            get
            {
                return _imageBase64;
            }
        }

        public bool IsInErrorState
        {
            get
            {
                // Without an inner control nothing has failed, so the state is reported as not in
                // error.
                if (_iImageCapture == null)
                {
                    return false;
                }
                else
                {
                    return _iImageCapture.IsInErrorState;
                }
            }
        }

        #endregion

        #region New Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The inner control is first built here, from whatever settings were assigned before
            // loading.
            CreateCaptureControl();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Transparency is emulated by painting the form's background and the overlapping
            // sibling controls into this control's background.
            if (this.BackColor == Color.Transparent)
            {
                DataEntryControlUtility.PaintFormBackground(this, e);
                DataEntryControlUtility.DrawSiblingsOnBackground(this, e.Graphics);
            }
            else
            {
                base.OnPaintBackground(e);
            }
            // The border is drawn on the edge of the client rectangle, inside the space reserved
            // by BorderPadding.
            if (this.BorderStyle == BorderStyle.FixedSingle)
            {
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
            }
            else if (this.BorderStyle == BorderStyle.Fixed3D)
            {
                ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.Sunken);
            }
        }
        #endregion

        #region IDataEntrySingleBinding Members

        public event EventHandler BoundValueChanged;

        string IDataEntrySingleBinding.BoundValue
        {
            get
            {
                return this.ImageBase64;
            }

            // The assigned value is ignored, and any assignment clears the current image. With the
            // video control, a shown image is discarded, ImageCaptured arrives with a null path,
            // and the Base64 string becomes null.
            set
            {
                this.ClearCapturedImage();
            }
        }

        #endregion

        #region IDataEntryIOControl Members

        void IDataEntryIOControl.Connect()
        {
            try
            {
                // Leaving design view switches the inner control to live operation. Any exception
                // from this is ignored, so Connect itself does not throw.
                this.DesignView = false;
            }
            catch (Exception)
            {
            }
        }

        void IDataEntryIOControl.Disconnect()
        {
            this.DesignView = true;
        }

        #endregion

        #region IAutoSizableDataEntryControl Members

        public void UpdateSize()
        {
            // The minimum size is one inch by half an inch at the current display DPI; at 96 DPI
            // that is 96 by 48 pixels. This method only enlarges the control and never shrinks it.
            int screenDPI = DataEntryControlUtility.GetDisplayDPI();
            int width = screenDPI;
            int height = screenDPI / 2;
            if (this.Width < width)
                this.Width = width;
            if (this.Height < height)
                this.Height = height;
        }

        #endregion

        #region Event Handlers

        private void _iImageCapture_ImageCaptured(object sender, ImageCapturedEventArgs e)
        {
            // A null path means the inner control cleared its image, so the Base64 value is
            // cleared too.
            if (e.ImagePath != null)
            {
                // The whole file is read while this handler runs, because the video control
                // deletes its temporary file as soon as the handlers return.
                using (FileStream fileStream = new FileStream(e.ImagePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, (int)fileStream.Length);
                    _imageBase64 = Convert.ToBase64String(data);
                }
            }
            else
            {
                _imageBase64 = null;
            }
            // Subscribers get the inner control's sender and event arguments, not this control.
            if (this.BoundValueChanged != null)
                this.BoundValueChanged(sender, e);
        }

        #endregion
    }
}
