using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintStation.Library.Graphics {

    /// <summary>
    /// Adorner for a TreeViewItem that should be extended on hovering over it.
    /// This type of adorner doesn't have an arrow design, like the TreeViewItemArrowAdorner
    /// </summary>
    public class TreeViewItemExtenderAdorner : Adorner {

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
            get;
            set;
        }

        /// <summary>
        /// Create a new tree view item extender, with the target border adorned
        /// </summary>
        /// <param name="border">The border to adorn</param>
        /// <param name="treeView">The reference to the treeview, we need
        /// this to get the coordinates and sizes of the item, relative
        /// to the treeview</param>
        /// <param name="showArrow">Set this to true, in order to make the adorner
        /// show the extended arrow</param>
        public TreeViewItemExtenderAdorner(Border border, TreeView treeView, bool showArrow) : base(border) {
            this._showArrow = showArrow;
            this._treeView = treeView;
        }

        /// <summary>
        /// Draws the extended TreeViewItem design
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
            Point relativePoint = item.TransformToAncestor(this._treeView).Transform(new Point(0, 0));

            // Check whether we have cut off the adorner by scrolling and dragging
            // (either by left or right scrollbar)
            bool showAdorner = true, onTop = false;
            this.CalculateAdornerCutOff(ref rect, ref relativePoint, ref showAdorner, ref onTop);

            if (showAdorner) {

                // Get offsetted body size
                double borderThickness = item.BorderThickness.Top;

                // Calculate the offset for our adorner design
                double marginOffset = this._treeView.Margin.Right * 2;
                // Same right-edge anchoring as the arrow adorner, so both decorations line up when
                // swapped.
                double xPosition = this._treeView.ActualWidth + (relativePoint.X * -1) + marginOffset + borderThickness;
                Rect adornerBody = GeneralBodyRect(rect, borderThickness, marginOffset, xPosition);
                // The brush is cloned because the gradient points are changed below and the item's
                // own background must stay untouched.
                Brush background = item.Background.CloneCurrentValue();

                // Draw the adorner surround
                if (item.Background is LinearGradientBrush) {
                    // Visible fraction of the item; for a 30-high item clipped to 12 this is 0.4,
                    // so the gradient starts at -0.6 and only its lower part shows, keeping
                    // colours aligned with the item.
                    double offsetIncrement = this.GetHeightOffset(item.ActualHeight, rect.Height);
                    double offset = offsetIncrement - 1;
                    double calc = 1;

                    // Draw a gradient brush effect
                    ((LinearGradientBrush)background).EndPoint = new Point(0, calc);
                    ((LinearGradientBrush)background).StartPoint = new Point(0,offset);
                }

                // Draw the extending adorner
                Pen drawingPen = new Pen(background, 1.0);
                this.DrawExtendedAdorner(
                   drawingContext, 
                   background,
                   drawingPen,
                   adornerBody
                );

            }

        }

        /// <summary>
        /// Gets the height offset between an older height and a newly returned
        /// height. 
        /// </summary>
        /// <param name="oldHeight">The height of the control</param>
        /// <param name="newHeight">The new height</param>
        /// <returns>A value between 1 and 0 relative to the resize</returns>
        private double GetHeightOffset(double oldHeight, double newHeight) {
            return newHeight / oldHeight;
        }

        /// <summary>
        /// Draws the extended adorner
        /// </summary>
        /// <param name="drawingContext">The drawing context to draw the adorner on</param>
        /// <param name="backgroundColor">The background color of the extension</param>
        /// <param name="drawingPen">The drawing pen to use</param>
        /// <param name="arrowBody">The adorner body rectangle</param>
        private void DrawExtendedAdorner(DrawingContext drawingContext, Brush backgroundColor, Pen drawingPen, Rect arrowBody) {

            // Make a guideline set for better tracking of offset all the way through
            // calculations, we need to account for the pen offset by using the same offset
            // on both sides of the line, not one

            double differential = drawingPen.Thickness / 2;

            GuidelineSet guidelineSet = new GuidelineSet() {
                GuidelinesX = {
                   arrowBody.Left + differential,
                   arrowBody.Right + differential
               },
                GuidelinesY = {
                   arrowBody.Top + differential,
                   arrowBody.Bottom + differential
               }
            };

            // Draw the extended adorner
            drawingContext.PushGuidelineSet(guidelineSet);

            drawingContext.DrawRoundedRectangle(backgroundColor, drawingPen, arrowBody, 3.0, 3.0);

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
        /// <param name="onTop">Set when the adorner has been cut off at the top</param>
        private void CalculateAdornerCutOff(ref Rect rect, ref Point relativePoint, ref bool showAdorner, ref bool onTop) {

            // Check whether we have dragged past the top or bottom
            // Move the rectangle and bind the size to our window
            if (relativePoint.Y < 0) {

                // Sorry, we can't have this dawg
                showAdorner = rect.Height > Math.Abs(relativePoint.Y);

                // Start cutting off the height of the adorner
                double cutOff = rect.Height + relativePoint.Y;
                showAdorner = cutOff < 0 ? false : showAdorner;

                // Bind new rect coordinates
                if (showAdorner) {
                    // The extra unit on each side overlaps the clipped top edge, hiding the seam
                    // where the item leaves the view.
                    rect.Height = cutOff + 1;
                    rect.Y = Math.Abs(relativePoint.Y) - 1;
                    onTop = true;
                }

            }

            // Repeat for the bottom border
            if (relativePoint.Y + rect.Height + this.HorizontalSrollBarHeight >= this._treeView.ActualHeight) {
                double cutOff = (this._treeView.ActualHeight - relativePoint.Y - this.HorizontalSrollBarHeight);
                showAdorner = cutOff < 0 ? false : showAdorner;

                // Bind new rect coordinates
                if (showAdorner) {
                    rect.Height = cutOff;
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
                rect.TopRight.Y + 1 + (borderThickness / 2)
            );

            // Three units narrower on the right than the arrow body so the rounded corners stay
            // inside the tree view edge.
            Point rectBottomRight = new Point(
                xPosition + borderThickness - 3,
                rect.BottomRight.Y - 1 - (borderThickness / 2)
             );

            return new Rect(rectTopLeft, rectBottomRight);

        }

    }
}
