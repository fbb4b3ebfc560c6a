using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintStation.Library.Graphics {

    /// <summary>
    /// Adorner for our treeview item arrow
    /// 
    /// </summary>
    public class TreeViewItemArrowAdorner : Adorner {

        /// <summary>
        /// The treeview object to check size and margin against, this
        /// can be seen as an invariant parent
        /// </summary>
        private TreeView _treeView;

        /// <summary>
        /// Holds whether the arrow should be shown on draw
        /// </summary>
        private bool _showArrow;

        /// <summary>
        /// Holds a value indicating the height of the horizontal
        /// scroll bar for the treeview.
        /// </summary>
        public double HorizontalSrollBarHeight {
            // Set by the caller; zero means the bottom cut-off is measured against the full tree
            // view height.
            get;
            set;
        }
        
        /// <summary>
        /// Create a new tree view item arrow, with the target border adorned
        /// </summary>
        /// <param name="border">The border to adorn</param>
        /// <param name="treeView">The reference to the treeview, we need
        /// this to get the coordinates and sizes of the item, relative
        /// to the treeview</param>
        /// <param name="showArrow">Set this to true, in order to make the adorner
        /// show the extended arrow</param>
        public TreeViewItemArrowAdorner(Border border, TreeView treeView, bool showArrow) : base(border) { 
            this._showArrow = showArrow;
            this._treeView = treeView;
        }

        /// <summary>
        /// Draws the extended TreeViewItem arrow design
        /// </summary>
        /// <param name="drawingContext">Drawing context, onto which to draw the items</param>
        protected override void OnRender(DrawingContext drawingContext) {

            // Cast adorned element to a border, because i designed this adorner strictly for a
            // treeviewitem with a hierarchy of
            // treeviewitem > border (selection border) > control template presenter > everything else
            var item = this.AdornedElement as Border;
            if (this._treeView == null || item == null || item.Background == null) {
                return;
            }

            // Get the bounds of the adorned element
            Rect rect = new Rect(0, 0, item.ActualWidth, item.ActualHeight);
            // Position of the item's top-left in tree view coordinates; negative Y means the item
            // is scrolled above the visible area.
            Point relativePoint = item.TransformToAncestor(this._treeView).Transform(new Point(0, 0));

            // Check whether we have cut off the adorner by scrolling and dragging
            // (either by left or right scrollbar)
            bool showAdorner = true, showTopBorder = true, showBottomBorder = true;
            // The cut-off may shrink rect and clear the flags, so all later geometry must use rect
            // rather than the item's actual size.
            this.CalculateAdornerCutOff(ref rect, ref relativePoint, ref showAdorner, ref showTopBorder, ref showBottomBorder);

            if (showAdorner) {

                // Calculate half height
                double halfHeight = (rect.Height) / 2;

                // Contract arrow tip, if the extended margin changes the arrow shape
                halfHeight = (halfHeight > 20) ? 20 : halfHeight;

                // Get offsetted body size
                double borderThickness = item.BorderThickness.Top;

                // Draw the adorner surround
                Pen drawingPen = new Pen(
                    Brushes.Black,
                    1.0
                );

                // Freeze the pen for drawing efficiency
                drawingPen.Freeze();
               
                // Calculate the offset for our adorner design
                double marginOffset = this._treeView.Margin.Right * 2;
                // Total distance over which the opacity mask fades; for a margin of 5 and border 1
                // this is 24 + 1 + 10 = 35.
                double heightOffset = 24 + borderThickness + marginOffset;
                // Moves the drawing origin from the item to the tree view's right edge plus the
                // margin, so the arrow sits outside the visible column however far the item is
                // scrolled horizontally.
                double xPosition = this._treeView.ActualWidth + (relativePoint.X * -1) + marginOffset + borderThickness;
                Rect arrowBody = GeneralBodyRect(rect, borderThickness, marginOffset, xPosition);

                // Calculate the tip point, and push opacity
                Point arrowTip = new Point(xPosition + halfHeight, rect.TopRight.Y + (rect.Height / 2));
                // Pushed only for gradient backgrounds; the returned flag must decide the matching
                // Pop so the context stack stays balanced.
                bool opacityPushed = this.PushHorizontalOpacity(drawingContext,item.Background ,halfHeight, heightOffset);

                // Draw the extending adorner
                this.DrawExtendedAdorner(drawingContext, item.Background, drawingPen, arrowBody, arrowTip, showTopBorder, showBottomBorder);

                // Pop horizontal opacity
                if (opacityPushed) { drawingContext.Pop(); }

                // Draw the arrow, if we have focus
                if (_showArrow) {
                    // Drawn after the opacity pop so the arrow outline stays fully opaque.
                    this.DrawArrow(drawingContext, drawingPen, arrowBody, arrowTip);
                }

            }

        }

        /// <summary>
        /// Draws the extended arrow adorner
        /// </summary>
        /// <param name="drawingContext">The drawing context to draw the adorner on</param>
        /// <param name="backgroundColor">The background color of the extension</param>
        /// <param name="drawingPen">The drawing pen to use</param>
        /// <param name="arrowBody">The arrow body rectangle</param>
        /// <param name="arrowTip">The arrow tip</param>
        /// <param name="drawTopBorder">Whether to draw the top border</param>
        /// <param name="drawBottomBorder">Whether to draw the bottom border</param>
        private void DrawExtendedAdorner(DrawingContext drawingContext, Brush backgroundColor, Pen drawingPen, Rect arrowBody, Point arrowTip, bool drawTopBorder, bool drawBottomBorder) {

            // Make a guideline set for better tracking of offset all the way through
            // calculations, we need to account for the pen offset by using the same offset
            // on both sides of the line, not one

            double differential = drawingPen.Thickness / 2;

            // Offsetting each guideline by half the pen width snaps the 1-pixel outline to whole
            // pixels instead of blurring across two.
            GuidelineSet guidelineSet = new GuidelineSet();
            guidelineSet.GuidelinesX.Add(arrowBody.Left + differential);
            guidelineSet.GuidelinesX.Add(arrowBody.Right + differential);
            guidelineSet.GuidelinesY.Add(arrowBody.Top + differential);
            guidelineSet.GuidelinesY.Add(arrowBody.Bottom + differential);

            // Line segments should start with right-bounds because the left top was already
            // specified as the path figure start point
            LineSegment[] segments = new[]{
                new LineSegment(arrowBody.TopRight, drawTopBorder),
                new LineSegment(arrowTip, false),
                new LineSegment(arrowBody.BottomRight, false),
                new LineSegment(arrowBody.BottomLeft, drawBottomBorder)
            };

            // Create our body path figure
            PathFigure figure = new PathFigure(arrowBody.TopLeft, segments, false);

            // Draw the 2-Part extended adorner
            drawingContext.PushGuidelineSet(guidelineSet);
            drawingContext.DrawGeometry(
                backgroundColor,
                drawingPen,
                new PathGeometry(new[] { figure })
            );

            // Pop guideline set
            drawingContext.Pop();
        }

        /// <summary>
        /// Calculates adorner cut off, using a window relative rect and relative point
        /// This will allow the adorned item to respond to scrolling and dragging behaviour
        /// and stay within bounds
        /// </summary>
        /// <param name="rect">The item rectangle to adorn</param>
        /// <param name="relativePoint">A point relative to the treeview</param>
        /// <param name="showAdorner">Sets whether to force enable/disable the adorner</param>
        /// <param name="showTopBorder">Sets whether we should draw the extended top border</param>
        /// <param name="showBottomBorder">Sets whether we should draw the extended bottom border</param>
        private void CalculateAdornerCutOff(ref Rect rect, ref Point relativePoint, ref bool showAdorner, ref bool showTopBorder, ref bool showBottomBorder) {

            // Check whether we have dragged past the top or bottom
            // Move the rectangle and bind the size to our window
            if (relativePoint.Y < 0) {

                // Sorry, we can't have this dawg
                showAdorner = rect.Height > Math.Abs(relativePoint.Y);

                // Start cutting off the height of the adorner
                double cutOff = rect.Height + relativePoint.Y;
                // A zero cut-off still shows a zero-height adorner; only a negative one hides it.
                showAdorner = cutOff < 0 ? false : showAdorner;

                // Bind new rect coordinates
                if (showAdorner) {
                    // Y moves down by the scrolled-off amount so the visible part is drawn inside
                    // the tree view, and the clipped top edge gets no border line.
                    rect.Height = cutOff;
                    rect.Y = Math.Abs(relativePoint.Y);
                    showTopBorder = false;
                }

            }

            // Repeat for the bottom border
            if (relativePoint.Y + rect.Height + this.HorizontalSrollBarHeight >= this._treeView.ActualHeight) {
                // This uses the possibly shortened rect from the top check, so an item taller than
                // the view can be clipped at both ends.
                double cutOff = (this._treeView.ActualHeight - relativePoint.Y - this.HorizontalSrollBarHeight);
                showAdorner = cutOff < 0 ? false : showAdorner;

                // Bind new rect coordinates
                if (showAdorner) {
                    rect.Height = cutOff;
                    showBottomBorder = false;
                }
            }
        }

        /// <summary>
        /// Creates the rectangle representing the body of where the extendable
        /// body should be drawn relative to the treeview item
        /// </summary>
        /// <param name="rect">The header rect and its size</param>
        /// <param name="borderThickness">The header's border thickness</param>
        /// <param name="marginOffset">The treeview's border thickness</param>
        /// <param name="xPosition">XPosition to draw the extension to</param>
        /// <returns>A new rect</returns>
        private static Rect GeneralBodyRect(Rect rect, double borderThickness, double marginOffset, double xPosition) {

            // Calculate body rectangle bounds
            Point rectTopLeft = new Point(
                xPosition - borderThickness - marginOffset - 1,
                rect.TopRight.Y + (borderThickness / 2)
            );

            // Width is 2 × border + margin offset; with border 1 and margin offset 10 the body
            // spans 12 units ending just left of xPosition + 1.
            Point rectBottomRight = new Point(
                xPosition + borderThickness - 1,
                rect.BottomRight.Y - (borderThickness / 2)
             );

            // Rect normalises the two corners, so a negative body height from clipping flips
            // rather than throws.
            return new Rect(rectTopLeft, rectBottomRight);

        }

        /// <summary>
        /// Draws the arrow at the end of the adorner
        /// </summary>
        /// <param name="drawingContext">The drawing context to draw the arrow on</param>
        /// <param name="drawingPen">The drawing pen to use for the arrow line</param>
        /// <param name="arrowBody">The arrow body rectangle</param>
        /// <param name="rightMostTip">The very right tip of the arrow</param>
        private void DrawArrow(DrawingContext drawingContext, Pen drawingPen, Rect arrowBody, Point rightMostTip) {
            drawingContext.DrawLine(drawingPen, arrowBody.TopRight, rightMostTip);
            drawingContext.DrawLine(drawingPen, rightMostTip, arrowBody.BottomRight);
        }

        /// <summary>
        /// Pushes the opacity on a horizontal view, where the total
        /// right-offset is the size to calculate the size of the opacity
        /// relative to the treeview
        /// </summary>
        /// <param name="drawingContext">The drawing context in which to alter
        /// the opacity</param>
        /// <param name="borderBrush">The brush for the adorner border, to
        /// determine the opacity by</param>
        /// <param name="maxRightOffset">The right margin description on the
        /// adorner</param>
        /// <param name="totalRightOffset">The arrow offset to the right from
        /// the TreeView's most left bound</param>
        /// <returns>True on opacity sucessfully changed, False otherwise</returns>
        private bool PushHorizontalOpacity(DrawingContext drawingContext, Brush borderBrush, double maxRightOffset, double totalRightOffset) {
            // Callers rely on false meaning nothing was pushed, so no Pop is needed.
            bool opacityPushed = false;

            // Only a gradient background gets the opacity effect

            if (borderBrush is LinearGradientBrush) {

                // We have to push that cool opacity effect
                LinearGradientBrush brush = new LinearGradientBrush() {
                    StartPoint = new Point(0, 0.5),
                    EndPoint = new Point(1, 0.5)
                };

                // Force a color effect

                brush.GradientStops.Add(new GradientStop(Colors.Black, 1 - (maxRightOffset / totalRightOffset)));
                // The mask fades from opaque to transparent over 40% of the width; with offsets 20
                // and 35 it goes from 0.43 to 0.83.
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1 - (maxRightOffset / totalRightOffset) + 0.4));
                drawingContext.PushOpacityMask(brush);
                opacityPushed = true;

            }
            return opacityPushed;

        }

    }

}
