// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress WPF layout control, not served): groups that stack their
// children vertically or horizontally, on a plain WPF Panel, with the overridable measure/arrange/loaded hooks. A group
// whose View is Tabs shows its children on the tabs of a WPF TabControl, headed by their Header; an item shows its
// Label before its content.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.LayoutControl
{
    public enum LayoutGroupView
    {
        Group,
        Tabs
    }

    public class LayoutGroup : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(LayoutGroup), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(LayoutGroupView), typeof(LayoutGroup), new PropertyMetadata(LayoutGroupView.Group));

        public static readonly DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register(
            "SelectedTabIndex", typeof(int), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public LayoutGroup()
        {
            Loaded += (sender, e) => OnLoaded();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>The tab's header when the group is a tab of a group whose View is Tabs.</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public LayoutGroupView View
        {
            get { return (LayoutGroupView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        /// <summary>The index of the child shown when View is Tabs.</summary>
        public int SelectedTabIndex
        {
            get { return (int)GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        /// <summary>A tab view moves its children, once they are all read, onto the tabs of a TabControl.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (View != LayoutGroupView.Tabs)
                return;
            var tabs = new TabControl();
            foreach (var child in Children.OfType<UIElement>().ToList())
            {
                Children.Remove(child);
                var tab = new TabItem { Content = child };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Header") { Source = child });
                tabs.Items.Add(tab);
            }
            tabs.SetBinding(Selector.SelectedIndexProperty, new Binding("SelectedTabIndex") { Source = this, Mode = BindingMode.TwoWay });
            Children.Add(tabs);
            // The tabs take the group's whole width.
            Orientation = Orientation.Vertical;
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
