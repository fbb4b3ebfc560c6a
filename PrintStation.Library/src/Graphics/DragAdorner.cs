using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintStation.Library.Graphics {

    /// <summary>
    /// A filled rectangle drawn over a list while an item is dragged, marking where the item will land.
    /// </summary>
    public class DragAdorner : Adorner {

        private readonly Size _size;
        private readonly Brush _brush;
        private double _left;
        private double _top;

        public DragAdorner(UIElement adornedElement, Size size, Brush brush) : base(adornedElement) {
            _size = size;
            _brush = brush;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Moves the marker to the given position, relative to the adorned element.
        /// </summary>
        public void SetOffsets(double left, double top) {
            _left = left;
            _top = top;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext) {
            drawingContext.DrawRectangle(_brush, null, new Rect(new Point(_left, _top), _size));
        }
    }
}
