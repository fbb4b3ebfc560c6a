// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress WPF layout control, not served): groups that stack their
// children vertically or horizontally, on a plain WPF Panel, with the overridable measure/arrange/loaded hooks. An item
// shows its Label before its content.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutGroup : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public LayoutGroup()
        {
            Loaded += (sender, e) => OnLoaded();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>Removes every child.</summary>
        public void DeleteChildren()
        {
            Children.Clear();
        }

        protected virtual void OnLoaded()
        {
        }

        protected sealed override Size MeasureOverride(Size availableSize)
        {
            return OnMeasure(availableSize);
        }

        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            return OnArrange(new Rect(finalSize));
        }

        /// <summary>Measures the children stacked along Orientation.</summary>
        protected virtual Size OnMeasure(Size availableSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            var childSize = vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0, across = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(childSize);
                along += vertical ? child.DesiredSize.Height : child.DesiredSize.Width;
                across = Math.Max(across, vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
            }
            return vertical ? new Size(across, along) : new Size(along, across);
        }

        /// <summary>Places the children one after another along Orientation.</summary>
        protected virtual Size OnArrange(Rect bounds)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double offset = 0;
            foreach (UIElement child in Children)
            {
                if (vertical)
                {
                    child.Arrange(new Rect(bounds.X, bounds.Y + offset, bounds.Width, child.DesiredSize.Height));
                    offset += child.DesiredSize.Height;
                }
                else
                {
                    child.Arrange(new Rect(bounds.X + offset, bounds.Y, child.DesiredSize.Width, bounds.Height));
                    offset += child.DesiredSize.Width;
                }
            }
            return bounds.Size;
        }
    }

    public class LayoutControl : LayoutGroup
    {
    }

    public class TileLayoutControl : LayoutControl
    {
    }

    /// <summary>One labelled row of a layout group.</summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label", typeof(object), typeof(LayoutItem), new PropertyMetadata(null));

        public LayoutItem()
        {
            var row = new FrameworkElementFactory(typeof(DockPanel));
            var label = new FrameworkElementFactory(typeof(ContentPresenter));
            label.SetValue(DockPanel.DockProperty, Dock.Left);
            label.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            label.SetValue(MarginProperty, new Thickness(0, 0, 6, 0));
            label.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(LabelProperty));
            row.AppendChild(label);
            row.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(LayoutItem)) { VisualTree = row };
        }

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
