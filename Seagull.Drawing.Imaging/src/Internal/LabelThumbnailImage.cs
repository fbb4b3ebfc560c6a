using System;
using System.Drawing;
using System.IO;

namespace Seagull.Drawing.Imaging.Internal
{
    /// <summary>
    /// Label Thumbnail wrapper for an image
    /// </summary>
    internal class LabelThumbnailImage : IDisposable
    {
        /// <summary>
        /// Guards Dispose so the bitmap is released once even when Dispose is called more than
        /// once.
        /// </summary>
        private bool _disposed;
        private RectangleF _bounds = RectangleF.Empty;
        private RectangleF _labelBounds = RectangleF.Empty;
        private Bitmap _thumbnailImage;
        private int _width;
        private int _height;
        private PointF _labelOffset = PointF.Empty;

        public Bitmap ThumbnailImage
        {
            get
            {
                return _thumbnailImage;
            }
            private set
            {
                _thumbnailImage = value;
            }
        }

        public RectangleF Bounds
        {
            get
            {
                return _bounds;
            }
            private set
            {
                _bounds = value;
            }
        }

        public RectangleF LabelBounds
        {
            get
            {
                return _labelBounds;
            }
            private set
            {
                _labelBounds = value;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            private set
            {
                _width = value;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            private set
            {
                _height = value;
            }
        }

        /// <summary>
        /// Gets the label offset to the center.
        /// </summary>
        /// <value>The label offset to the center.</value>
        public PointF LabelOffset
        {
            get
            {
                return _labelOffset;
            }
            private set
            {
                _labelOffset = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelThumbnailImage"/> class.
        /// </summary>
        /// <param name="labelFilename">The label filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="size">The size.</param>
        /// <param name="generator">The generator.</param>
        public LabelThumbnailImage(string labelFilename, Color backgroundColor, SizeF size, IThumbnailGenerator generator)
        {
            // Bounds are always measured here, so the label offset is centred on the detected
            // label rather than on the whole image.
            Initialize(labelFilename, backgroundColor, size, true, generator);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelThumbnailImage"/> class.
        /// </summary>
        /// <param name="labelFilename">The label filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="size">The size.</param>
        /// <param name="calculateLabelBounds">if set to <c>true</c> [calculate label bounds].</param>
        /// <param name="generator">The generator.</param>
        public LabelThumbnailImage(string labelFilename, Color backgroundColor, SizeF size, bool calculateLabelBounds, IThumbnailGenerator generator)
        {
            Initialize(labelFilename, backgroundColor, size, calculateLabelBounds, generator);
        }

        /// <summary>
        /// Makes a bitmap transparent.
        /// </summary>
        public void MakeTransparent(Color transparentColor)
        {
            if (ThumbnailImage != null)
            {
                ThumbnailImage.MakeTransparent(transparentColor);
            }
        }

        /// <summary>
        /// Initializes the specified label filename.
        /// </summary>
        /// <param name="labelFilename">The label filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="size">The size.</param>
        /// <param name="calculateLabelBounds">if set to <c>true</c> [calculate label bounds].</param>
        /// <param name="generator">The generator.</param>
        private void Initialize(string labelFilename, Color backgroundColor, SizeF size, bool calculateLabelBounds, IThumbnailGenerator generator)
        {
            // All geometry is reset first, so a label that yields no image leaves zero size, empty
            // bounds and a null ThumbnailImage rather than throwing.
            Bounds = RectangleF.Empty;
            LabelBounds = RectangleF.Empty;
            Width = 0;
            Height = 0;
            LabelOffset = PointF.Empty;
            //We can only create a thumbnail from on disk labels
            if (File.Exists(labelFilename))
            {
                // A file on disk always goes to the print SDK and the generator is ignored; a
                // missing file falls back to the generator when one is supplied.
                ThumbnailImage = Create(labelFilename, backgroundColor, size);
            }
            //We can create a thumbnail image from an in memory label
            else
            {
                if (generator != null)
                {
                    ThumbnailImage = generator.GetThumbnailImage(labelFilename, backgroundColor, size);
                }
            }

            if (ThumbnailImage != null)
            {
                if (calculateLabelBounds)
                {
                    // Without label bounds the LabelBounds stay empty, so LabelOffset below
                    // becomes half the image size.
                    LabelBounds = GetLabelBounds(ThumbnailImage, backgroundColor);
                }
                Width = ThumbnailImage.Width;
                Height = ThumbnailImage.Height;
                Bounds = new RectangleF(0, 0, Width, Height);
                // Offset of the detected label from a centred position; e.g. a 200x100 image with
                // a 160x80 label gives (20, 10).
                LabelOffset = new PointF((Width - LabelBounds.Width)/2, (Height - LabelBounds.Height)/2);
            }
        }

        /// <summary>
        /// Creates the specified label filename.
        /// </summary>
        /// <param name="labelFilename">The label filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="size">The size.</param>
        private Bitmap Create(string labelFilename, Color backgroundColor, SizeF size)
        {
            Bitmap bitmapImage = null;
            try
            {
                // The SDK image is copied into a new Bitmap and then disposed, so the returned
                // bitmap does not depend on the SDK's image.
                using (Image thumbnailImage = BarTender.Print.LabelFormatThumbnail.Create(labelFilename, backgroundColor, (int) size.Width, (int) size.Height))
                {
                    bitmapImage = new Bitmap(thumbnailImage);
                }
            }
            catch (FileNotFoundException)
            {
                bitmapImage = null;
            }
            catch (PathTooLongException)
            {
                bitmapImage = null;
            }
            catch (EndOfStreamException)
            {
                bitmapImage = null;
            }
            return bitmapImage;

        }

        /// <summary>
        /// Gets the label bounds.
        /// </summary>
        /// <param name="thumbnailImage">The label bitmap.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        private RectangleF GetLabelBounds(Bitmap thumbnailImage, Color backgroundColor)
        {
            var yCenter = thumbnailImage.Height/2;
            var xCenter = thumbnailImage.Width/2;
            var labelBackgroundColor = backgroundColor.ToArgb();
            int xx = 0;
            for (xx = 0; xx < thumbnailImage.Width; xx++)
            {
                var pixelColor = thumbnailImage.GetPixel(xx, yCenter);
                if (pixelColor.ToArgb() != labelBackgroundColor)
                {
                    // Steps back one pixel so the bound starts on the last background pixel; a hit
                    // at x = 0 gives -1.
                    xx--;
                    break;
                }
            }
            int yy = 0;
            for (yy = 0; yy < thumbnailImage.Height; yy++)
            {
                var pixelColor = thumbnailImage.GetPixel(xCenter, yy);
                if (pixelColor.ToArgb() != labelBackgroundColor)
                {
                    yy--;
                    break;
                }
            }

            // Width and height mirror the left and top margins; e.g. a 200-wide image whose first
            // label pixel is at x = 21 gives x = 20 and width 160. A row with no label pixel
            // leaves xx equal to the width, which makes the width negative.
            return new RectangleF(xx, yy, thumbnailImage.Width - xx*2, thumbnailImage.Height - yy*2);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (ThumbnailImage != null)
                    {
                        ThumbnailImage.Dispose();
                        ThumbnailImage = null;
                    }
                }
                // Note disposing has been done.
                _disposed = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
