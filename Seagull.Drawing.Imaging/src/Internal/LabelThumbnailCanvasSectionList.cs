using System.Collections.Generic;
using System.Drawing;

namespace Seagull.Drawing.Imaging.Internal
{
    /// <summary>
    /// Holds a collection of Canvas Sections.
    /// </summary>
    internal class LabelThumbnailCanvasSectionList : List<LabelThumbnailCanvasSection>
    {
        /// <summary>
        /// Return the zone (X,Y Height Width) that fits all the canvas sections.
        /// </summary>
        public RectangleF UnionBounds()
        {
            var union = RectangleF.Empty;
            if (Count > 0)
            {
                // Starts from the first rectangle, so an empty union with the origin never grows
                // the result.
                union = this[0].SectionBounds;
                foreach (var section in this)
                {
                    union = RectangleF.Union(union, section.SectionBounds);
                }
            }
            return union;
        }

        /// <summary>
        /// Return the zone (X,Y Height Width) that fits all the label bounds of the canvas sections.
        /// </summary>
        public RectangleF UnionLabelBounds()
        {
            var union = RectangleF.Empty;
            if (Count > 0)
            {
                union = this[0].LabelBounds;
                foreach (var section in this)
                {
                    union = RectangleF.Union(union, section.LabelBounds);
                }
            }
            return union;
        }

        /// <summary>
        /// Centers the CanvasSection list on the canvas.
        /// </summary>
        /// <param name="canvasSize">Size of the canvas.</param>
        public void CenterOnCanvas(SizeF canvasSize)
        {
            if (Count > 0)
            {
                var bounds = UnionLabelBounds();
                // The union is moved so that it sits centred on the canvas, even when it does not
                // start at the origin.
                var offset = new PointF((canvasSize.Width - bounds.Width)/2, (canvasSize.Height - bounds.Height)/2);
                //Compensate for the bounds not height/width aligned
                offset.X -= bounds.X;
                offset.Y -= bounds.Y;
                foreach (var section in this)
                {
                    section.Offset(offset);
                }
            }
        }

        /// <summary>
        /// Scales all Section Bounds to fit the canvas.
        /// </summary>
        /// <param name="canvasSize">Size of the canvas.</param>
        /// <param name="uniform">If <c>true</c> perform uniform scaling.</param>
        public void ScaleToCanvas(SizeF canvasSize, bool uniform)
        {
            // Label bounds with zero size divide by zero here and give an infinite scale.
            var bounds = UnionLabelBounds();
            var scale = new SizeF();
            scale.Width = canvasSize.Width/bounds.Width;
            scale.Height = canvasSize.Height/bounds.Height;
            //If this is uniform scaling then divide them both by the same amount
            if (uniform)
            {
                var minScale = System.Math.Min(scale.Width, scale.Height);
                scale.Width = minScale;
                scale.Height = minScale;
            }
            foreach (var section in this)
            {
                section.Scale(scale);
            }
        }
    }
}
