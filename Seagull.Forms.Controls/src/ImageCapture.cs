/*
 * A Windows Forms control that gets a picture from a scanning device or a file dialog and converts
 * it to a temporary PNG. It can crop the picture around a detected face, then shows the result in
 * a preview box. The capture button queues CaptureImage, which calls OnNewImage to load the
 * picture and OnImageCaptured to pass a temporary BMP copy to subscribers. The adjust button
 * reopens the original picture in AdjustImageForm and replaces the shown picture when the user
 * confirms. The fields _capturedImage, _originalImage and _originalImageFileName are shared by all
 * of these paths, and _capturedImage may be the very same object as _originalImage, so every
 * disposal checks for that first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Drawing.Scanning;
using Seagull.Framework.Utility;
using Seagull.Librarian;
using Seagull.Librarian.LocationSetup;
using Seagull.Forms.Controls.Properties;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Implements IImageCapture; the adjust button and its separator stay hidden until a picture
    /// has been loaded.
    /// </summary>
    public class ImageCapture : UserControl, IImageCapture
    {
        #region Member Variables

        const string RegistryPath = @"Software\Seagull Scientific\BarTender";
        const string BtSettingsPath = RegistryPath + @"\Settings";

        /// <summary>
        /// Chooses device or file capture and holds the device id, the initial folder, face
        /// detection options and the preview colour; replacing it through the property also
        /// refreshes the preview and the button text.
        /// </summary>
        ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();
        /// <summary>
        /// Reset for each new picture from the face detection options; OnNewImage stores the face
        /// crop rectangle here, and the adjust form works on a clone that is copied back only when
        /// the user clicks OK.
        /// </summary>
        ImageAdjustmentData _imageAdjustmentData = new ImageAdjustmentData();

        /// <summary>
        /// Image after automatic adjustments and face detection crop.
        /// This is the one that is returned by the Image property.
        /// </summary>
        Image _capturedImage;

        /// <summary>
        /// Original image. If this image was modified using the adjust image form, then
        /// the original image will be the modified image.
        /// </summary>
        Image _originalImage;

        /// <summary>
        /// Keeps track of the filename of the original imgage, after it has been converted
        /// to a .png file for internal use. This internal file is separate from the
        /// _originalImage, as that image may be updated using the image adjustment form.
        /// </summary>
        string _originalImageFileName;

        /// <summary>
        /// Set by Error and cleared whenever new settings are assigned; nothing else resets it.
        /// </summary>
        Exception _lastException;

        #endregion

        public ImageCapture()
        {
            InitializeComponent();
            this.captureToolStripButton.Dock = DockStyle.Fill;
            this.adjustToolStripSeparator.Available = false;
            this.adjustToolStripButton.Available = false;

            SetCaptureText();
        }

        #region Events
        [Description("Event raised when a picture image has been captured.")]
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;
        #endregion

        #region Properties

        [Browsable(false)]
        public bool DesignView
        {
            // Always reports false, and assigned values are ignored.
            get { return false; }
            set { }
        }

        [Browsable(false)]
        public System.Drawing.Image Image
        {
            // Reads and writes the preview box directly, so assigning here neither disposes nor
            // tracks _capturedImage or _originalImage.
            get { return this.pictureBoxPreview.Image; }
            set
            {
                this.pictureBoxPreview.Image = value;
            }
        }

        [Browsable(false)]
        public ImageCaptureSettings ImageCaptureSettings
        {
            get { return _imageCaptureSettings; }
            set
            {
                _lastException = null;
                _imageCaptureSettings = value;

                this.pictureBoxPreview.BackColor = _imageCaptureSettings.PreviewBackColor;
                // The border is always set to None here, whatever PreviewBorderStyle the new
                // settings carry.
                this.pictureBoxPreview.BorderStyle = BorderStyle.None;

                SetCaptureText();
            }
        }

        [Browsable(false)]
        public string DefaultFilePath
        {
            get; set;
        }

        [Browsable(false)]
        public bool IsInErrorState
        {
            // Always false, even when LastException holds an error.
            get { return false; }
        }

        [Browsable(false)]
        public Exception LastException
        {
            get { return _lastException; }
        }

        /// <summary>
        /// The path of the most recently selected file
        /// </summary>
        [Browsable(false)]
        string CurrentFilePath
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the border style of the preview area.
        /// </summary>
        [Category("Appearance"),
        DefaultValue(BorderStyle.Fixed3D),
        Description("The border style of the preview area.")]
        public BorderStyle PreviewBorderStyle
        {
            get { return pictureBoxPreview.BorderStyle; }
            set 
            {
                // Stored in the settings as well as applied, so the value is kept with the
                // settings object.
                _imageCaptureSettings.PreviewBorderStyle = value;
                pictureBoxPreview.BorderStyle = value;
            }
        }

        #endregion

        #region Methods

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases both pictures and deletes the temporary PNG before the designer
                // components are disposed.
                DisposeImages();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows one generic message box for every failure; the exception itself goes only to
        /// LastException and the trace output.
        /// </summary>
        void Error(string prefix, Exception ex)
        {
            _lastException = ex;
            MessageBox.Show(Resources.IdsImageCaptureFailed, Resources.IdsImageCapture,
           MessageBoxButtons.OK, MessageBoxIcon.Error);
            Trace.WriteLine(ex.Message);
        }

        /// <summary>
        /// Writes a clone of the current picture to a temporary BMP, raises ImageCaptured with that
        /// path and deletes the file in the finally block. Handlers must therefore read or copy the
        /// file before they return. With no picture, the event is raised with a null path, and an
        /// exception thrown by a handler is reported through Error.
        /// </summary>
        void OnImageCaptured()
        {
            if (ImageCaptured != null)
            {
                string path = null;

                try
                {
                    if (_capturedImage != null)
                    {
                        using (Image image = (Image)_capturedImage.Clone())
                        {
                            // GetRandomFileName gives a name such as "abcd1234.xyz"; its extension
                            // is dropped and ".bmp" is added, giving "abcd1234.bmp" in the temp
                            // folder.
                            string fileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".bmp";
                            path = Path.Combine(Path.GetTempPath(), fileName);
                            image.Save(path, ImageFormat.Bmp);

                            ImageCaptured(this, new ImageCapturedEventArgs(path));
                        }
                    }
                    else
                    {
                        ImageCaptured(this, new ImageCapturedEventArgs(null));
                    }
                }
                catch (Exception ex)
                {
                    Error("OnImageCaptured: ", ex);
                }
                finally
                {
                    // A failed delete is ignored, so the temporary BMP may be left behind.
                    try
                    {
                        if (path != null)
                        {
                            File.Delete(path);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected virtual void OnImageCaptured(ImageCapturedEventArgs e)
        {
            if (ImageCaptured != null)
            {
                ImageCaptured(this, e);
            }
        }

        public void ClearCapturedImage()
        {
            // The images are disposed before the preview is cleared, and the adjust button is
            // hidden because there is no picture left to adjust.
            DisposeImages();
            this.Image = null;

            this.adjustToolStripSeparator.Available = false;
            this.adjustToolStripButton.Available = false;
        }

       /// <summary>
       /// Without face detection, _capturedImage and _originalImage are the same object; the
       /// identity check nulls _originalImage so that it is not disposed a second time below.
       /// </summary>
       void DisposeImages()
        {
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

            // The images are disposed before the PNG is deleted, because a Bitmap created from a
            // file keeps that file locked until it is disposed.
            if (_originalImageFileName != null)
            {
                try
                {
                    File.Delete(_originalImageFileName);
                }
                catch
                {
                }

                // Cleared even if the delete failed, so a later call does not retry it.
                _originalImageFileName = null;
            }
        }

        /// <summary>
        /// Frees the previous picture and its PNG, then converts the chosen file to a new temporary
        /// PNG and loads it. Either the face crop or the full picture becomes the captured image,
        /// and the preview is updated. If conversion returns false or throws, _capturedImage stays
        /// null and the preview is cleared.
        /// </summary>
        void OnNewImage(string fileName)
        {
            DisposeImages();
            _imageAdjustmentData.Reset(_imageCaptureSettings.FaceDetectionOptions);

            try
            {
                // A GUID name gives each loaded picture its own file, so it cannot clash with a
                // PNG still held by an earlier image.
                string pngFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                using (var repositoryClientSupport = new RepositoryClientSupport())
                {
                    // The chosen name may be a repository location; this resolves it to a path on
                    // the file system before conversion.
                    var inputFile = repositoryClientSupport.GetFileSystemPath(fileName);
                    if (ImageUtility.ConvertImageFileToPNG(inputFile, pngFile, 0, 0) == true)
                    {
                        Bitmap workingImage = new Bitmap(pngFile);
                        _originalImage = workingImage;
                        _originalImageFileName = pngFile;

                        if (ImageCaptureSettings.EnableFaceDetection)
                        {
                            // if face detection is enabled, detect the face. If a face is
                            // detected, crop image to the face and make it the current working image.
                            Rectangle rect;
                            // Both the crop rectangle and the cropped image come back through out
                            // parameters; the cropped image is separate from workingImage, which
                            // stays as the original.
                            ControlUtility.DetectFace(workingImage, _imageAdjustmentData.FaceDetectionLeftMargin,
                                _imageAdjustmentData.FaceDetectionRightMargin,
                                _imageAdjustmentData.FaceDetectionTopMargin,
                                _imageAdjustmentData.FaceDetectionBottomMargin,
                                out rect, out _capturedImage);

                            _imageAdjustmentData.CropRectangle = rect;
                        }
                        else
                        {
                            _capturedImage = _originalImage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error("OnNewImage: ", ex);
            }

            // Runs after a failure as well, so the preview always matches _capturedImage, even
            // when that is null.
            this.pictureBoxPreview.Image = _capturedImage;
        }

        void SetCaptureText()
        {
            // File browser mode labels the button as a selection; every other mode labels it as a
            // capture.
            if (_imageCaptureSettings.ImageCaptureType == ImageCaptureType.FileBrowser)
            {
                captureToolStripButton.Text = Resources.IdsSelect_;
                captureToolStripButton.ToolTipText = Resources.IdsSelect_;
            }
            else
            {
                captureToolStripButton.Text = Resources.IdsCapture_;
                captureToolStripButton.ToolTipText = Resources.IdsCapture_;
            }
        }

        private void captureToolStripButton_Click(object sender, EventArgs e)
        {
            // BeginInvoke queues CaptureImage on the UI thread's message loop, so it runs after
            // this click handler has returned.
            BeginInvoke(new InvokeDelegate(CaptureImage));
        }

        delegate void InvokeDelegate();

        void CaptureImage()
        {
            if (this.ImageCaptureSettings.ImageCaptureType == ImageCaptureType.Device)
            {
                // With no device chosen, the saved default is loaded once; if there is still no
                // id, the user is told and nothing is captured.
                if (string.IsNullOrEmpty(this.ImageCaptureSettings.DeviceUniqueId))
                {
                    this.ImageCaptureSettings.LoadDefault();

                    if (string.IsNullOrEmpty(this.ImageCaptureSettings.DeviceUniqueId))
                    {
                        MessageBox.Show(Resources.IdsImageCaptureDeviceNotSelected, Resources.IdsImageCapture,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                var scanResult = ScanningSession.Acquire(this, this.ImageCaptureSettings.DeviceUniqueId);

                if (scanResult.DialogResult == DialogResult.OK)
                {
                    // Only the first scanned file is used, even if the scan produced several.
                    if (scanResult.Files.Count >= 1)
                    {
                        string fileName = scanResult.Files[0];

                        OnNewImage(fileName);
                        OnImageCaptured();
                    }

                    // The picture has already been copied into its own PNG, so the scanner's files
                    // are deleted whether or not any were returned.
                    scanResult.DeleteFiles();
                }
                else
                {
                    // A cancelled scan, or any failure other than an invalid device, ends without
                    // a message.
                    if (scanResult.Exception is Drawing.Scanning.InvalidDeviceException)
                    {
                        MessageBox.Show(Resources.IdsInvalidImageCaptureDevice, Resources.IdsImageCapture,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                Seagull.Librarian.FileDialog fileDialog = new Seagull.Librarian.FileDialog();

                fileDialog.DefaultExt = "jpg";
                fileDialog.ShowVault = true;
                fileDialog.FileName = string.Empty;          
                fileDialog.CheckFileExists = true;
                fileDialog.UseOpenImageFilter();
                fileDialog.AddPicturesShortcut();

                // The initial folder is chosen in this order: the folder of the last file picked
                // in this control, then the FilePath from the settings resolved to a full path,
                // then DefaultFilePath.
                if (!string.IsNullOrEmpty(CurrentFilePath))
                {
                    fileDialog.InitialDirectory = CurrentFilePath;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.ImageCaptureSettings.FilePath))
                    {
                        fileDialog.InitialDirectory = DefaultFilePath;
                    }
                    else
                    {
                        var fullPath = new Seagull.Librarian.LocationSetup.LocationResolution().GetFullPath(this.ImageCaptureSettings.FilePath);
                        fileDialog.InitialDirectory = fullPath;
                    }
                }

                if (fileDialog.Open() == DialogResult.OK)
                {
                    // Any exception here is swallowed, and CurrentFilePath then keeps its previous
                    // folder.
                    try
                    {
                        OnNewImage(fileDialog.FileName);
                        OnImageCaptured();

                        CurrentFilePath = RepositoryClientSupport.GetDirectoryName(fileDialog.FileName);
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            // after an image has been selected or captured, enable clip and adjust buttons
            if (_capturedImage != null)
            {
                this.adjustToolStripSeparator.Available = true;
                this.adjustToolStripButton.Available = true;
            }
            else
            {
                this.adjustToolStripSeparator.Available = false;
                this.adjustToolStripButton.Available = false;
            }
        }

        /// <summary>
        /// The form gets the original picture rather than the cropped one, so every adjustment
        /// starts again from the full picture. It also gets a clone of the adjustment data, so
        /// cancelling leaves the current data untouched.
        /// </summary>
        private void adjustToolStripButton_Click(object sender, EventArgs e)
        {
            AdjustImageForm adjustImageForm = new AdjustImageForm();
            adjustImageForm.Image = _originalImage;
            adjustImageForm.SetAdjustmentData((ImageAdjustmentData)_imageAdjustmentData.Clone());

            if (adjustImageForm.ShowDialog(this) == DialogResult.OK)
            {
                // dispose image shown
                if (_capturedImage != null && _capturedImage != _originalImage)
                {
                    _capturedImage.Dispose();
                }

                _capturedImage = adjustImageForm.GetAdjustedImage();

                // if the original image was modified on the adjust image form
                // we need to set the orginal image to the modified image returned by the form.
                if (adjustImageForm.OriginalImageModified)
                {
                    _originalImage = adjustImageForm.Image;
                }

                this.pictureBoxPreview.Image = _capturedImage;
                this.OnImageCaptured();

                // The form's adjustment data is adopted only after a confirmed edit, so the next
                // adjustment reopens with these settings.
                this._imageAdjustmentData = adjustImageForm.GetAdjustmentData();
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageCapture));
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.captureToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.adjustToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.adjustToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.tableLayoutPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(this.tableLayoutPanelMain, "tableLayoutPanelMain");
            this.tableLayoutPanelMain.Controls.Add(this.pictureBoxPreview, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.toolStrip, 0, 1);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // pictureBoxPreview
            // 
            this.pictureBoxPreview.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pictureBoxPreview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.pictureBoxPreview, "pictureBoxPreview");
            this.pictureBoxPreview.Name = "pictureBoxPreview";
            this.pictureBoxPreview.TabStop = false;
            // 
            // toolStrip
            // 
            this.toolStrip.CanOverflow = false;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.captureToolStripButton,
            this.adjustToolStripSeparator,
            this.adjustToolStripButton});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            // 
            // captureToolStripButton
            // 
            this.captureToolStripButton.Image = global::Seagull.Forms.Controls.Properties.Resources.CaptureImage;
            resources.ApplyResources(this.captureToolStripButton, "captureToolStripButton");
            this.captureToolStripButton.Name = "captureToolStripButton";
            this.captureToolStripButton.Padding = new System.Windows.Forms.Padding(2, 2, 2, 3);
            this.captureToolStripButton.Click += new System.EventHandler(this.captureToolStripButton_Click);
            // 
            // adjustToolStripSeparator
            // 
            this.adjustToolStripSeparator.Name = "adjustToolStripSeparator";
            resources.ApplyResources(this.adjustToolStripSeparator, "adjustToolStripSeparator");
            // 
            // adjustToolStripButton
            // 
            this.adjustToolStripButton.Image = global::Seagull.Forms.Controls.Properties.Resources.AdjustImage;
            resources.ApplyResources(this.adjustToolStripButton, "adjustToolStripButton");
            this.adjustToolStripButton.Name = "adjustToolStripButton";
            this.adjustToolStripButton.Padding = new System.Windows.Forms.Padding(2, 2, 2, 3);
            this.adjustToolStripButton.Click += new System.EventHandler(this.adjustToolStripButton_Click);
            // 
            // ImageCapture
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "ImageCapture";
            resources.ApplyResources(this, "$this");
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.PictureBox pictureBoxPreview;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton captureToolStripButton;
        private System.Windows.Forms.ToolStripSeparator adjustToolStripSeparator;
        private System.Windows.Forms.ToolStripButton adjustToolStripButton;
        #endregion
    }
}
