// Stand-in for LiveCharts.Wpf (no registry here serves it): the members the program calls, and a
// plain CartesianChart that draws each series' mapped points as a polyline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts
{
    public interface IPointMapper
    {
        Point Map(object value);
    }

    public interface IChartValues : IList, INotifyCollectionChanged
    {
        void AddRange(IEnumerable<object> values);
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public void AddRange(IEnumerable<object> values)
        {
            foreach (var value in values)
                Add((T)value);
        }
    }

    /// <summary>
    /// The series of a chart, with the mapper that turns each value into a point.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Wpf.LineSeries>
    {
        public SeriesCollection(IPointMapper configuration)
        {
            Configuration = configuration;
        }

        public IPointMapper Configuration { get; }
    }
}

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, double> _x;
        private Func<T, double> _y;

        public CartesianMapper<T> X(Func<T, double> x)
        {
            _x = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            _y = y;
            return this;
        }

        public Point Map(object value) => new Point(_x((T)value), _y((T)value));
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }
}

namespace LiveCharts.Wpf
{
    public class LineSeries
    {
        public IChartValues Values { get; set; }
        /// <summary>
        /// This stub stores Fill but never draws it; LiveCharts paints the area under the line with
        /// it.
        /// </summary>
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; } = Brushes.Blue;
        public double StrokeThickness { get; set; } = 1;
        /// <summary>
        /// This stub ignores the size, so no point markers appear, unlike LiveCharts, which draws a
        /// geometry of this size at each point.
        /// </summary>
        public double PointGeometrySize { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis),
            new PropertyMetadata(null, (d, e) => ((d as Axis)?.Parent as UIElement)?.InvalidateVisual()));

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }
    }

    public class CartesianChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnSeriesChanged()));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// Axes are logical children, so bindings on them see the chart's DataContext.
        /// </summary>
        public ObservableCollection<Axis> AxisX { get; } = new ObservableCollection<Axis>();

        public CartesianChart()
        {
            AxisX.CollectionChanged += (s, e) =>
            {
                foreach (Axis axis in e.NewItems ?? new Axis[0])
                    AddLogicalChild(axis);
            };
        }

        private void OnSeriesChanged()
        {
            if (Series != null)
            {
                // Only series present when Series is assigned get a redraw hook, so value changes
                // in series added later don't trigger one, unlike LiveCharts, which tracks both.
                foreach (var series in Series)
                    series.Values.CollectionChanged += (s, e) => InvalidateVisual();
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Series == null)
                return;
            var lines = Series.Select(s => new { s.Stroke, s.StrokeThickness, Points = s.Values.Cast<object>().Select(Series.Configuration.Map).ToList() })
                .Where(l => l.Points.Count > 0).ToList();
            if (lines.Count == 0)
                return;
            var all = lines.SelectMany(l => l.Points).ToList();
            double xMin = all.Min(p => p.X), xMax = all.Max(p => p.X), yMin = all.Min(p => p.Y), yMax = all.Max(p => p.Y);
            if (xMax == xMin) xMax = xMin + 1;
            if (yMax == yMin) { yMin -= 1; yMax += 1; }
            var area = new Rect(40, 5, Math.Max(1, ActualWidth - 50), Math.Max(1, ActualHeight - 25));
            Point ToScreen(Point p) => new Point(area.Left + (p.X - xMin) / (xMax - xMin) * area.Width,
                area.Bottom - (p.Y - yMin) / (yMax - yMin) * area.Height);

            foreach (var line in lines)
            {
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    ctx.BeginFigure(ToScreen(line.Points[0]), false, false);
                    foreach (var p in line.Points.Skip(1))
                        ctx.LineTo(ToScreen(p), true, false);
                }
                dc.DrawGeometry(null, new Pen(line.Stroke, line.StrokeThickness), geometry);
            }

            // Only the first axis's formatter is used, and only for the two end labels, where
            // LiveCharts labels steps along the axis.
            Func<double, string> format = AxisX.FirstOrDefault()?.LabelFormatter ?? (v => v.ToString("G4", CultureInfo.CurrentCulture));
            DrawText(dc, yMax.ToString("G4", CultureInfo.CurrentCulture), new Point(0, area.Top));
            DrawText(dc, yMin.ToString("G4", CultureInfo.CurrentCulture), new Point(0, area.Bottom - 12));
            DrawText(dc, format(xMin), new Point(area.Left, area.Bottom + 4));
            DrawText(dc, format(xMax), new Point(area.Right - 40, area.Bottom + 4));
        }

        private void DrawText(DrawingContext dc, string text, Point origin)
        {
            dc.DrawText(new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10,
                Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip), origin);
        }
    }
}
