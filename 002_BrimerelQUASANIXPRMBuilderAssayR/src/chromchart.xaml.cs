/*
 * Shows chromatograms in a LiveCharts line chart. The control is its own DataContext so the XAML
 * Series binding finds SeriesCollection. SetCommonSeries adds one single-colored line per (x, y)
 * array. SetUserVerticalLine adds a dashed marker as tall as the highest y plotted since the last
 * clear. Zoom returns to automatic axis ranges after each SetCommonSeries call and on
 * double-click.
 */
using LiveCharts.Definitions.Series;
using LiveCharts.Defaults;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using Brimerel.QUASANIX.Common.SignalProcessing;
using System;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Interaction logic for chromchart.xaml
    /// </summary>
    public partial class ChromChart : UserControl
    {
        /// <summary>
        /// Largest y across all series added since the last clearing call; it sets the marker
        /// height, so call SetCommonSeries before SetUserVerticalLine.
        /// </summary>
        private double _max_y_value = 0;

        public ChromChart()
        {
            InitializeComponent();
            SeriesCollection = new LiveCharts.SeriesCollection();
            this.DataContext = this;
        }

        /// <summary>
        /// Each array holds one point per row, x in column 0 and y in column 1. Legends are read by
        /// the same position, so there must be at least one per array. indices_to_bold counts from
        /// 0 within this call, even when clear is false.
        /// </summary>
        public void SetCommonSeries(List<double[,]> data_set, List<string> legends, Color color, bool clear = true, HashSet<int> indices_to_bold = null)
        {
            if (clear)
            {
                SeriesCollection.Clear();
                _max_y_value = 0;
            }

            int series_loop = 0;

            foreach (var data in data_set)
            {
                LiveCharts.Wpf.LineSeries line_series = new LiveCharts.Wpf.LineSeries();
                line_series.Stroke = new SolidColorBrush(color);
                line_series.Fill = new SolidColorBrush();
                line_series.Fill.Opacity = 0.5;
                if(indices_to_bold != null && indices_to_bold.Contains(series_loop))
                {
                    line_series.StrokeThickness = 4;
                    line_series.StrokeDashArray = new DoubleCollection() { 2.0 };
                }
                line_series.Title = legends[series_loop];
                line_series.Values = new LiveCharts.ChartValues<ObservablePoint>();
                for (int i = 0; i < Accord.Math.Matrix.Rows(data); i++)
                {
                    line_series.Values.Add(new ObservablePoint( data[i, 0], data[i, 1]));
                    _max_y_value = Math.Max(_max_y_value, data[i, 1]);
                }

                line_series.PointGeometry = null;
                SeriesCollection.Add(line_series);
                series_loop++;
            }
            
            ResetZoom();
        }

        public void SetUserVerticalLine(double xvalue)
        {
            LiveCharts.Wpf.LineSeries line_series = new LiveCharts.Wpf.LineSeries();

            line_series.Values = new LiveCharts.ChartValues<ObservablePoint>();
            line_series.Values.Add(new ObservablePoint(xvalue, 0));
            // With series peaking at 300 and 850, the marker runs from (x, 0) to (x, 850).
            line_series.Values.Add(new ObservablePoint(xvalue, _max_y_value));
            line_series.StrokeDashArray = new DoubleCollection() { 2.0 };
            line_series.PointGeometry = null;
            line_series.Title = "Skyline RT";
            line_series.Stroke = new SolidColorBrush(Color.FromRgb(1, 1, 1));
            SeriesCollection.Add(line_series);
        }

        public LiveCharts.SeriesCollection SeriesCollection { get; set; }
        
        private void ResetZoom()
        {
            // NaN limits hand the axis ranges back to LiveCharts' automatic scaling, undoing any
            // zoom.
            X.MinValue = Double.NaN;
            X.MaxValue = Double.NaN;
            Y1.MinValue = Double.NaN;
            Y1.MaxValue = Double.NaN;
        }
        private void CartesianChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetZoom();
        }
    }
}
