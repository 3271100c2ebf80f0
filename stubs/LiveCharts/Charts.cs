// Stand-in for the LiveCharts / LiveCharts.Wpf chart library (not served here). A renderer is not
// rebuilt: CartesianChart draws each line series as a plain polyline scaled to its axes, which is
// enough for the program's chromatogram window to show its traces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Defaults;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Defaults
{
    /// <summary>An x, y point of a series.</summary>
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Definitions.Series
{
    /// <summary>What a chart reads from a series.</summary>
    public interface ISeriesView
    {
        IChartValues Values { get; set; }
        string Title { get; set; }
    }
}

namespace LiveCharts.Helpers
{
}

namespace LiveCharts
{
    /// <summary>The values of one series.</summary>
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>The series a chart shows; the chart redraws when it changes.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public IChartValues Values { get; set; }
        public string Title { get; set; }
        public Brush Stroke { get; set; }
        /// <summary>
        /// This stub never reads Fill, whereas LiveCharts fills the area under a line series with
        /// it.
        /// </summary>
        public Brush Fill { get; set; }
        public double StrokeThickness { get; set; } = 2;
        public DoubleCollection StrokeDashArray { get; set; }
        /// <summary>
        /// PointGeometry is ignored here, whereas LiveCharts draws that geometry as a marker at
        /// each point, and draws no marker when it is null.
        /// </summary>
        public object PointGeometry { get; set; }
    }

    /// <summary>An axis; NaN limits mean the range follows the data.</summary>
    public class Axis : FrameworkElement
    {
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;

        internal (double, double) Range(IEnumerable<double> values)
        {
            double min = double.IsNaN(MinValue) ? values.DefaultIfEmpty(0).Min() : MinValue;
            double max = double.IsNaN(MaxValue) ? values.DefaultIfEmpty(1).Max() : MaxValue;
            return (min, max > min ? max : min + 1);
        }
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, (d, e) => ((CartesianChart)d).OnSeriesChanged(e)));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public List<Axis> AxisX { get; } = new List<Axis>();
        public List<Axis> AxisY { get; } = new List<Axis>();

        private void OnSeriesChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SeriesCollection old_series) old_series.CollectionChanged -= Redraw;
            if (e.NewValue is SeriesCollection new_series) new_series.CollectionChanged += Redraw;
            InvalidateVisual();
        }

        private void Redraw(object sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

        protected override void OnRender(DrawingContext drawing_context)
        {
            base.OnRender(drawing_context);
            if (Series == null || ActualWidth <= 0 || ActualHeight <= 0) return;
            // Only ObservablePoint values are drawn and any other values are skipped, whereas
            // LiveCharts also plots plain numbers such as ChartValues<double>, taking each value's
            // index as X.
            var points = Series.Where(s => s.Values != null)
                .Select(s => s.Values.OfType<ObservablePoint>().ToList()).ToList();
            var all = points.SelectMany(p => p).ToList();
            var (x_min, x_max) = (AxisX.FirstOrDefault() ?? new Axis()).Range(all.Select(p => p.X));
            var (y_min, y_max) = (AxisY.FirstOrDefault() ?? new Axis()).Range(all.Select(p => p.Y));
            for (int s = 0; s < points.Count; s++)
            {
                var line = Series[s] as LineSeries;
                var pen = new Pen(line?.Stroke ?? Brushes.Black, line?.StrokeThickness ?? 1);
                if (line?.StrokeDashArray != null) pen.DashStyle = new DashStyle(line.StrokeDashArray, 0);
                for (int i = 1; i < points[s].Count; i++)
                {
                    drawing_context.DrawLine(pen,
                        ToScreen(points[s][i - 1], x_min, x_max, y_min, y_max),
                        ToScreen(points[s][i], x_min, x_max, y_min, y_max));
                }
            }
        }

        private Point ToScreen(ObservablePoint p, double x_min, double x_max, double y_min, double y_max)
        {
            return new Point((p.X - x_min) / (x_max - x_min) * ActualWidth,
                ActualHeight - (p.Y - y_min) / (y_max - y_min) * ActualHeight);
        }
    }
}
