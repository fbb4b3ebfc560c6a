/*
 * Holds the edit state for one captured image: tone values, crop, zoom and face-detection margins.
 * The capture control keeps one instance and passes a copy to the adjust dialog. Reset sets the
 * state back to neutral and reloads the margins from face-detection options. Clone gives an
 * independent copy, so the dialog can edit it without touching the caller's instance.
 */
using System;
using System.Drawing;
using Seagull.Drawing.Scanning;
using Seagull.Forms.Controls.Properties;

namespace Seagull.Forms.Controls
{
    public class ImageAdjustmentData: ICloneable
    {
        #region Properties

        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int Saturation { get; set; }
        public Rectangle CropRectangle { get; set; }
        public decimal ZoomFactor { get; set; }
        public bool FitToWindow { get; set; }
        public int FaceDetectionLeftMargin { get; set; }
        public int FaceDetectionRightMargin { get; set; }
        public int FaceDetectionTopMargin { get; set; }
        public int FaceDetectionBottomMargin { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Neutral values are zero for brightness, contrast and saturation, an empty crop, and zoom
        /// 1.0 with fit-to-window on.
        /// </summary>
        public void Reset(FaceDetectionOptions faceDetectionOptions)
        {
            this.Brightness = 0;
            this.Contrast = 0;
            this.Saturation = 0;
            this.CropRectangle = new Rectangle();
            this.ZoomFactor = 1.0M;
            this.FitToWindow = true;
            // The margins come from the options and not from the previous image, so face detection
            // right after a reset uses the configured values.
            this.FaceDetectionLeftMargin = faceDetectionOptions.LeftMargin;
            this.FaceDetectionRightMargin = faceDetectionOptions.RightMargin;
            this.FaceDetectionTopMargin = faceDetectionOptions.TopMargin;
            this.FaceDetectionBottomMargin = faceDetectionOptions.BottomMargin;
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            ImageAdjustmentData imageAdjustmentData = new ImageAdjustmentData();
            imageAdjustmentData.Brightness = this.Brightness;
            imageAdjustmentData.Contrast = this.Contrast;
            imageAdjustmentData.Saturation = this.Saturation;
            // Rectangle is a value type, so the clone gets its own copy of the crop area.
            imageAdjustmentData.CropRectangle = this.CropRectangle;
            imageAdjustmentData.ZoomFactor = this.ZoomFactor;
            imageAdjustmentData.FitToWindow = this.FitToWindow;
            imageAdjustmentData.FaceDetectionLeftMargin = this.FaceDetectionLeftMargin;
            imageAdjustmentData.FaceDetectionRightMargin = this.FaceDetectionRightMargin;
            imageAdjustmentData.FaceDetectionTopMargin = this.FaceDetectionTopMargin;
            imageAdjustmentData.FaceDetectionBottomMargin = this.FaceDetectionBottomMargin;
            return imageAdjustmentData;
        }

        #endregion
    }
}
