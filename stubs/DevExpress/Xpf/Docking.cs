// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking library, not served): a dock layout of panels in
// groups, shown side by side on plain WPF grids; panels are not dragged here, so dock hints never show.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    public enum DockGuide
    {
        Left,
        Top,
        Right,
        Center
    }

    public abstract class BaseLayoutItem : ContentControl
    {
    }

    public class LayoutPanel : BaseLayoutItem
    {
    }

    /// <summary>Shows its items side by side (Horizontal) or one above another (Vertical), sharing the space.</summary>
    [ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).Rebuild()));

        private readonly System.Windows.Controls.Grid _grid = new System.Windows.Controls.Grid();

        public LayoutGroup()
        {
            Items = new ObservableCollection<BaseLayoutItem>();
            Items.CollectionChanged += (sender, e) => Rebuild();
            Content = _grid;
        }

        public ObservableCollection<BaseLayoutItem> Items { get; private set; }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private void Rebuild()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            bool vertical = Orientation == Orientation.Vertical;
            for (int i = 0; i < Items.Count; i++)
            {
                if (vertical)
                    _grid.RowDefinitions.Add(new RowDefinition());
                else
                    _grid.ColumnDefinitions.Add(new ColumnDefinition());
                System.Windows.Controls.Grid.SetRow(Items[i], vertical ? i : 0);
                System.Windows.Controls.Grid.SetColumn(Items[i], vertical ? 0 : i);
                _grid.Children.Add(Items[i]);
            }
        }
    }

    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : ContentControl
    {
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register(
            "LayoutRoot", typeof(LayoutGroup), typeof(DockLayoutManager),
            new PropertyMetadata(null, (d, e) => ((DockLayoutManager)d).Content = e.NewValue));

        public LayoutGroup LayoutRoot
        {
            get { return (LayoutGroup)GetValue(LayoutRootProperty); }
            set { SetValue(LayoutRootProperty, value); }
        }

        /// <summary>Raised before dock hints show while a panel is dragged.</summary>
        public event EventHandler<ShowingDockHintsEventArgs> ShowingDockHints;
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public class ShowingDockHintsEventArgs : EventArgs
    {
        private readonly HashSet<DockGuide> _hidden = new HashSet<DockGuide>();

        public void Hide(DockGuide guide)
        {
            _hidden.Add(guide);
        }
    }
}
