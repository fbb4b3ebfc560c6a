/*
 * A DevExpress layout group that stacks its children in the same spot and shows one of them at a
 * time. On first load it wraps each original child in its own LayoutGroup. The child whose index
 * equals VisibleChildIndex is then enabled and left in place, while every other child is disabled
 * and shifted by a render transform to just below the group's height, where ClipToBounds hides it.
 * Measure reports the largest child size when space is unbounded, and arrange places every child
 * at the top-left with the full width. Index changes made before loading are applied in OnLoaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.LayoutControl;

namespace Seagull.IntegrationUI.Management.Views.Controls
{
    internal class OverlapLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// The default int.MinValue matches no child index, so until it is set every child is
        /// hidden and disabled.
        /// </summary>
        public static readonly DependencyProperty VisibleChildIndexProperty = DependencyProperty.Register("VisibleChildIndex", typeof(int), typeof(OverlapLayoutGroup), new FrameworkPropertyMetadata(int.MinValue, OnVisibleChildIndexPropertyChanged));

        /// <summary>
        /// Set once the children are wrapped, so a later Loaded does not wrap the wrappers again;
        /// the change callback also waits for it.
        /// </summary>
        private bool bChildWrapped = false;

        public int VisibleChildIndex
        {
            get { return (int)GetValue(VisibleChildIndexProperty); }
            set { SetValue(VisibleChildIndexProperty, value); }
        }

        public OverlapLayoutGroup()
        {
            this.Orientation = Orientation.Vertical;
            this.ClipToBounds = true;
        }

        protected override Size OnMeasure(Size availableSize)
        {
            base.OnMeasure(availableSize);

            Size maxSize = new Size(0d, 0d);
            foreach (UIElement child in this.Children)
            {
                maxSize.Width = System.Math.Max(maxSize.Width, child.DesiredSize.Width);
                maxSize.Height = System.Math.Max(maxSize.Height, child.DesiredSize.Height);
            }

            // Under unbounded space the group asks for the largest child width and height
            // (children of 100x40 and 80x60 give 100x60); a bounded dimension is returned
            // unchanged, so the group takes all of that space.
            if (double.IsPositiveInfinity(availableSize.Width))
            {
                availableSize.Width = maxSize.Width;
            }

            if (double.IsPositiveInfinity(availableSize.Height))
            {
                availableSize.Height = maxSize.Height;
            }

            return availableSize;
        }

        protected override Size OnArrange(Rect bounds)
        {
            foreach (UIElement child in this.Children)
            {
                child.Arrange(new Rect(0, 0, bounds.Width, child.DesiredSize.Height));
            }

            return new Size(bounds.Width, bounds.Height);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (!bChildWrapped)
            {
                List<UIElement> children = new List<UIElement>();
                foreach (UIElement element in this.Children)
                {
                    children.Add(element);
                }

                // The copied list lets the loop below add each element to a new wrapper after
                // DeleteChildren has emptied this group.
                this.DeleteChildren();

                foreach (UIElement element in children)
                {

                    LayoutGroup wrapGroup = new LayoutGroup()
                    {                        
                    };

                    wrapGroup.Children.Add(element);

                    this.Children.Add(wrapGroup);
                }

                bChildWrapped = true;
            }

            SetVisibleChild(VisibleChildIndex);
        }

        private static void OnVisibleChildIndexPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (depObj is OverlapLayoutGroup)
            {
                OverlapLayoutGroup lcgroup = depObj as OverlapLayoutGroup;
                int visibleChildIndex = (int)eventArgs.NewValue;

                // Before the group is loaded and wrapped, only the property value is stored;
                // OnLoaded applies it later.
                if (lcgroup.IsLoaded && lcgroup.bChildWrapped)
                {
                    lcgroup.SetVisibleChild(visibleChildIndex);
                }
            }
        }

        private void SetVisibleChild(int visibleChildIndex)
        {
            for (int childIndex = 0; childIndex < this.Children.Count; childIndex++)
            {
                bool bIsVisibleChild = (childIndex == visibleChildIndex);

                this.Children[childIndex].IsEnabled = bIsVisibleChild;
                if (bIsVisibleChild)
                {
                    this.Children[childIndex].RenderTransform = Transform.Identity;
                }
                else
                {
                    // Hidden children keep their arranged place and are only drawn one unit past
                    // the group's bottom edge, so clipping hides them without collapsing them.
                    this.Children[childIndex].RenderTransform = new TranslateTransform(0d, this.ActualHeight + 1d);
                }
            }
        }
    }
}
