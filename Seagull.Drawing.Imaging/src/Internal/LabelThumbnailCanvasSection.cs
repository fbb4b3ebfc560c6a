/*
 * Holds one label thumbnail bitmap with two rectangles: the bounds of the whole image and the
 * bounds of the label inside it. Offset and Scale always change both rectangles in the same way,
 * so they stay aligned with each other, while the bitmap itself is never resized. The orientation
 * is fixed when the section is built.
 */
using System.Drawing;

namespace Seagull.Drawing.Imaging.Internal
{
    internal class LabelThumbnailCanvasSection
    {
        public enum Orientation
        {
            Horizontal,
            Vertical
        }
        private RectangleF _sectionBounds = new RectangleF();
        private RectangleF _labelBounds = new RectangleF();
        private Bitmap _labelThumbnailImage;
        private Orientation _labelOrientation;

        public RectangleF SectionBounds
        {
            get
            {
                return _sectionBounds;
            }
        }

        public RectangleF LabelBounds
        {
            get
            {
                return _labelBounds;
            }
        }

        public Orientation LabelOrientation
        {
            get
            {
                return _labelOrientation;
            }
            private set
            {
                _labelOrientation = value;
            }
        }

        public Bitmap LabelThumbnailImage
        {
            get
            {
                return _labelThumbnailImage;
            }
        }

        public LabelThumbnailCanvasSection(RectangleF sectionBounds, RectangleF labelBounds, Bitmap labelThumbnailImage)
        {
            _sectionBounds = sectionBounds;
            _labelBounds = labelBounds;
            _labelThumbnailImage = labelThumbnailImage;
            // Orientation is set once here from the label bounds as passed in, and Offset and
            // Scale never recompute it. A square label, for example 50 by 50, counts as
            // Horizontal.
            var  size = LabelBounds;
            if (size.Width >= LabelBounds.Height)
            {
                LabelOrientation = Orientation.Horizontal;
            }
            else
            {
                LabelOrientation = Orientation.Vertical;
            }
        }

        public void Offset(PointF offset)
        {
           Offset(offset.X, offset.Y);
        }

        public void Offset(float x, float y)
        {
            _sectionBounds.Offset(x, y);
            _labelBounds.Offset(x, y);
        }

        public void Scale(PointF scale)
        {
            Scale(scale.X, scale.Y);
        }

        public void Scale(SizeF scale)
        {
            Scale(scale.Width, scale.Height);
        }

        public void Scale(float scaleX, float scaleY)
        {
            _sectionBounds = ScaleRect(_sectionBounds, scaleX, scaleY);
            _labelBounds = ScaleRect(_labelBounds, scaleX, scaleY);
        }

        /// <summary>
        /// Scales about the origin rather than the rectangle's own corner, so the location is
        /// multiplied too. For example, a rectangle at (10,20) of size 30x40 scaled by 2 becomes
        /// one at (20,40) of size 60x80.
        /// </summary>
        private RectangleF ScaleRect(RectangleF rect, float scaleX, float scaleY)
        {
            var offset = rect.Location;
            offset.X = offset.X*scaleX;
            offset.Y = offset.Y*scaleY;
            var size = rect.Size;
            size.Width = size.Width*scaleX;
            size.Height = size.Height*scaleY;
            return new RectangleF(offset, size);
        }
    }
}
