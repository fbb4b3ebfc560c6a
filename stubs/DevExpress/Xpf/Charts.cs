// Stand-in for DevExpress.Xpf.Charts (DevExpress WPF charts, not served; a chart renderer is not rebuilt here): a
// plain chart control that draws its diagram's series as lines through their points, each point's colour open to
// CustomDrawSeriesPoint. A series without a DataSource of its own reads the chart's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    public class SeriesPoint
    {
        public SeriesPoint()
        {
        }

        public SeriesPoint(string argument, double value)
        {
            Argument = argument;
            Value = value;
        }

        public string Argument { get; set; }

        public double Value { get; set; }
    }

    public class SeriesPointCollection : ObservableCollection<SeriesPoint>
    {
    }

    public class DrawOptions
    {
        public Color Color { get; set; }
    }

    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(Series series, SeriesPoint seriesPoint, DrawOptions drawOptions)
        {
            SeriesPoint = seriesPoint;
            DrawOptions = drawOptions;
        }

        public SeriesPoint SeriesPoint { get; private set; }

        public DrawOptions DrawOptions { get; private set; }
    }

    public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

    /// <summary>A data series: its Points, or points read from DataSource (or the chart's) by ArgumentDataMember/ValueDataMember.</summary>
    public abstract class Series : DependencyObject
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(object), typeof(Series), new PropertyMetadata(null, (d, e) => ((Series)d).Changed()));

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush", typeof(SolidColorBrush), typeof(Series), new PropertyMetadata(null, (d, e) => ((Series)d).Changed()));

        protected Series()
        {
            Points = new SeriesPointCollection();
            Points.CollectionChanged += (sender, e) => Changed();
        }

        public SeriesPointCollection Points { get; private set; }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public SolidColorBrush Brush
        {
            get { return (SolidColorBrush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public string ArgumentDataMember { get; set; }

        public string ValueDataMember { get; set; }

        internal ChartControl Chart { get; set; }

        internal IList<SeriesPoint> GetPoints()
        {
            var rows = (DataSource ?? (Chart == null ? null : Chart.DataSource)) as IEnumerable;
            if (rows == null || string.IsNullOrEmpty(ValueDataMember))
                return Points;
            var points = new List<SeriesPoint>();
            foreach (var row in rows)
            {
                var properties = TypeDescriptor.GetProperties(row);
                var argument = string.IsNullOrEmpty(ArgumentDataMember) ? null : properties.Find(ArgumentDataMember, false);
                var value = properties.Find(ValueDataMember, false);
                if (value == null)
                    continue;
                points.Add(new SeriesPoint(argument == null ? points.Count.ToString(CultureInfo.InvariantCulture) : Convert.ToString(argument.GetValue(row), CultureInfo.InvariantCulture),
                                           Convert.ToDouble(value.GetValue(row) ?? 0d, CultureInfo.InvariantCulture)));
            }
            return points;
        }

        private void Changed()
        {
            if (Chart != null)
                Chart.InvalidateVisual();
        }
    }

    public class XYSeries2D : Series
    {
    }

    public class LineSeries2D : XYSeries2D
    {
    }

    public class SeriesCollection : ObservableCollection<Series>
    {
    }

    public abstract class Diagram : DependencyObject
    {
    }

    [ContentProperty("Series")]
    public class XYDiagram2D : Diagram
    {
        public XYDiagram2D()
        {
            Series = new SeriesCollection();
        }

        public SeriesCollection Series { get; private set; }
    }

    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register(
            "Diagram", typeof(Diagram), typeof(ChartControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((ChartControl)d).Attach()));

        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(object), typeof(ChartControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Color[] Palette = { Colors.SteelBlue, Colors.OrangeRed, Colors.SeaGreen, Colors.Goldenrod, Colors.MediumPurple };

        public Diagram Diagram
        {
            get { return (Diagram)GetValue(DiagramProperty); }
            set { SetValue(DiagramProperty, value); }
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>Raised for each point before it is drawn; DrawOptions.Color sets its colour.</summary>
        public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;

        private IEnumerable<Series> AllSeries
        {
            get
            {
                var diagram = Diagram as XYDiagram2D;
                return diagram == null ? Enumerable.Empty<Series>() : diagram.Series;
            }
        }

        private void Attach()
        {
            var diagram = Diagram as XYDiagram2D;
            if (diagram == null)
                return;
            foreach (var series in diagram.Series)
                series.Chart = this;
            diagram.Series.CollectionChanged += (sender, e) =>
            {
                foreach (var series in diagram.Series)
                    series.Chart = this;
                InvalidateVisual();
            };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var all = AllSeries.Select(s => s.GetPoints()).ToList();
            double max = all.SelectMany(p => p).Select(p => p.Value).DefaultIfEmpty(0).Max();
            if (max <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            int index = 0;
            foreach (var series in AllSeries)
            {
                var points = series.GetPoints();
                var seriesColor = series.Brush != null ? series.Brush.Color : Palette[index++ % Palette.Length];
                Point? previous = null;
                for (int i = 0; i < points.Count; i++)
                {
                    var options = new DrawOptions { Color = seriesColor };
                    var handler = CustomDrawSeriesPoint;
                    if (handler != null)
                        handler(this, new CustomDrawSeriesPointEventArgs(series, points[i], options));
                    double x = points.Count == 1 ? ActualWidth / 2 : i * ActualWidth / (points.Count - 1);
                    var at = new Point(x, ActualHeight - points[i].Value / max * ActualHeight);
                    var brush = new SolidColorBrush(options.Color);
                    if (previous.HasValue)
                        drawingContext.DrawLine(new Pen(brush, 2), previous.Value, at);
                    drawingContext.DrawEllipse(brush, null, at, 3, 3);
                    previous = at;
                }
            }
        }
    }
}
