using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Dialog that adjusts brightness, contrast and saturation of a captured image and crops it.
    /// </summary>
    public class AdjustImageForm : Form
    {
        private ImageAdjustmentData _data = new ImageAdjustmentData();
        private readonly NumericUpDown _brightness = NewUpDown(), _contrast = NewUpDown(), _saturation = NewUpDown();

        public AdjustImageForm()
        {
            Text = Properties.Resources.IdsImageCapture;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            panel.Controls.AddRange(new Control[] { _brightness, _contrast, _saturation, ok, cancel });
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static NumericUpDown NewUpDown()
        {
            return new NumericUpDown { Minimum = -100, Maximum = 100 };
        }

        public Image Image { get; set; }

        /// <summary>Set when the dialog changed the original image itself (never: adjustments go to a copy).</summary>
        public bool OriginalImageModified { get; private set; }

        public void SetAdjustmentData(ImageAdjustmentData data)
        {
            _data = data;
            _brightness.Value = data.Brightness;
            _contrast.Value = data.Contrast;
            _saturation.Value = data.Saturation;
        }

        public ImageAdjustmentData GetAdjustmentData()
        {
            _data.Brightness = (int)_brightness.Value;
            _data.Contrast = (int)_contrast.Value;
            _data.Saturation = (int)_saturation.Value;
            return _data;
        }

        /// <summary>A new image: the crop rectangle (when set) of the original, with the colour adjustments applied.</summary>
        public Image GetAdjustedImage()
        {
            ImageAdjustmentData data = GetAdjustmentData();
            Rectangle crop = data.CropRectangle.IsEmpty ? new Rectangle(Point.Empty, Image.Size) : data.CropRectangle;
            float b = data.Brightness / 100f, c = 1 + data.Contrast / 100f, s = 1 + data.Saturation / 100f;
            const float lr = 0.3086f, lg = 0.6094f, lb = 0.0820f;
            var matrix = new ColorMatrix(new[]
            {
                new[] { c * ((1 - s) * lr + s), c * (1 - s) * lr, c * (1 - s) * lr, 0, 0 },
                new[] { c * (1 - s) * lg, c * ((1 - s) * lg + s), c * (1 - s) * lg, 0, 0 },
                new[] { c * (1 - s) * lb, c * (1 - s) * lb, c * ((1 - s) * lb + s), 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { b, b, b, 0, 1 }
            });
            var result = new Bitmap(crop.Width, crop.Height);
            using (var graphics = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(Image, new Rectangle(0, 0, crop.Width, crop.Height), crop.X, crop.Y, crop.Width, crop.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }
    }
}
