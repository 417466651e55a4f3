// Stand-in for ScottPlot.WPF (no registry here serves it): a plain WPF control with the members
// the program calls. Each scatter is drawn as a polyline scaled to the control, with its label.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScottPlot
{
    public enum MarkerShape { filledCircle }

    public enum LineStyle { Solid }

    public enum Alignment { UpperCenter }

    public class Plot
    {
        internal class Scatter
        {
            public double[] Xs;
            public double[] Ys;
            public System.Drawing.Color Color;
            public double LineWidth;
            public string Label;
        }

        internal readonly List<Scatter> Scatters = new List<Scatter>();
        internal System.Drawing.Color FigureBackground = System.Drawing.Color.White;
        internal System.Drawing.Color DataBackground = System.Drawing.Color.White;
        internal System.Drawing.Color Grid = System.Drawing.Color.LightGray;
        internal System.Drawing.Color Tick = System.Drawing.Color.Black;
        internal System.Drawing.Color AxisLabel = System.Drawing.Color.Black;
        internal bool LegendEnabled;

        public void Style(System.Drawing.Color? figureBackground = null, System.Drawing.Color? dataBackground = null,
            System.Drawing.Color? grid = null, System.Drawing.Color? tick = null, System.Drawing.Color? axisLabel = null)
        {
            FigureBackground = figureBackground ?? FigureBackground;
            DataBackground = dataBackground ?? DataBackground;
            Grid = grid ?? Grid;
            Tick = tick ?? Tick;
            AxisLabel = axisLabel ?? AxisLabel;
        }

        public void Clear()
        {
            Scatters.Clear();
        }

        public void AddScatter(double[] xs, double[] ys, System.Drawing.Color? color = null, double lineWidth = 1,
            double markerSize = 5, MarkerShape markerShape = MarkerShape.filledCircle,
            LineStyle lineStyle = LineStyle.Solid, string label = null)
        {
            // markerSize, markerShape and lineStyle are ignored in this stub, so each scatter is a
            // bare line, whereas ScottPlot draws a marker at each point.
            Scatters.Add(new Scatter { Xs = xs, Ys = ys, Color = color ?? System.Drawing.Color.Blue, LineWidth = lineWidth, Label = label });
        }

        public void Legend(bool enable = true, Alignment location = Alignment.UpperCenter)
        {
            // The location is ignored and entries always run from the top centre, unlike
            // ScottPlot, which places the legend at the given alignment.
            LegendEnabled = enable;
        }
    }

    public class WpfPlot : FrameworkElement
    {
        public Plot Plot { get; } = new Plot();

        public void Render(bool lowQuality = false)
        {
            // lowQuality is ignored and only a redraw is scheduled, unlike ScottPlot, which
            // renders without anti-aliasing when it is true.
            InvalidateVisual();
        }

        /// <summary>
        /// Asks for a file name and writes the control as it is shown to a PNG file.
        /// </summary>
        public void SaveAsImage()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PNG Files (*.png)|*.png", FileName = "plot.png" };
            if (dialog.ShowDialog() != true || ActualWidth < 1 || ActualHeight < 1)
                return;
            var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(dialog.FileName))
                encoder.Save(stream);
        }

        private static Brush ToBrush(System.Drawing.Color c) => new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));

        private FormattedText Text(string text, System.Drawing.Color color) =>
            new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11,
                ToBrush(color), VisualTreeHelper.GetDpi(this).PixelsPerDip);

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(ToBrush(Plot.FigureBackground), null, new Rect(0, 0, ActualWidth, ActualHeight));
            var area = new Rect(50, 25, Math.Max(1, ActualWidth - 60), Math.Max(1, ActualHeight - 35));
            dc.DrawRectangle(ToBrush(Plot.DataBackground), null, area);

            var scatters = Plot.Scatters.Where(s => s.Xs.Length > 0 && s.Ys.Length > 0).ToList();
            if (scatters.Count == 0)
                return;
            double xMin = scatters.Min(s => s.Xs.Min()), xMax = scatters.Max(s => s.Xs.Max());
            double yMin = scatters.Min(s => s.Ys.Min()), yMax = scatters.Max(s => s.Ys.Max());
            if (xMax == xMin) xMax = xMin + 1;
            if (yMax == yMin) { yMin -= 1; yMax += 1; }
            Point ToPoint(double x, double y) => new Point(area.Left + (x - xMin) / (xMax - xMin) * area.Width,
                area.Bottom - (y - yMin) / (yMax - yMin) * area.Height);

            // Five horizontal grid lines, each labelled with its value.
            var gridPen = new Pen(ToBrush(Plot.Grid), 1);
            // Only horizontal grid lines and Y labels are drawn here; ScottPlot also draws
            // vertical grid lines and X tick labels.
            for (int i = 0; i <= 4; i++)
            {
                double y = yMin + (yMax - yMin) * i / 4;
                Point p = ToPoint(xMin, y);
                dc.DrawLine(gridPen, p, new Point(area.Right, p.Y));
                var label = Text(y.ToString("G4", CultureInfo.CurrentCulture), Plot.Tick);
                dc.DrawText(label, new Point(area.Left - label.Width - 4, p.Y - label.Height / 2));
            }

            double legendX = area.Left + area.Width / 2 - scatters.Count * 50;
            foreach (var s in scatters)
            {
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    int n = Math.Min(s.Xs.Length, s.Ys.Length);
                    ctx.BeginFigure(ToPoint(s.Xs[0], s.Ys[0]), false, false);
                    for (int i = 1; i < n; i++)
                        ctx.LineTo(ToPoint(s.Xs[i], s.Ys[i]), true, false);
                }
                dc.DrawGeometry(null, new Pen(ToBrush(s.Color), s.LineWidth), geometry);

                if (Plot.LegendEnabled && !string.IsNullOrEmpty(s.Label))
                {
                    var label = Text(s.Label, Plot.AxisLabel);
                    dc.DrawRectangle(ToBrush(s.Color), null, new Rect(legendX, 8, 10, 10));
                    dc.DrawText(label, new Point(legendX + 14, 5));
                    legendX += label.Width + 30;
                }
            }
        }
    }
}
